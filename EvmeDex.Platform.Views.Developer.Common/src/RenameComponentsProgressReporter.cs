using System;

namespace EvmeDex.Platform.Views.Developer.Common
{
    /// <summary>
    /// Provides a mechanism for reporting progress updates during the renaming of dependent components.
    /// </summary>
    public sealed class RenameComponentsProgressReporter : Progress<RenameComponentsProgressReport>, IProgress<RenameComponentsProgressReport>
    {
    }
}

/*
 * Carries the reporter and title into the rename-progress dialog, plus TotalCount, which
 * RenameComponentsProgressViewModel uses as the starting total whenever a new rename begins.
 */
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public sealed class RenameComponentsProgressRequestContext : RequestContextBase
    {
        public int TotalCount { get; set; }

        public RenameComponentsProgressRequestContext(RenameComponentsProgressReporter reporter, string title)
        {
            Reporter = reporter;
            Title = title;
        }

        public override string Title { get; }

        public RenameComponentsProgressReporter Reporter { get; private set; }
    }
}

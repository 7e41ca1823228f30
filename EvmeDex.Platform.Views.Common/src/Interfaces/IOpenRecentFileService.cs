/*
 * An open-file service that also exposes the recently opened files.
 */
namespace EvmeDex.Platform.Views.Common.Interfaces
{
    using System.Collections.Generic;

    public interface IOpenRecentFileService : IOpenFileService
    {
        IEnumerable<RecentFileItem> RecentFiles { get; }
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.FileSystemContent
{
    /// <summary>
    /// Subclass of <see cref="StringChangeLog{CC}"/> for maintaining a continuous
    /// serialized record of the content of the change log (meant to accompany
    /// a <see cref="ComponentCollection"/>.
    /// </summary>
    public class ComponentChangeLog : StringChangeLog<ComponentCollection>
    {
        #region construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logFilePath">file path to change log file</param>
        /// <param name="fileStream">open stream on change file</param>
        /// <param name="prevString">initial string content (at this point should equal the content of the file)</param>
        /// <param name="snapshot">initial collection snapshot based on what's in the change log file</param>
        protected ComponentChangeLog(string logFilePath, System.IO.FileStream fileStream, string prevString, ComponentCollection snapshot)
            : base(logFilePath, fileStream, prevString, snapshot)
        {
        }

        /// <summary>
        /// Opens the change log for the specified component collection, possibly
        /// recovering its unsaved state in the process.
        /// </summary>
        /// <param name="filePath">file path to a serialized <see cref="ComponentCollection"/></param>
        /// <param name="createNew">if a change log file doesn't exist: start one if <c>true</c> or fail if <c>false</c></param>
        /// <param name="recoveredCollection">if the method returns updated content, recovered collection is returned in <c>out</c>
        /// parameter <c>recoveredCollection</c>; supplied collection is unchanged otherwise
        /// </param>
        /// <returns>a <see cref="ComponentChangeLog"/> or <c>null</c> if the operation failed</returns>
        public static ComponentChangeLog Open(string filePath, bool createNew, out ComponentCollection recoveredCollection)
        {
            string logFilePath;
            System.IO.FileStream fileStream;
            string prevString;
            recoveredCollection = null;
            ComponentCollection snapshot = null;
            if (TryOpen(filePath, createNew, out logFilePath, out fileStream, out prevString))
            {
                // An empty or missing log holds nothing to recover; the log is still returned,
                // with a null snapshot and a null recoveredCollection.
                if (!String.IsNullOrEmpty(prevString))
                {
                    try
                    {
                        // Any parse failure is swallowed, so a corrupt or unreadable log still
                        // yields an open change log that starts with no snapshot and no recovered
                        // collection.
                        recoveredCollection = ComponentXmlSerializer.FromXml(prevString);
                        // The recovered content differs from the saved file, so it is marked
                        // modified and the caller knows it still has to be saved.
                        recoveredCollection.IsModified = true;
                        // The snapshot is taken after IsModified is set, so the baseline the log
                        // compares against matches the recovered state.
                        snapshot = recoveredCollection.Snapshot();
                    }
                    catch (Exception)
                    {
                        // Both are reset together so that a partly built collection is never
                        // handed back and no snapshot from it is kept.
                        recoveredCollection = null;
                        snapshot = null;
                    }
                }
                return new ComponentChangeLog(logFilePath, fileStream, prevString, snapshot);
            }
            // Null here means TryOpen failed, for example when no log exists and createNew is
            // false.
            return null;
        }
        #endregion

        #region Serialization
        protected override Task<String> SerializeAsync(ComponentCollection snapshot, CancellationToken cancellationToken)
        {
            return ComponentXmlSerializer.ToXmlAsync(snapshot, cancellationToken);
        }
        #endregion
    }
}

/*
 * Opens, reads and creates workspace properties files through the XML serializer. OpenForEditAsync
 * keeps its stream inside the returned object, so WriteChangesAsync rewrites that same file and
 * Dispose releases it. ReadPropertiesAsync and CreateWorkspacePropertiesFile work only by path and
 * hold nothing open. The stream's write access decides IsReadOnly.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Author.Files
{
    public class WorkspacePropertiesFile : IWorkspacePropertiesFile
    {
        private FileStream _propertiesFileStream;

        public static async Task<IWorkspacePropertiesFile> OpenForEditAsync(string propertyFilePath)
        {
            FileStream propertiesFileStream;

            try
            {
                // FileShare.Read lets others read the file but blocks other writers while this
                // handle is held.
                propertiesFileStream = File.Open(propertyFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (UnauthorizedAccessException)
            {
                // Without write permission the file opens read-only instead, which makes
                // IsReadOnly true and turns WriteChangesAsync into a no-op.
                propertiesFileStream = File.Open(propertyFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            var wpf = new WorkspacePropertiesFile()
            {
                Properties = await AuthorWorkspacePropertiesXmlSerializer.DeserializeAuthorWorkspacePropertiesAsync(propertiesFileStream),
                _propertiesFileStream = propertiesFileStream
            };

            return wpf;
        }

        public static async Task<AuthorWorkspaceProperties> ReadPropertiesAsync(string propertyFilePath)
        {
            return await AuthorWorkspacePropertiesXmlSerializer.DeserializeAuthorWorkspacePropertiesAsync(propertyFilePath);
        }

        public static async Task<AuthorWorkspaceProperties> CreateWorkspacePropertiesFile(string propertyFilePath)
        {
            var workspaceProperties = new AuthorWorkspaceProperties();

            workspaceProperties.GenerateNewAuthorWorkspaceId();

            await AuthorWorkspacePropertiesXmlSerializer.SerializeAuthorWorkspacePropertiesAsync(propertyFilePath, workspaceProperties);

            return workspaceProperties;
        }

        /// <summary>
        /// Private, so the only instances are the ones OpenForEditAsync builds, and that method
        /// always sets the stream.
        /// </summary>
        private WorkspacePropertiesFile()
        {
        }

        public AuthorWorkspaceProperties Properties { get; private set; }

        public bool IsReadOnly
        {
            get { return !this._propertiesFileStream.CanWrite; }
        }

        public async Task WriteChangesAsync()
        {
            if (this._propertiesFileStream.CanWrite)
            {
                if (this._propertiesFileStream.CanSeek)
                {
                    // Truncating to zero length discards the old XML, so a shorter new document
                    // leaves no trailing bytes; a non-seekable stream skips this step.
                    this._propertiesFileStream.SetLength(0); //reset the file
                }

                await AuthorWorkspacePropertiesXmlSerializer.SerializeAuthorWorkspacePropertiesAsync(_propertiesFileStream, Properties);

                // Flushing makes the bytes reach the file before the task completes, and the
                // stream stays open for later saves.
                await this._propertiesFileStream.FlushAsync();
            }
        }

        public void Dispose()
        {
            this._propertiesFileStream?.Dispose();
        }
    }
}

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// File operations go through this interface so callers do not touch the file system directly.
    /// </summary>
    public interface IFileManager
    {
        /// <summary>
        /// Copies the source file, overwriting the destination file if it exists.
        /// </summary>
        /// <param name="sourcePath">Source file name and path</param>
        /// <param name="destPath">Destination file name and path</param>
        void Copy(string sourcePath, string destPath);
        /// <summary>
        /// Copies the source file. Optionally overwriting the destination file if it exists.
        /// </summary>
        /// <param name="sourcePath">Source file name and path</param>
        /// <param name="destPath">Destination file name and path</param>
        /// <param name="overwrite">true if the destination file can be overwritten; otherwise, false.</param>
        void Copy(string sourcePath, string destPath, bool overwrite);
        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="path">The file to check</param>
        /// <returns>true if the caller has the required permissions and path contains the name of an existing file; otherwise, false.
        ///</returns>
        bool FileExists(string path);

        /// <summary>
        /// Creates a directory at the given path.
        /// </summary>
        /// <param name="path">The path of the directory to create.</param>
        void CreateDirectory(string path);
    }
}

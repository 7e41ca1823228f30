/*
 * Implements IFileManager by forwarding each call straight to System.IO File and Directory, so
 * their exceptions and overwrite rules pass through unchanged.
 */
using System.IO;

namespace EvmeDex.Platform.Utility {
    public class FileManager : IFileManager {

		public void Copy(string sourcePathName, string destPath) {
			File.Copy(sourcePathName, destPath);
		}

		public void Copy(string sourcePathName, string destPath, bool overwrite) {
			File.Copy(sourcePathName, destPath, overwrite);
		}

		public bool FileExists(string path) {
			return File.Exists(path);
		}

		public void CreateDirectory(string path) {
			Directory.CreateDirectory(path);
		}
    }
}

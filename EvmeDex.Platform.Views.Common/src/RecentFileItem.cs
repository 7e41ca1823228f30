/*
 * Holds a recent-file entry: the full path, a display form no longer than maxLength where
 * possible, and the last-opened time and pinned state. A path longer than maxLength is shortened
 * for display, and the full path becomes the tooltip. A shorter path is shown as is, with no
 * tooltip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EvmeDex.Platform.Views.Common {
	public class RecentFileItem {
		public RecentFileItem(string fullFilePath, DateTime lastOpened, bool isPinned, int maxLength = 50) {
			// An empty string also throws ArgumentNullException, not only null.
			if (string.IsNullOrEmpty(fullFilePath)) {
				throw new ArgumentNullException("fullFilePath");
			}

			this.FullFilePath = fullFilePath;
			if (this.FullFilePath.Length > maxLength) {
				this.DisplayFilePath = ShortenFilePath(this.FullFilePath, maxLength);
				this.ToolTip = this.FullFilePath;
			}
			else {
				this.DisplayFilePath = this.FullFilePath;
				this.ToolTip = null;
			}

			this.LastOpened = lastOpened;
			this.IsPinned = isPinned;
		}

		public string FullFilePath { get; private set; }

		public string DisplayFilePath { get; private set; }

		public string ToolTip { get; private set; }

		public DateTime LastOpened { get; set; }

		public bool IsPinned { get; set; }

		/// <summary>
		/// Keeps the root and the file name, then adds parent folders from the nearest outward
		/// while they fit. Any folders left over become "...". Example: "C:\a\bb\ccc\file.txt" with
		/// maxLength 16 gives "C:\...\file.txt".
		/// </summary>
		private static string ShortenFilePath(string fullPath, int maxLength) {
			if (fullPath.Length <= maxLength) {
				return fullPath;
			}

			string rootDir = string.Empty;
			if (Path.IsPathRooted(fullPath)) {
				rootDir = Path.GetPathRoot(fullPath);
			}

			var dirs = new List<string>();
			string fileName = Path.GetFileName(fullPath);
			string dirName = Path.GetDirectoryName(fullPath);
			dirs.Add(fileName);
			// Walks up one level per pass, so dirs runs from the file name outward to the folder
			// just under the root.
			while (dirName != rootDir && !string.IsNullOrEmpty(dirName)) {
				fileName = Path.GetFileName(dirName);
				dirName = Path.GetDirectoryName(dirName);
				dirs.Add(fileName);
			}

			var aggDirs = new StringBuilder(dirs[0]);

			// The 2 + 2 reserves room for the "..." marker and its separator. In the example this
			// is 3 + 4 + 8 = 15, and adding "ccc\" would make 19 > 16.
			int aggLen = rootDir.Length + 2 + 2 + dirs[0].Length;
			int dirsIndex = 1;
			while (dirsIndex < dirs.Count && aggLen + dirs[dirsIndex].Length + 1 <= maxLength) {
				aggLen += dirs[dirsIndex].Length + 1;
				aggDirs.Insert(0, dirs[dirsIndex] + Path.DirectorySeparatorChar);
				dirsIndex++;
			}

			// Only marks the gap when at least one folder was dropped.
			if (dirsIndex < dirs.Count) {
				aggDirs.Insert(0, "..." + Path.DirectorySeparatorChar);
			}

			aggDirs.Insert(0, rootDir);
			return aggDirs.ToString();
		}
	}
}

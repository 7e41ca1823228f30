using System;
using System.IO;
using System.Linq;

using EvmeDex.Platform.Properties;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform
{
	public static partial class AuthorWorkspaceUtilities
	{
		/// <summary>
		/// True when the product runs in APC, where workspaces live on the common data drive
		/// (setting "Locations\APC").
		/// </summary>
		public static bool RunningInAPC => Util.GetHDRegBool("Locations", "APC");

		/// <summary>The folder where new workspaces go by default (setting "Locations\Workspace Files").</summary>
		public static string GetDefaultWorkspaceFolder()
		{
			return HdDir.GetDirectory(EvmeDexDirectories.Workspaces);
		}

		/// <summary>
		/// A folder where workspaces may be created: named, rooted, free of invalid characters, not
		/// a bare drive, and on the common data drive when running in APC.
		/// </summary>
		public static bool ValidateWorkspaceFolder(string folderPath, out string errorMessage)
		{
			errorMessage = null;
			if (string.IsNullOrWhiteSpace(folderPath))
			{
				errorMessage = Resources.MissingWorkspaceFolderPathError;
				return false;
			}
			var invalidChars = folderPath.Where(c => Path.GetInvalidPathChars().Contains(c)).Distinct().ToArray();
			if (invalidChars.Length > 0)
			{
				errorMessage = string.Format(Resources.WorkspaceFolderContainsInvalidChars, folderPath, new string(invalidChars));
				return false;
			}
			if (!Path.IsPathRooted(folderPath))
			{
				errorMessage = string.Format(Resources.WorkspacePathNotRooted, folderPath);
				return false;
			}
			string root = Path.GetPathRoot(folderPath);
			if (string.Equals(folderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
			{
				errorMessage = string.Format(Resources.WorkspaceFolderCannotBeOnlyDriveLetter, folderPath, root.TrimEnd(':', '\\', '/'));
				return false;
			}
			if (RunningInAPC && !string.Equals(root, APCDataDrive, StringComparison.OrdinalIgnoreCase))
			{
				errorMessage = string.Format(Resources.WorkspaceFolderMustBeOnAPCDataDrive, folderPath);
				return false;
			}
			return true;
		}
	}
}

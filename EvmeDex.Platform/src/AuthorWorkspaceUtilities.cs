using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using EvmeDex.Platform.Properties;

namespace EvmeDex.Platform
{
	/// <summary>
	/// The rules of an Author workspace: a folder holding AuthorWorkspace.hdw, its templates and
	/// component files directly in it, and the hidden ".evmedex" folder with the generated files,
	/// the database, removed templates and local template packages. Also the path checks that
	/// templates, component files and workspace folders must pass.
	/// </summary>
	public static partial class AuthorWorkspaceUtilities
	{
		public const string WorkspaceConfigFileName = "AuthorWorkspace.hdw";
		public const string EvmeDexSubFolderName = ".evmedex";
		public const string GeneratedFilesFolderName = "GeneratedFiles";
		public const string DatabaseFolderName = "Database";
		public const string RemovedTemplatesFolderName = "RemovedTemplates";
		public const string LocalTemplatePackagesFolderName = "TemplatePackages";

		private const string InterviewFileExtension = ".js";
		private const string ManifestFileExtension = ".manifest.xml";

		/// <summary>Longest workspace folder path; leaves room for the files inside it.</summary>
		public const int MaxWorkspaceFolderPathLength = 230;
		/// <summary>Longest file path (MAX_PATH less the terminating null).</summary>
		public const int MaxFilePathLength = 259;
		/// <summary>Longest file name: its generated manifest's name must still fit in 255 characters.</summary>
		public const int MaxFileNameLength = 255 - 13;

		/// <summary>The common data drive that workspaces must be on when running in APC.</summary>
		public const string APCDataDrive = @"X:\";

		#region Workspace folders

		public static string GetEvmeDexSubFolder(string workspaceFolderPath)
		{
			return Path.Combine(workspaceFolderPath, EvmeDexSubFolderName);
		}

		public static string GetGeneratedFilesPath(string workspaceFolderPath)
		{
			return Path.Combine(GetEvmeDexSubFolder(workspaceFolderPath), GeneratedFilesFolderName);
		}

		public static string GetDatabasePath(string workspaceFolderPath)
		{
			return Path.Combine(GetEvmeDexSubFolder(workspaceFolderPath), DatabaseFolderName);
		}

		public static string GetRemovedTemplatesPath(string workspaceFolderPath)
		{
			return Path.Combine(GetEvmeDexSubFolder(workspaceFolderPath), RemovedTemplatesFolderName);
		}

		public static string GetLocalTemplatePackagesPath(string workspaceFolderPath)
		{
			return Path.Combine(GetEvmeDexSubFolder(workspaceFolderPath), LocalTemplatePackagesFolderName);
		}

		/// <summary>The generated JavaScript interview of a template: "&lt;template file name&gt;.js".</summary>
		public static string GetTemplateInterviewFilePath(string workspaceFolderPath, string templateFileName)
		{
			return Path.Combine(GetGeneratedFilesPath(workspaceFolderPath), Path.GetFileName(templateFileName) + InterviewFileExtension);
		}

		/// <summary>The generated manifest of a template: "&lt;template file name&gt;.manifest.xml".</summary>
		public static string GetTemplateManifestFilePath(string workspaceFolderPath, string templateFileName)
		{
			return Path.Combine(GetGeneratedFilesPath(workspaceFolderPath), Path.GetFileName(templateFileName) + ManifestFileExtension);
		}

		public static bool WorkspaceConfigExists(string workspaceFolderPath)
		{
			return !string.IsNullOrWhiteSpace(workspaceFolderPath)
				&& File.Exists(Path.Combine(workspaceFolderPath, WorkspaceConfigFileName));
		}

		/// <summary>Throws FileNotFoundException when the folder holds no AuthorWorkspace.hdw.</summary>
		public static void VerifyWorkspaceConfigExists(string workspaceFolderPath)
		{
			if (!WorkspaceConfigExists(workspaceFolderPath))
			{
				string configFilePath = Path.Combine(workspaceFolderPath ?? string.Empty, WorkspaceConfigFileName);
				throw new FileNotFoundException(string.Format(Resources.InvalidWorkspaceFolderPathError, nameof(FileNotFoundException),
					string.Format(Resources.MissingTemplateFileError, configFilePath)), configFilePath);
			}
		}

		public static bool IsWorkspaceFolder(string folderPath)
		{
			return WorkspaceConfigExists(folderPath);
		}

		/// <summary>True when a folder above the given path (not the path itself) is a workspace.</summary>
		public static bool IsDescendantOfWorkspace(string path)
		{
			return FindWorkspaceFolder(GetParent(path)) != null;
		}

		/// <summary>True when a folder below the given folder (not the folder itself) is a workspace.</summary>
		public static bool IsAncestorOfWorkspace(string folderPath)
		{
			if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
				return false;
			var pending = new Stack<string>();
			pending.Push(folderPath);
			while (pending.Count > 0)
			{
				string[] subFolders;
				try
				{
					subFolders = Directory.GetDirectories(pending.Pop());
				}
				catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
				{
					continue;
				}
				foreach (var subFolder in subFolders)
				{
					if (WorkspaceConfigExists(subFolder))
						return true;
					pending.Push(subFolder);
				}
			}
			return false;
		}

		/// <summary>
		/// True when the path is, or lies in, a workspace whose folder name starts with "Tutorial":
		/// the workspace that the tutorial pane works in.
		/// </summary>
		public static bool IsTutorialWorkspace(string path)
		{
			string workspaceFolder = FindWorkspaceFolder(path);
			return workspaceFolder != null
				&& Path.GetFileName(workspaceFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
					.StartsWith("Tutorial", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The given folder or the nearest folder above it that holds AuthorWorkspace.hdw; null if none.</summary>
		private static string FindWorkspaceFolder(string path)
		{
			for (string folder = path; !string.IsNullOrWhiteSpace(folder); folder = GetParent(folder))
			{
				if (WorkspaceConfigExists(folder))
					return folder;
			}
			return null;
		}

		private static string GetParent(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return null;
			try
			{
				return Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
			}
			catch (Exception ex) when (ex is ArgumentException || ex is PathTooLongException)
			{
				return null;
			}
		}

		#endregion Workspace folders

		#region Validation

		public static string FormatErrorMessages(IEnumerable<string> errorMessages)
		{
			return string.Join(Environment.NewLine, errorMessages ?? Enumerable.Empty<string>());
		}

		/// <summary>A workspace folder path: named, a valid path, and not longer than 230 characters.</summary>
		public static bool IsWorkspaceFolderPathValid(string workspaceFolderPath, out string errorMessage)
		{
			errorMessage = null;
			if (string.IsNullOrWhiteSpace(workspaceFolderPath))
			{
				errorMessage = Resources.MissingWorkspaceFolderPathError;
				return false;
			}
			if (!TryGetFullPath(workspaceFolderPath, Resources.InvalidWorkspaceFolderPathError, out _, out errorMessage))
				return false;
			return IsWorkspaceFolderPathLengthValid(workspaceFolderPath, out errorMessage);
		}

		public static bool IsWorkspaceFolderPathLengthValid(string workspaceFolderPath, out string errorMessage)
		{
			errorMessage = null;
			int length = (workspaceFolderPath ?? string.Empty).Length;
			if (length > MaxWorkspaceFolderPathLength)
			{
				errorMessage = string.Format(Resources.WorkspaceFolderPathTooLongError, MaxWorkspaceFolderPathLength, length);
				return false;
			}
			return true;
		}

		public static bool IsTemplateFilePathLengthValid(string templateFilePath, out string errorMessage)
		{
			var errors = new List<string>();
			bool valid = CheckFilePathLength(templateFilePath, s_templateMessages, errors);
			errorMessage = valid ? null : FormatErrorMessages(errors);
			return valid;
		}

		public static bool IsTemplateFilePathValid(string templateFilePath, out string errorMessage)
		{
			var errors = new List<string>();
			bool valid = IsTemplateFilePathValid(templateFilePath, errors);
			errorMessage = valid ? null : FormatErrorMessages(errors);
			return valid;
		}

		/// <summary>
		/// An existing template file that can be read and whose path, name and generated files'
		/// paths are within the limits. The reasons it fails are added to errorMessages (may be null).
		/// </summary>
		public static bool IsTemplateFilePathValid(string templateFilePath, List<string> errorMessages)
		{
			return CheckFilePath(templateFilePath, s_templateMessages, errorMessages ?? new List<string>());
		}

		public static bool IsComponentFilePathValid(string componentFilePath, out string errorMessage)
		{
			var errors = new List<string>();
			bool valid = IsComponentFilePathValid(componentFilePath, errors);
			errorMessage = valid ? null : FormatErrorMessages(errors);
			return valid;
		}

		public static bool IsComponentFilePathValid(string componentFilePath, List<string> errorMessages)
		{
			return CheckFilePath(componentFilePath, s_componentMessages, errorMessages ?? new List<string>());
		}

		private sealed class FileMessages
		{
			public Func<string> Invalid, Missing, Access, PathTooLong, NameTooLong, GeneratedTooLong;
		}

		private static readonly FileMessages s_templateMessages = new FileMessages
		{
			Invalid = () => Resources.InvalidTemplateFilePathError,
			Missing = () => Resources.MissingTemplateFileError,
			Access = () => Resources.TemplateFilePathError,
			PathTooLong = () => Resources.TemplateFilePathTooLongError,
			NameTooLong = () => Resources.TemplateFileNameTooLongError,
			GeneratedTooLong = () => Resources.TemplateFileGeneratedFilesPathTooLong
		};

		private static readonly FileMessages s_componentMessages = new FileMessages
		{
			Invalid = () => Resources.InvalidTemplateFilePathError,
			Missing = () => Resources.MissingComponentFileError,
			Access = () => Resources.ComponentFilePathError,
			PathTooLong = () => Resources.ComponentFilePathTooLongError,
			NameTooLong = () => Resources.ComponentFileNameTooLongError,
			GeneratedTooLong = () => Resources.ComponentFileGeneratedFilesPathTooLong
		};

		private static bool CheckFilePath(string filePath, FileMessages messages, List<string> errors)
		{
			if (string.IsNullOrWhiteSpace(filePath))
			{
				errors.Add(string.Format(messages.Missing(), filePath));
				return false;
			}
			if (!TryGetFullPath(filePath, messages.Invalid(), out string fullPath, out string error))
			{
				errors.Add(error);
				return false;
			}
			if (!CheckFilePathLength(fullPath, messages, errors))
				return false;
			if (!File.Exists(fullPath))
			{
				errors.Add(string.Format(messages.Missing(), filePath));
				return false;
			}
			try
			{
				using (new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
				}
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				errors.Add(string.Format(messages.Access(), filePath));
				return false;
			}
			return true;
		}

		private static bool CheckFilePathLength(string filePath, FileMessages messages, List<string> errors)
		{
			filePath = filePath ?? string.Empty;
			int count = errors.Count;
			if (filePath.Length > MaxFilePathLength)
				errors.Add(string.Format(messages.PathTooLong(), MaxFilePathLength, filePath.Length));
			string fileName = Path.GetFileName(filePath);
			if (fileName.Length > MaxFileNameLength)
				errors.Add(string.Format(messages.NameTooLong(), MaxFileNameLength, fileName.Length));
			string folder = Path.GetDirectoryName(filePath);
			if (!string.IsNullOrEmpty(folder))
			{
				// The manifest is the longest of the generated files.
				int generatedLength = GetTemplateManifestFilePath(folder, fileName).Length;
				if (generatedLength > MaxFilePathLength)
					errors.Add(string.Format(messages.GeneratedTooLong(), MaxFilePathLength, generatedLength));
			}
			return errors.Count == count;
		}

		private static bool TryGetFullPath(string path, string invalidMessage, out string fullPath, out string errorMessage)
		{
			try
			{
				fullPath = Path.GetFullPath(path);
				errorMessage = null;
				return true;
			}
			catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException || ex is System.Security.SecurityException)
			{
				fullPath = null;
				errorMessage = string.Format(invalidMessage, ex.GetType().Name, ex.Message);
				return false;
			}
		}

		#endregion Validation

		/// <summary>
		/// A hash of the text that can stand in names (of databases, for example): the SHA-1 of
		/// the text's bytes in the given encoding, as 40 lower-case hexadecimal digits.
		/// </summary>
		public static string CalculateHash(string text, Encoding encoding)
		{
			if (text == null) throw new ArgumentNullException(nameof(text));
			if (encoding == null) throw new ArgumentNullException(nameof(encoding));
			using (var sha = SHA1.Create())
			{
				var hash = sha.ComputeHash(encoding.GetBytes(text));
				var sb = new StringBuilder(hash.Length * 2);
				foreach (var b in hash)
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}
	}
}

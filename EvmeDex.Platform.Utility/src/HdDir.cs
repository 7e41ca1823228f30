using System;

using Microsoft.Win32;

namespace EvmeDex.Platform.Utility
{
	/// <summary>
	/// A collection of methods for obtaining detailed information about a machine's 
	/// EvmeDex installation.
	/// </summary>
	public static class HdDir
	{
		/// <summary>
		/// Cached after first lookup for the life of the process; the ProgramFiles branch fills
		/// this once and never resets it.
		/// </summary>
		private static string s_sEvmeDexDir = null;
		private static string s_baseEvmeDexDir = null;
		private static string s_sHelpDir = null;

		/// <summary>
		/// Returns the configured directory unless it is null or empty, in which case the fallback
		/// is invoked; the fallback is lazy so its own lookups only run when needed.
		/// </summary>
		private static string ResolveDirectory(string directory, Func<string> fallbackDirectory)
		{
			if (string.IsNullOrEmpty(directory)) {
				return fallbackDirectory();
			}
			else {
				return directory;
			}
		}

		/// <summary>
		/// Retrieves the directory in which a specific type of EvmeDex content
		/// resides.  Note that directory does not necessarily mean a folder on disk, 
		/// it might be the base url for a web location.
		/// </summary>
		/// <remarks>
		/// Introduced because of the preponderance of utility methods with confusing 
		/// directory interfaces.  A better long-term solution is to eliminate most of these 
		/// utilities or at least address inconsistencies and replace all GetDirectory methods
		/// with HdDir.GetDirectory( hdd ).
		/// </remarks>
		/// <param name="directoryType">The type of EvmeDex content to be found</param>
		/// <returns>The directory in which the requested content resides.  This could 
		///    be a folder on disk or a base URL for content accessible via the web.</returns>
		public static string GetDirectory(EvmeDexDirectories directoryType)
		{
			switch (directoryType)	{
				case EvmeDexDirectories.ProgramFiles:
					// Empty counts as unset, so a failed lookup is retried on the next call rather
					// than cached.
					if (string.IsNullOrEmpty(s_sEvmeDexDir)) {
						string sAuthorModuleFilePath = Util.GetExecutingAssemblyFilePath();
						if (!string.IsNullOrEmpty(sAuthorModuleFilePath)) {
							// The result always ends in a backslash, so callers that append a name
							// must not add another separator.
							s_sEvmeDexDir = System.IO.Path.GetDirectoryName(sAuthorModuleFilePath) + "\\";
						}
						else { // Failing all else, use the standard EvmeDex Author location

							// On a 64-bit OS the 32-bit Program Files folder is chosen, so this
							// default assumes a 32-bit install.
							s_sEvmeDexDir = Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles).TrimEnd('\\') + "\\EvmeDex Author\\";
						}
					}
					return s_sEvmeDexDir;
				case EvmeDexDirectories.BaseProgramFiles:
					// Get the "official" EvmeDex programs folder.  This ignores the fact that we might be running in a new sandbox at the time, and it will find the
					// directory where the editor is installed, if both the editor and server are installed on the same machine.  Used when we need to know what the 
					// "official" EvmeDex installation folder is.
					if (string.IsNullOrEmpty(s_baseEvmeDexDir)) {
						// Whatever the profile lookup returns is cached, but null or empty is
						// looked up again on each call.
						s_baseEvmeDexDir = Util.GetHDProfileDir("Locations", "Program Files");
					}
					return s_baseEvmeDexDir;
				case EvmeDexDirectories.JavaScript:
					// Fallback trims the trailing backslash from ProgramFiles before appending,
					// giving a path with no trailing separator.
					return ResolveDirectory(
						Util.GetHDProfileDir("Locations", "JavaScript Files"), 
						() => GetDirectory(EvmeDexDirectories.ProgramFiles).TrimEnd('\\') + "\\ServerFiles"
					);
				case EvmeDexDirectories.Help:
					// Help shares the ProgramFiles folder; its cached copy is taken once and does
					// not follow later changes to that value.
					if (string.IsNullOrEmpty(s_sHelpDir)) {
						s_sHelpDir = HdDir.GetDirectory(EvmeDexDirectories.ProgramFiles);
					}
					return s_sHelpDir;
				case EvmeDexDirectories.SpellingDictionary:
					// Unlike the other cases, this fallback names a file, not a folder.
					return ResolveDirectory(
						Util.GetHDProfileDir("Spelling", "Personal Dictionary"),
						() => GetDirectory(EvmeDexDirectories.MyDocuments).TrimEnd('\\') + "\\EvmeDex Author\\Spelling\\Personal Dictionary.tlx"
					);
				case EvmeDexDirectories.Workspaces:
					return ResolveDirectory(
						Util.GetHDProfileDir("Locations", "Workspace Files"), 
						() => GetDirectory(EvmeDexDirectories.MyDocuments).TrimEnd('\\') + "\\EvmeDex Author"
					);
				case EvmeDexDirectories.TemplateSets:
					// The same "Templates" subfolder name is used as for TemplateFiles, but this
					// one sits under the all-users documents folder rather than the personal one.
					return ResolveDirectory(
						Util.GetHDProfileDir("Locations", "Template Sets"),
						() => GetDirectory(EvmeDexDirectories.AllUsersDocuments).TrimEnd('\\') + "\\EvmeDex Author\\Templates"
					);
				case EvmeDexDirectories.CatalogFiles:
					return ResolveDirectory(
						Util.GetHDProfileDir("Locations", "Catalog Files"),
						() => GetDirectory(EvmeDexDirectories.AllUsersDocuments).TrimEnd('\\') + "\\EvmeDex Author\\Catalog Files"
					);
				case EvmeDexDirectories.PublishSettings:
					return ResolveDirectory(
						Util.GetHDProfileDir("Locations", "Publish Settings Files"),
						() => GetDirectory(EvmeDexDirectories.MyDocuments).TrimEnd('\\') + "\\EvmeDex Author\\Publish"
					);
				case EvmeDexDirectories.AnswerFiles:
					return ResolveDirectory(
						Util.GetHDProfileDir("Locations", "Answer Files"), 
						() => GetDirectory(EvmeDexDirectories.MyDocuments).TrimEnd('\\') + "\\EvmeDex Author\\Answers"
					);
				case EvmeDexDirectories.UploadAnswerFiles:
					// Upload answer files have no setting of their own and always resolve to the
					// answer files folder.
					return HdDir.GetDirectory(EvmeDexDirectories.AnswerFiles);
				case EvmeDexDirectories.FormDocuments:
					// With no override, form documents go straight into the user's documents
					// folder, with no product subfolder.
					return ResolveDirectory(
						Util.GetHDProfileDir("Locations", "Form Document Files"),
						() => GetDirectory(EvmeDexDirectories.MyDocuments)
					);
				case EvmeDexDirectories.MyDocuments:
					// GetFolderPath works also for old registryless use
					return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				case EvmeDexDirectories.AllUsersDocuments:
					// GetFolderPath works also for old registryless use
					return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
				case EvmeDexDirectories.TemplateFiles:
					return ResolveDirectory(
						Util.GetHDProfileDir("Locations", "Template Files"),
						() => GetDirectory(EvmeDexDirectories.MyDocuments).TrimEnd('\\') + "\\EvmeDex Author\\Templates"
					);
				case EvmeDexDirectories.LocalAppData:
					// The user's local application data, e.g. the tracking database kept outside a workspace.
					return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).TrimEnd('\\') + "\\EvmeDex Author";
				// Unknown directory types give null, so callers must check before building paths.
				default:
					return null;
			}
		}
	}
}

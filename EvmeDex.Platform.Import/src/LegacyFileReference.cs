using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Import
{
	/// <summary>
	/// Utilities for processing legacy file references.
	/// </summary>
	public static class LegacyFileReference
	{
		/// <summary>
		/// Resolves the legacy file reference and collects its file dependency.
		/// </summary>
		/// <param name="legacyFileRef">
		/// The legacy file reference to resolve. On successful return, contains the 
		/// file reference to use in the converted document. If this argument contains
		/// a file name, the name and extension portions are left unchanged, while the 
		/// directories portion is removed. If this argument contains a caret-path,
		/// the directories and names are resolved to absolute paths and then the 
		/// absolute directory portion is removed.  If this argument contains a URL 
		/// or EvmeDex object reference, it is left as is.
		/// </param>
		/// <param name="location">A String objecting describing the location (e.g. file name, line #) of the
		/// text being processed; prepended to the error, warning, and information messages.
		/// </param>
		/// <param name="dependencies">A HashSet object which the file dependency found in 
		/// <paramref name="legacyFileRef"/> is added to.</param>
		/// <param name="sourceFolderPath">The file path which contains the 
		/// file currently being processed.</param>
		/// <param name="conversionLog">An IConversionLog object to which warning and information
		/// messages are posted.</param>
		/// <returns>The converted legacy file reference.</returns>
		public static string ResolveAssemble(string legacyFileRef, string location,
			ISet<FileDependency> dependencies, string sourceFolderPath, IConversionLog conversionLog)
		{
			string convertedFileRef;
			string filePath;
			string switches;
			string errMsg;
			if (Resolve(legacyFileRef, sourceFolderPath, out convertedFileRef, out filePath, out switches, out errMsg))
			{
				// If there was command line stuff at tail of assembled filename, convert and remove.
				MatchCollection matches = Regex.Matches(switches, @"/(?>\S*)\s*");
				bool foundNoInsert = false;
				bool foundRemovedSwitches = false;
				bool foundKeepSwitches = false;

				foreach (Match match in matches)
				{
					string sw = match.Value.Trim();
					switch (sw)
					{
						case "/ni":
							foundNoInsert = true;
							break;
						case "/nw":
						case "/naw":
							foundRemovedSwitches = true;
							break;
						default:
							foundKeepSwitches = true;
							break;
					}
				}

				//Convert the file reference
				conversionLog.AddInfoEntry(string.Format(ImportReportMessages.ImportLegacyFileReferencesFileReferenceResolvedTo, 
					location, legacyFileRef, filePath));
				// /ni marks the dependency as an answer file assembled without an interview;
				// anything else means with an interview.
				dependencies.Add(new FileDependency(filePath, 
					(foundNoInsert) ? FileDependencyType.Assemble : FileDependencyType.AssembleWithInterview));

				// Output any messaging regarding ill-fitting command line 
				if (foundRemovedSwitches && foundKeepSwitches)
				{
					conversionLog.AddWarningEntry(string.Format(ImportReportMessages.UpgradeAssemble_Normalize_Remove_Switches, switches));
				}
				else if (foundRemovedSwitches)
				{
					conversionLog.AddInfoEntry(string.Format(ImportReportMessages.UgradeAssemble_Normalize_Switches, switches));
				}
				else if (foundKeepSwitches)
				{
					conversionLog.AddWarningEntry(string.Format(ImportReportMessages.UpgradeAssemble_Remove_Switches, switches));
				}

				// /nw and /naw are folded into /ni, so the converted reference keeps a single
				// normalised switch; other switches are dropped from it.
				if (foundRemovedSwitches || foundNoInsert)
				{
					convertedFileRef = convertedFileRef + " /ni";
				}
			}
			else
			{
				conversionLog.AddWarningEntry(string.Format(ImportReportMessages.ImportLegacyFileReferencesUnrecognizedFileReference,
					location, legacyFileRef, errMsg));
			}

			// On failure this is the unchanged input, so callers that compare old and new leave
			// the text alone.
			return convertedFileRef;
		}

		/// <summary>
		/// Resolves a specified file name and collects its file dependency.
		/// </summary>
		/// <param name="legacyFileRef">The legacy file reference to resolve. On successful rreturn, contains the 
		/// file reference to use in the converted document. If this argument contains
		/// a file name, the name and extension portions are left unchanged, while the 
		/// directories portion is removed. If this argument contains a caret-path,
		/// the directories and names are resolved to absolute paths and then the 
		/// absolute directory portion is removed.  If this argument contains a URL 
		/// or EvmeDex object reference, it is left as is.</param>
		/// <param name="location">A String objecting describing the location (e.g. file name, line #) of the
		/// text being processed; prepended to the error, warning, and information messages.
		/// </param>
		/// <param name="fileDependencyType">The FileDependencyType to attach to the file.</param>
		/// <param name="dependencies">A HashSet of FileDependency objects to which 
		/// the file dependency found in <paramref name="legacyFileRef"/> is added.</param>
		/// <param name="sourceFolderPath">The file path which contains the file currently being processed.</param>
		/// <param name="conversionLog">An IConversionLog object to which warning and information
		/// messages are posted.</param>
		/// <returns>The converted legacy file reference, with any command line switches removed.</returns>
		public static string ResolveWithoutSwitches(string legacyFileRef, string location,
			FileDependencyType fileDependencyType, ISet<FileDependency> dependencies,
			string sourceFolderPath, IConversionLog conversionLog)
		{
			string convertedFileRef;
			string filePath;
			string switches;
			string errMsg;
			if (LegacyFileReference.Resolve(legacyFileRef, sourceFolderPath, out convertedFileRef, out filePath, out switches, out errMsg))
			{
				// Switches are reported but never carried into the returned reference.
				if (!String.IsNullOrEmpty(switches))
				{
					conversionLog.AddWarningEntry(
						String.Format(ImportReportMessages.ImportLegacyFileReferencesCommandLineSwitchesRemoved,
						location, legacyFileRef));
				}
				conversionLog.AddInfoEntry(String.Format(
					ImportReportMessages.ImportLegacyFileReferencesFileReferenceResolvedTo,
					location, legacyFileRef, filePath));
				dependencies.Add(new FileDependency(filePath, fileDependencyType));
			}
			else
			{
				conversionLog.AddWarningEntry(String.Format(ImportReportMessages.ImportLegacyFileReferencesUnrecognizedFileReference,
					location, legacyFileRef, errMsg));
			}

			return convertedFileRef;
		}

		/// <summary>
		/// Resolves an array of specified file names and collects their file dependency.
		/// </summary>
		/// <param name="legacyFileRefs">The legacy file references to resolve. On successful rreturn, contains the 
		/// file reference to use in the converted document. If this argument contains
		/// a file name, the name and extension portions are left unchanged, while the 
		/// directories portion is removed. If this argument contains a caret-path,
		/// the directories and names are resolved to absolute paths and then the 
		/// absolute directory portion is removed.  If this argument contains a URL 
		/// or EvmeDex object reference, it is left as is.</param>
		/// <param name="location">A String objecting describing the location (e.g. file name, line #) of the
		/// text being processed; prepended to the error, warning, and information messages.
		/// </param>
		/// <param name="fileDependencyType">The FileDependencyType to attach to the files.</param>
		/// <param name="dependencies">A HashSet of FileDependency objects to which 
		/// the file dependencies found in <paramref name="legacyFileRefs"/> is added.</param>
		/// <param name="sourceFolderPath">The file path which contains the file currently being processed.</param>
		/// <param name="conversionLog">An IConversionLog object to which warning and information
		/// messages are posted.</param>
		/// <returns>The converted legacy file references, with any command line switches removed.</returns>
		public static string[] ResolveWithoutSwitches(string[] legacyFileRefs,
			string location, FileDependencyType fileDependencyType, ISet<FileDependency> dependencies,
			string sourceFolderPath, IConversionLog conversionLog)
		{
			// A null array throws here; each element is resolved independently, so one failure
			// only logs a warning for that entry.
			string[] convertedFileRefs = new string[legacyFileRefs.Length];
			for (int i = 0; i < legacyFileRefs.Length; i++)
			{
				convertedFileRefs[i] = ResolveWithoutSwitches(legacyFileRefs[i], location,
					fileDependencyType, dependencies, sourceFolderPath, conversionLog);
			}
			return convertedFileRefs;
		}

		/// <summary>
		/// Resolves a legacy file reference and collects its file dependency.
		/// </summary>
		/// <param name="legacyFileRef">The legacy file reference to resolve.</param>
		/// <param name="sourceFolderPath">The file path to the source file, necessary for resolving
		/// relative file references and caret-paths.</param>
		/// <param name="authorFileRef">An out parameter to which the path to use in the converted
		/// file is written.</param>
		/// <param name="resolvedFilePath">An out parameter to which the resolved (absolute) file
		/// path is written; required in order to collect the file dependency for the legacy
		/// file reference.</param>
		/// <param name="switches">An out parameter to which the command line switches at the tail of
		/// the legacy file reference are written.</param>
		/// <param name="errMsg">An out parameter to which an error message is written if resolution
		/// cannot be completed.</param>
		/// <returns>True to indicate the legacy file reference was resolved and the output arguments
		/// contain valid results, or false to indicate that the input could not be resolved.</returns>
		/// <remarks>The <paramref name="authorFileRef"/> contains any command line switches 
		/// contained in the <paramref name="legacyFileRef"/>. Therefore if <paramref name="legacyFileRef"/>
		/// contains any command line switches <paramref name="authorFileRef"/> will differ from
		/// <paramref name="resolvedFilePath"/>.</remarks>
		private static bool Resolve(string legacyFileRef, string sourceFolderPath,
			out string authorFileRef, out string resolvedFilePath, out string switches, out string errMsg)
		{
			if (sourceFolderPath == null)
			{
				throw new ArgumentNullException("sourceFolderPath");
			}
			if (legacyFileRef == null)
			{
				throw new ArgumentNullException("legacyFileRef");
			}
			// Outputs start as the unchanged reference and empty strings, so every false return
			// leaves the original text for the caller.
			authorFileRef = legacyFileRef;
			resolvedFilePath = string.Empty;
			switches = string.Empty;
			errMsg = string.Empty;

			HDCmdLine cmdLine;
			string fileName;

			fileName = legacyFileRef.Trim();
			if (string.IsNullOrEmpty(fileName))
			{
				errMsg = ImportReportMessages.ImportLegacyFileReferencesFileNameExpected;
				return false;
			}

			// Do we have a caret path?
			if (fileName[0] == '^')
			{
				string newFileName = fileName;

				// Find the first slash of whichever kind comes first in the name
				int slashIndex = newFileName.IndexOf(@"\");
				// Uses whichever slash kind comes first, e.g. "^dir/sub\x" splits at the forward
				// slash at index 4.
				if (newFileName.IndexOf(@"/") > -1 && (newFileName.IndexOf(@"/") < slashIndex || slashIndex < 0))
				{
					slashIndex = newFileName.IndexOf(@"/");
				}

				// Check for a bogus caret reference like '^/test.tmplt'
				if (slashIndex <= 1)
				{
					errMsg = ImportReportMessages.ImportLegacyFileReferencesInvalidReferencePath;
					return false;
				}

				// Extract the referenced path
				string refPath = newFileName.Substring(1, slashIndex - 1);
				// Only leading backslashes are trimmed, so a split at a forward slash keeps it and
				// the name becomes "root\\/x"-style text passed on as is.
				newFileName = newFileName.Substring(slashIndex, newFileName.Length - slashIndex);
				newFileName = newFileName.TrimStart('\\');

				// Get the physical path to the directory
				string physicalPath = Util.GetCaretPathForImport(refPath);

				// If no path is present, return error; no substitution is performed
				//   because this path just isn't defined in this system.
				if (string.IsNullOrEmpty(physicalPath))
				{
					errMsg = string.Format(ImportReportMessages.ImportLegacyFileReferencesReferencePathNotFound, refPath);
					return false;
				}
				else
				{
					//Finally concatenate new Path and fileName
					physicalPath = physicalPath.TrimEnd('\\');//path will have a trailing slash
					fileName = physicalPath + "\\" + newFileName;
				}
			}

			cmdLine = new HDCmdLine(fileName);
			// The switches are assumed to be a suffix of fileName, so they are cut from its end by
			// length.
			switches = cmdLine.GetSwitches().Trim();
			if (switches.Length > 0)
			{
				fileName = fileName.Substring(0, fileName.Length - switches.Length).TrimEnd();
			}

			// Substitute for single dot at beginning
			if (fileName.StartsWith(@".\"))
			{
				fileName = fileName.Substring(2);
			}
			// Substitute for single '\' at beginning
			else if (fileName.Length > 0 && fileName[0] == '\\' && !(fileName.StartsWith(@"\\")) && !String.IsNullOrEmpty(sourceFolderPath))
			{
				string root = Path.GetPathRoot(sourceFolderPath);
				fileName = fileName.Substring(1);
				fileName = Path.Combine(root, fileName);
			}

			// A reference made only of ".\" or switches ends up empty here.
			if (string.IsNullOrEmpty(fileName))
			{
				errMsg = ImportReportMessages.ImportLegacyFileReferencesFileNameExpected;
				return false;
			}

			// If we don't have a source path, we can't read relative path file names; so just output the
			//  filename as it is
			if (string.IsNullOrEmpty(sourceFolderPath))
			{
				resolvedFilePath = fileName;
				authorFileRef = fileName;
				return true;
			}

			resolvedFilePath = Util.EnforceActualFileName(Util.MakeFullPath(fileName, sourceFolderPath));
			// The author reference keeps only the file name, matching on-disk casing from the
			// resolved path; the dependency carries the full path.
			authorFileRef = Path.GetFileName(resolvedFilePath);
			return true;
		}
	}
}

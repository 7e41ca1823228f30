/*
 * Sends files to the recycle bin through the Visual Basic FileSystem API and reports failure as
 * false instead of throwing. For a template, it also moves the ancillary files that share its name
 * with other extensions, but only when asked and only if the template itself moved. The manifest
 * file is moved in every case.
 */
using System;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace EvmeDex.Platform.FileSystemContent
{
	internal static class RecycleBin
	{
		internal static bool MoveFileToRecycleBin(string fileName)
		{
			// A missing file counts as success, so callers can't tell it apart from a real move.
			bool bOK = true;
			
			if (File.Exists(fileName))
			{
				try
				{
					// With OnlyErrorDialogs an error dialog may appear, and any exception becomes
					// a false result.
					FileSystem.DeleteFile(fileName, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
				}
				catch (Exception)
				{
					bOK = false;
				}
			}

			return (bOK);
		}

		internal static void MoveTemplateToRecycleBin(string fileName, bool moveAncillaryFiles)
		{
			if (MoveFileToRecycleBin(fileName))
			{
				if (moveAncillaryFiles)
				{
					// One HDFileName is reused, changing only its extension for each ancillary
					// file; their individual results are ignored.
					EvmeDex.Platform.Utility.HDFileName hdFileName = new Utility.HDFileName(fileName);
					hdFileName.SetExtension(Utility.Util.GetFileExt(Utility.FileType.Qleave));
					MoveFileToRecycleBin(hdFileName.GetPathAndFileName());
					hdFileName.SetExtension(Utility.Util.GetFileExt(Utility.FileType.Ques));
					MoveFileToRecycleBin(hdFileName.GetPathAndFileName());
					hdFileName.SetExtension(Utility.Util.GetFileExt(Utility.FileType.Qwint));
					MoveFileToRecycleBin(hdFileName.GetPathAndFileName());
					hdFileName.SetExtension(Utility.Util.GetFileExt(Utility.FileType.Qlog));
					MoveFileToRecycleBin(hdFileName.GetPathAndFileName());
					hdFileName.SetExtension(Utility.Util.GetFileExt(Utility.FileType.Qhelp));
					MoveFileToRecycleBin(hdFileName.GetPathAndFileName());
				}
			}

			// Move the manifest file to the recycle bin.
			Utility.HDFileName hdManifestFile = new Utility.HDFileName(fileName + ".manifest.xml");
			// This runs even if the template move failed. The manifest name appends
			// ".manifest.xml" to the full template name, so it keeps the template's own extension.
			MoveFileToRecycleBin(hdManifestFile.GetPathAndFileName());
		}
	}
}

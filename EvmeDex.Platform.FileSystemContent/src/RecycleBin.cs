using System;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace EvmeDex.Platform.FileSystemContent
{
	internal static class RecycleBin
	{
		/// <summary>
		/// Also returns true when the file does not exist. Only a failed delete call returns false.
		/// </summary>
		internal static bool MoveFileToRecyleBin(string fileName)
		{
			bool bOK = true;
			
			if (File.Exists(fileName))
			{
				try
				{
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
			if (MoveFileToRecyleBin(fileName))
			{
				// Companion files are moved only when the template was moved or was absent. A
				// failure on one companion does not stop the others.
				if (moveAncillaryFiles)
				{
					EvmeDex.Platform.Utility.HDFileName hdFileName = new Utility.HDFileName(fileName);
					hdFileName.SetExtension(Utility.Util.GetFileExt(Utility.FileType.Qleave));
					MoveFileToRecyleBin(hdFileName.GetPathAndFileName());
					hdFileName.SetExtension(Utility.Util.GetFileExt(Utility.FileType.Ques));
					MoveFileToRecyleBin(hdFileName.GetPathAndFileName());
					hdFileName.SetExtension(Utility.Util.GetFileExt(Utility.FileType.Qwint));
					MoveFileToRecyleBin(hdFileName.GetPathAndFileName());
					hdFileName.SetExtension(Utility.Util.GetFileExt(Utility.FileType.Qlog));
					MoveFileToRecyleBin(hdFileName.GetPathAndFileName());
					hdFileName.SetExtension(Utility.Util.GetFileExt(Utility.FileType.Qhelp));
					MoveFileToRecyleBin(hdFileName.GetPathAndFileName());
				}
			}

			// Move the manifest file to the recycle bin.
			Utility.HDFileName hdManifestFile = new Utility.HDFileName(fileName + ".manifest.xml");
			// This runs even when the template could not be moved, unlike the companion files.
			MoveFileToRecyleBin(hdManifestFile.GetPathAndFileName());
		}
	}
}

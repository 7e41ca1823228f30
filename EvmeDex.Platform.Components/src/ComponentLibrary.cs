using System;
using System.IO;

namespace EvmeDex.Platform.Components
{
    /// <summary>
    /// Open a component file
    /// </summary>
    public class ComponentLibrary : ComponentCollection
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ComponentLibrary() : base()
		{
			// set file path to empty string to indicate that this is a new library
			// that has not yet been saved, since the file extension is not unique
			_filePath = string.Empty;
		}

		#region Types

		/// <summary>
		/// Modes in which the library can be opened
		/// </summary>
		public enum AccessMode
		{
			UNDEFINED_ACCESS,
			READ_ONLY_ACCESS,
			READ_WRITE_ACCESS
		}


		/// <summary>
		/// Add these flags to an open mode if necessary in the call to OpenLib
		/// </summary>
		[Flags]
		public enum GetFlags
		{
			SEED_LIBRARY = 0x0001, // no file to initialize
			CHECK_PASSWORD = 0x0002,
			CHECK_SECURITY = 0x0004,
			GET_SILENT = 0x0008
		}

		/// <summary>
		/// Return value from file IO routines
		/// </summary>
		public enum IOResult
		{
			SUCCESS,
			SUCCESS_WITH_WARNING,
			SUCCESS_WITH_WARNING_LONG,
			FAILURE
		};

		/// <summary>
		/// The file type
		/// </summary>
		public enum FileType
		{
			PORTABLE_ASCII_V,
			BINARY_V
		}

		#endregion

		#region Primitives

		/// <summary>
		/// Open a component file
		/// </summary>
		/// <param name="cmpFilePath">path to comp file</param>
		/// <param name="openMode"></param>
		/// <param name="getFlags"></param>
		/// <param name="errorText"></param>
		/// <returns></returns>
		IOResult OpenLib(string cmpFilePath, AccessMode openMode, GetFlags getFlags, out string errorText)
        {
			string justFileName = Path.GetFileName(cmpFilePath);
			string theDirPath = Path.GetDirectoryName(cmpFilePath);
			IOResult retVal = IOResult.SUCCESS;

			// A bare file name with no directory part is refused before the disk is checked, so
			// relative names in the working folder never load.
			if (!string.IsNullOrEmpty(theDirPath))
            {
				if (File.Exists(cmpFilePath))
				{
					try
					{
						// The file path is set only after deserializing succeeds, so a failed read
						// leaves the library's previous path and IsNew state as they were.
						ComponentXmlSerializer.DeserializeComponentCollection(cmpFilePath, this);
						_filePath = cmpFilePath;
						errorText = string.Empty;
						return IOResult.SUCCESS;
					}
					catch (Exception e)
					{
						// Any exception from reading is turned into FAILURE with its message;
						// nothing is rethrown to the caller.
						errorText = "Reading file failed: " + e.Message;
						return IOResult.FAILURE;
					}
				}
				errorText = "File not found";
				return IOResult.FAILURE;
			}
			errorText = "file not found";
			return IOResult.FAILURE;
		}

		#endregion

		#region Public instance methods

		/// <summary>
		/// Load the component file and set the file path properties
		/// </summary>
		/// <param name="cmpFilePath">path to the file</param>
		/// <param name="errorText">error message, if any</param>
		/// <returns>true on success</returns>
		public bool Load(string cmpFilePath, out string errorText)
        {
			// Load succeeds only on plain SUCCESS; the warning results would count as failure
			// here.
			return OpenLib(cmpFilePath, AccessMode.READ_ONLY_ACCESS, GetFlags.GET_SILENT, out errorText) == IOResult.SUCCESS;
		}

		/// <summary>
		/// Save the question list to the file it was loaded from.
		/// </summary>
		/// <param name="errorText">Error message (on failure)</param>
		/// <returns>TRUE on success</returns>
		public bool Save(out string errorText)
        {
			// A new library has no path to write to, so callers must use SaveAs first.
			if (IsNew)
			{
				errorText = "Cannot save a new component collection";
				return false;
			}

			try
			{
				ComponentXmlSerializer.SerializeComponentCollection(_filePath, this);

				// Note that one could argue that this is not part of Save's contract, especially
				// since IsModified is not public outside of this class.  But, if it is modified
				// and .. it does indeed get saved, it makes sense to set this flag to false.
				IsModified = false;

				errorText = string.Empty;
				return true;
			}
			catch (Exception e)
			{
				errorText = "Saving component collection failed: " + e.Message;
				return false;
			}
		}

		/// <summary>
		/// Save the question list to the specified file.
		/// </summary>
		/// <param name="cmpFilePath">where to save the library</param>
		/// <param name="errorText">Error message (on failure)</param>
		/// <returns>TRUE on success</returns>
		public bool SaveAs(string cmpFilePath, out string errorText)
		{
			// The path and modified flag change only after a successful write, so a failed SaveAs
			// keeps the old target.
			if (SaveCopyAs(cmpFilePath, out errorText))
			{
				_filePath = cmpFilePath;
				IsModified = false;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Save the question list to the specified file
		/// </summary>
		/// <param name="cmpFilePath">where to save the file</param>
		/// <param name="errorText">Set to error message on return if return value is false</param>
		/// <returns>True on success</returns>
		public bool SaveCopyAs(string cmpFilePath, out string errorText)
		{
			try
			{
				// Unlike SaveAs, this leaves the file path and IsModified unchanged, so later Save
				// calls still go to the original file.
				ComponentXmlSerializer.SerializeComponentCollection(cmpFilePath, this);
				errorText = string.Empty;
				return true;
			}
			catch (Exception e)
			{
				errorText = "Saving component collection failed: " + e.Message;
				return false;
			}
		}

        #endregion

        #region Properties

        /// <summary>
        /// True if file path has not yet been specified because the library is new
        /// </summary>
        public bool IsNew => string.IsNullOrEmpty(_filePath);

		/// <summary>
		/// The path to the comp file
		/// </summary>
		public string FilePath => _filePath;

		#endregion

		#region File-Variables

		string _filePath;

		#endregion

		/// <summary>
		/// Close a component file
		/// </summary>
		/// <returns></returns>
		public bool CloseLib()
        {
			// Clearing the path makes IsNew true again, so Save refuses until SaveAs is used.
			_filePath = string.Empty;		
			this.ResetCollection();
			return true;
		}

	}
}

// A list of all the error codes returned by the converter...
namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Integer result codes numbered 0 to 17 with no gaps, plus a lookup that turns a code back
    /// into its constant's name.
    /// </summary>
    public static class HDConvErrors
	{
		/// <summary>
		/// Zero is the only success value; codes 1 through 17 each stand for a distinct failure.
		/// </summary>
		public const int HDCONV_SUCCESS = 0;
		public const int HDCONV_FAILED = 1;
		public const int HDCONV_UNKNOWN_CONVERSION_TYPE = 2;
		public const int HDCONV_WRONG_NUMBER_OF_ARGUMENTS = 3;
		public const int HDCONV_CREATE_CONTROL_FAILED = 4;
		public const int HDCONV_INPUT_FILE_NOT_FOUND = 5;
		public const int HDCONV_READING_FILE_FAILED = 6;
		public const int HDCONV_DELETING_OUTPUT_FILE_FAILED = 7;
		public const int HDCONV_WRITING_OUTPUT_FILE_FAILED = 8;
		public const int HDCONV_TERPDCSTART2_FAILED = 9;
		public const int HDCONV_TERPDCPRINTPAGE_FAILED = 10;
		public const int HDCONV_TERPDCEND_FAILED = 11;
		public const int HDCONV_READING_TEXTFILE_FAILED = 12;
		public const int HDCONV_WRITING_TEXTFILE_FAILED = 13;
		public const int HDCONV_CREATE_SESSION_FAILED = 14;
		public const int HDCONV_HRSCONVERTFILE_FAILED = 15;
		/// <summary>
		/// 16 and 17 are the highest codes, so the switch in GetConvErrorText covers every value
		/// from 0 through 17.
		/// </summary>
		public const int HDCONV_NON_ANSI_INPUT_FILENAME_NOT_SUPPORTED_YET = 16;
		public const int HDCONV_NON_ANSI_OUTPUT_FILENAME_NOT_SUPPORTED_YET = 17;

		/// <summary>
		/// Returns the exact text of the matching constant's name, so 5 gives
		/// "HDCONV_INPUT_FILE_NOT_FOUND" and a log shows the name instead of the number. A constant
		/// added above without a case here falls through to the default text.
		/// </summary>
		public static string GetConvErrorText(int err)
		{
			switch (err)
			{
				case HDCONV_SUCCESS:
					return "HDCONV_SUCCESS";
				case HDCONV_FAILED:
					return "HDCONV_FAILED";
				case HDCONV_UNKNOWN_CONVERSION_TYPE:
					return "HDCONV_UNKNOWN_CONVERSION_TYPE";
				case HDCONV_WRONG_NUMBER_OF_ARGUMENTS:
					return "HDCONV_WRONG_NUMBER_OF_ARGUMENTS";
				case HDCONV_CREATE_CONTROL_FAILED:
					return "HDCONV_CREATE_CONTROL_FAILED";
				case HDCONV_INPUT_FILE_NOT_FOUND:
					return "HDCONV_INPUT_FILE_NOT_FOUND";
				case HDCONV_READING_FILE_FAILED:
					return "HDCONV_READING_FILE_FAILED";
				case HDCONV_DELETING_OUTPUT_FILE_FAILED:
					return "HDCONV_DELETING_OUTPUT_FILE_FAILED";
				case HDCONV_WRITING_OUTPUT_FILE_FAILED:
					return "HDCONV_WRITING_OUTPUT_FILE_FAILED";
				case HDCONV_TERPDCSTART2_FAILED:
					return "HDCONV_TERPDCSTART2_FAILED";
				case HDCONV_TERPDCPRINTPAGE_FAILED:
					return "HDCONV_TERPDCPRINTPAGE_FAILED";
				case HDCONV_TERPDCEND_FAILED:
					return "HDCONV_TERPDCEND_FAILED";
				case HDCONV_READING_TEXTFILE_FAILED:
					return "HDCONV_READING_TEXTFILE_FAILED";
				case HDCONV_WRITING_TEXTFILE_FAILED:
					return "HDCONV_WRITING_TEXTFILE_FAILED";
				case HDCONV_CREATE_SESSION_FAILED:
					return "HDCONV_CREATE_SESSION_FAILED";
				case HDCONV_HRSCONVERTFILE_FAILED:
					return "HDCONV_HRSCONVERTFILE_FAILED";
				case HDCONV_NON_ANSI_INPUT_FILENAME_NOT_SUPPORTED_YET:
					return "HDCONV_NON_ANSI_INPUT_FILENAME_NOT_SUPPORTED_YET";
				case HDCONV_NON_ANSI_OUTPUT_FILENAME_NOT_SUPPORTED_YET:
					return "HDCONV_NON_ANSI_OUTPUT_FILENAME_NOT_SUPPORTED_YET";
				// Any other value, such as -1 or 18, gives this fixed text and no exception.
				default:
					return "unknown error";
			}
		}
	};
}

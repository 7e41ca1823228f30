using System;

namespace EvmeDex.Platform.Language {

	/// <summary>
	/// Startup defaults shared by the whole process; they are static and mutable, so every caller
	/// sees the same values.
	/// </summary>
	public static class GLOBAL_LANG{
 		
		// Global Language Information for setting language. at startup
		public static LanguageCode DefLang = LanguageCode.noLanguage;

		// Holds the global default date format
		public static string SzDefDateFmt = null;	//PSZ

		////////////////////////////////////////////////////	
		//  The following is specific to EvmeDex Dialogs  //
		////////////////////////////////////////////////////

		// This is a global date value that is used as an example for closed field date formats
		public static DateTime? PExampleDate = null; // PDATE
	
		// The global language default date entry format
		public static string SzDateEntryFmt = null; 	//PSZ
	}
}

namespace EvmeDex.Platform.Language {
	/*************************************************************************
		These are the definitions for calling our decoding and encoding functions
	 *************************************************************************/
	// BOOL DoDecodeCardinal(ppnum, psz, ppactLen, pfOrdinal<in/out>, pchSpace, pngender);
	delegate bool DECCARDPROC(out double ppnum, string psz, out int ppactLen,out bool pfOrdinal, out char pchSpace, out int pngender);

	// DoEncodeCardinal(fnum, phStr, pfOrdinal, chSpace, ngender, ncountry);
	delegate string ENCCARDPROC(double fnum, out string phStr, bool pfOrdinal, char chSpace, int ngender, int ncountry);

	// BOOL DoIsOrdinalSuffix(nVal, buf, psz);
	delegate int ISORDSFXPROC(int nVal, string psz);

	// void DoGetOrdinalSuffix(val, buf, psz);
	delegate void GETORDSFXPROC(int val, out string psz);

	// string DoCheckAndUpdateCurrencyToSingular(double a, string mergeText);
	delegate string UPDATECURRENCYTOSINGULARPROC(double n, string s);

	/// <summary>
	/// Signature shared by each language's LoadString; ids come from LangInfo, and French returns
	/// an empty string for ids it does not know.
	/// </summary>
	delegate void LOADSTRPROC(int id, out string s);
}

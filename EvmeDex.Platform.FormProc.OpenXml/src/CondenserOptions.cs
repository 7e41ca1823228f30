/*
 * Groups public boolean flags, each named for a kind of document metadata or markup, plus one for
 * accepting changes; a default instance leaves every flag false.
 */
namespace EvmeDex.Platform.FormProc.OpenXml
{
	public struct CondenserOptions
	{
		public bool _removeRsids;
		public bool _removeTitle;
		public bool _removeSubject;
		public bool _removeAuthor;
		public bool _removeManager;
		public bool _removeCompany;
		public bool _removeCategory;
		public bool _removeKeywords;
		public bool _removeHLinkBase;
		public bool _removeCreationTime;
		public bool _removeRevisionTime;
		public bool _removeLastPrintTime;
		public bool _removeVersion;
		public bool _removeInternalVersion;
		public bool _removeTotalEditingTime;
		public bool _removePageCount;
		public bool _removeLineCount;
		public bool _removeParaCount;
		public bool _removeWordCount;
		public bool _removeCharCount;
		public bool _removeNonSpaceCharCount;
		public bool _removeId;
		public bool _acceptChanges;
		public bool _removeChangeTracking;
		public bool _removeComments;
		public bool _removeUserProps;
		public bool _removeHtmlInfo;
		public bool _removeUnusedHdrFtr;
		public bool _removeProofing;
		public bool _removeGoBackBkmk;
		public bool _removeLastRenderedBreaks;

		/// <summary>
		/// Chaining to this() zeroes every field first, so new CondenserOptions(true) turns on only
		/// _removeComments and leaves all other flags false.
		/// </summary>
		public CondenserOptions(bool removeComments)
			: this()
		{
			_removeComments = removeComments;
		}
	}

}

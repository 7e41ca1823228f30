// Stand-in for Microsoft.Office.Interop.Word: the enums the Word add-in uses (values as in Word).
namespace Microsoft.Office.Interop.Word
{
	public enum WdContentControlType { wdContentControlRichText = 0, wdContentControlText = 1, wdContentControlPicture = 2, wdContentControlComboBox = 3, wdContentControlDropdownList = 4, wdContentControlBuildingBlockGallery = 5, wdContentControlDate = 6, wdContentControlGroup = 7, wdContentControlCheckBox = 8, wdContentControlRepeatingSection = 9 }

	public enum WdStoryType { wdMainTextStory = 1, wdFootnotesStory = 2, wdEndnotesStory = 3, wdCommentsStory = 4, wdTextFrameStory = 5, wdEvenPagesHeaderStory = 6, wdPrimaryHeaderStory = 7, wdEvenPagesFooterStory = 8, wdPrimaryFooterStory = 9, wdFirstPageHeaderStory = 10, wdFirstPageFooterStory = 11, wdFootnoteSeparatorStory = 12, wdFootnoteContinuationSeparatorStory = 13, wdFootnoteContinuationNoticeStory = 14, wdEndnoteSeparatorStory = 15, wdEndnoteContinuationSeparatorStory = 16, wdEndnoteContinuationNoticeStory = 17 }

	public enum WdUnits { wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdLine = 5, wdStory = 6 }

	public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }

	/// <summary>
	/// WdInformation, WdColorIndex and WdColor, like several other enums here, declare only a few
	/// of Word's members; other Word values can be reached only by casting.
	/// </summary>
	public enum WdInformation { wdWithInTable = 12, wdInHeaderFooter = 28 }

	public enum WdColorIndex { wdAuto = 0, wdBlack = 1, wdBlue = 2 }

	public enum WdColor { wdColorAutomatic = -16777216, wdColorBlack = 0 }

	public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdPromptToSaveChanges = -2, wdSaveChanges = -1 }

	public enum WdSaveFormat { wdFormatDocument = 0, wdFormatRTF = 6, wdFormatXMLDocument = 12, wdFormatDocumentDefault = 16 }

	public enum WdViewType { wdNormalView = 1, wdOutlineView = 2, wdPrintView = 3 }

	public enum WdConstants { wdBackward = -1073741823, wdForward = 1073741823 }

	public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1, wdFindAsk = 2 }

	public enum WdHeaderFooterIndex { wdHeaderFooterPrimary = 1, wdHeaderFooterFirstPage = 2, wdHeaderFooterEvenPages = 3 }
}

/*
 * Holds integer depth counters for forced character formatting, plus a zoom value and a web link
 * string, which can be zeroed or copied wholesale from another instance. The copy constructor and
 * Assign both go through CopyStateDepths, and Clear goes through ClearStateDepths. A new field
 * therefore has to be added to those two methods and to the default constructor to be copied and
 * reset consistently.
 */
namespace EvmeDex.Platform.FormProc
{
	/// <summary>
	/// Character properties
	/// </summary>
	public class SDotCmdCharProps
	{
		public int _forcedCapsDepth;
		public int _forcedBoldDepth;
		public int _forcedHiddenDepth;
		public int _forcedItalicsDepth;
		public int _forcedSmallCapsDepth;
		public int _forcedUnderlineDepth;
		public int _forcedStrikeDepth;
		public int _forcedLeadingCapsDepth;
		public int _forcedTitleCapsDepth;
		public int _forcedZoomDepth;
		public int _forcedZoom;
		public int _forcedWebLinkDepth;
		public string _webLink;

		public SDotCmdCharProps()
		{
			_forcedCapsDepth = 0;
			_forcedBoldDepth = 0;
			_forcedHiddenDepth = 0;
			_forcedItalicsDepth = 0;
			_forcedSmallCapsDepth = 0;
			_forcedUnderlineDepth = 0;
			_forcedStrikeDepth = 0;
			_forcedLeadingCapsDepth = 0;
			_forcedTitleCapsDepth = 0;
			_forcedZoomDepth = 0;
			_forcedZoom = 0;
			_forcedWebLinkDepth = 0;
			_webLink = string.Empty;
		}

		public SDotCmdCharProps( SDotCmdCharProps src )
		{
			// Reads every field of src directly, so a null src throws NullReferenceException.
			CopyStateDepths( src );
		}

		public void CopyStateDepths( SDotCmdCharProps src )
		{
			_forcedCapsDepth = src._forcedCapsDepth;
			_forcedBoldDepth = src._forcedBoldDepth;
			_forcedHiddenDepth = src._forcedHiddenDepth;
			_forcedItalicsDepth = src._forcedItalicsDepth;
			_forcedSmallCapsDepth = src._forcedSmallCapsDepth;
			_forcedUnderlineDepth = src._forcedUnderlineDepth;
			_forcedStrikeDepth = src._forcedStrikeDepth;
			_forcedLeadingCapsDepth = src._forcedLeadingCapsDepth;
			_forcedTitleCapsDepth = src._forcedTitleCapsDepth;
			_forcedZoomDepth = src._forcedZoomDepth;
			_forcedZoom = src._forcedZoom;
			_forcedWebLinkDepth = src._forcedWebLinkDepth;
			// The string reference is shared, but strings are immutable, so later changes to
			// either instance do not affect the other.
			_webLink = src._webLink;
		}

		public void ClearStateDepths()
		{
			_forcedCapsDepth = 0;
			_forcedBoldDepth = 0;
			_forcedHiddenDepth = 0;
			_forcedItalicsDepth = 0;
			_forcedSmallCapsDepth = 0;
			_forcedUnderlineDepth = 0;
			_forcedStrikeDepth = 0;
			_forcedLeadingCapsDepth = 0;
			_forcedTitleCapsDepth = 0;
			_forcedZoomDepth = 0;
			_forcedZoom = 0;
			_forcedWebLinkDepth = 0;
			// Empty rather than null, matching the default constructor.
			_webLink = "";
		}

		public void Assign( SDotCmdCharProps src )
		{
			CopyStateDepths( src );
		}

		public void Clear()
		{
			ClearStateDepths();
		}
	}
}

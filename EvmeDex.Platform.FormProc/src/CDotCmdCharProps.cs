/*
 * Keeps a nesting count for each forced character property (caps, bold, hidden, italics, small
 * caps, underline, strike, leading caps, title caps, zoom and web link), plus the zoom percentage
 * and the link target. Each Inc or Begin call raises a count and the matching Dec or End lowers
 * it, and a count above zero means the property is in force. Compare orders two instances field by
 * field, and Equals, the operators and CompareTo all rest on that comparison.
 */
using System;


namespace EvmeDex.Platform.FormProc
{
	/// <summary>
	/// The counters are inherited fields, so values from CopyStateDepths and these accessors share
	/// the same storage.
	/// </summary>
	public class CDotCmdCharProps : SDotCmdCharProps, IEquatable<CDotCmdCharProps>, IComparable<CDotCmdCharProps>
	{
		public CDotCmdCharProps()	{
		}

		/// <summary>
		/// Builds a new instance holding the same depths as src through CopyStateDepths.
		/// </summary>
		public CDotCmdCharProps(CDotCmdCharProps src) {
			Duplicate(src);
		}

		/// <summary>
		/// Assign and Duplicate both copy through CopyStateDepths and so behave the same.
		/// </summary>
		public void Assign(CDotCmdCharProps src) {
			CopyStateDepths(src);
		}

		public void Duplicate(CDotCmdCharProps src) {
			CopyStateDepths(src);
		}

		public int GetForcedCapsDepth() {
			return _forcedCapsDepth;
		}

		/// <summary>
		/// The counters have no lower bound, so an unmatched Dec call drives a depth below zero.
		/// </summary>
		public void IncForcedCapsDepth() {
			_forcedCapsDepth++;
		}

		public void DecForcedCapsDepth() {
			_forcedCapsDepth--;
		}

		public int GetForcedBoldDepth() {
			return _forcedBoldDepth;
		}

		public void IncForcedBoldDepth() {
			_forcedBoldDepth++;
		}

		public void DecForcedBoldDepth() {
			_forcedBoldDepth--;
		}

		public int GetForcedHiddenDepth() {
			return _forcedHiddenDepth;
		}

		public void IncForcedHiddenDepth() {
			_forcedHiddenDepth++;
		}

		public void DecForcedHiddenDepth() {
			_forcedHiddenDepth--;
		}
	
		public int GetForcedItalicsDepth() {
			return _forcedItalicsDepth;
		}

		public void IncForcedItalicsDepth() {
			_forcedItalicsDepth++;
		}

		public void DecForcedItalicsDepth() {
			_forcedItalicsDepth--;
		}

		public int GetForcedSmallCapsDepth() {
			return _forcedSmallCapsDepth;
		}

		public void IncForcedSmallCapsDepth() {
			_forcedSmallCapsDepth++;
		}

		public void DecForcedSmallCapsDepth() {
			_forcedSmallCapsDepth--;
		}
	
		public int GetForcedUnderlineDepth() {
			return _forcedUnderlineDepth;
		}

		public void IncForcedUnderlineDepth() {
			_forcedUnderlineDepth++;
		}

		public void DecForcedUnderlineDepth() {
			_forcedUnderlineDepth--;
		}

		public int GetForcedStrikeDepth() {
			return _forcedStrikeDepth;
		}

		public void IncForcedStrikeDepth() {
			_forcedStrikeDepth++;
		}

		public void DecForcedStrikeDepth() {
			_forcedStrikeDepth--;
		}
			
		public int GetForcedLeadingCapsDepth() {
			return _forcedLeadingCapsDepth;
		}

		public void IncForcedLeadingCapsDepth() {
			_forcedLeadingCapsDepth++;
		}

		public void DecForcedLeadingCapsDepth() {
			_forcedLeadingCapsDepth--;
		}

		public int GetForcedTitleCapsDepth() {
			return _forcedTitleCapsDepth;
		}

		public void IncForcedTitleCapsDepth() {
			_forcedTitleCapsDepth++;
		}

		public void DecForcedTitleCapsDepth() {
			_forcedTitleCapsDepth--;
		}
	
		public int GetForcedZoomDepth() {
			return _forcedZoomDepth;
		}

		public int GetForcedZoom() {
			return _forcedZoom;
		}

		/// <summary>
		/// Only the outermost zoom sets the percentage; nested calls just deepen the count. For
		/// example, BeginFontZoom(150) then BeginFontZoom(200) leaves zoom 150 at depth 2.
		/// </summary>
		public void BeginFontZoom(int nPercent) {
			if (_forcedZoomDepth == 0) _forcedZoom = nPercent;
			_forcedZoomDepth++;
		}

		/// <summary>
		/// The stored percentage is kept after the depth returns to zero.
		/// </summary>
		public void EndFontZoom() {
			_forcedZoomDepth--;
		}

		/// <summary>
		/// Each call replaces the target, so a nested link hides the outer one.
		/// </summary>
		public void BeginLink(string szTarget) {
			_forcedWebLinkDepth++;
			_webLink = szTarget;
		}

		public string GetLinkTarget() {
			return _webLink;
		}

		public int GetForcedWebLinkDepth() {
			return _forcedWebLinkDepth;
		}

		/// <summary>
		/// The target is cleared on every call, whatever the depth: after two BeginLink calls and
		/// one EndLink, the depth is 1 but GetLinkTarget returns an empty string.
		/// </summary>
		public void EndLink() {
			_forcedWebLinkDepth--;
			_webLink = string.Empty;
		}

		/// <summary>
		/// Links count through the target text rather than _forcedWebLinkDepth, so a link whose
		/// target has been cleared does not count; a negative depth counts as forced.
		/// </summary>
		public bool HasForcedProps() {
			return _forcedCapsDepth != 0
						|| _forcedBoldDepth != 0
						|| _forcedHiddenDepth != 0
						|| _forcedItalicsDepth != 0
						|| _forcedSmallCapsDepth != 0
						|| _forcedUnderlineDepth != 0
						|| _forcedStrikeDepth != 0
						|| _forcedZoomDepth != 0
						|| _forcedLeadingCapsDepth != 0
						|| _forcedTitleCapsDepth != 0
						|| !string.IsNullOrEmpty(_webLink);
		}

		/// <summary>
		/// Compares the ten depths in the order listed, returning at the first difference, then the
		/// link targets ordinally. The zoom percentage and the link depth are not compared, so
		/// instances differing only in those compare as 0; other must not be null.
		/// </summary>
		public int Compare(CDotCmdCharProps obj) {
			return _forcedCapsDepth < obj._forcedCapsDepth ? -1 :
						_forcedCapsDepth > obj._forcedCapsDepth ? 1 :

						_forcedBoldDepth < obj._forcedBoldDepth ? -1 :
						_forcedBoldDepth > obj._forcedBoldDepth ? 1 :

						_forcedHiddenDepth < obj._forcedHiddenDepth ? -1 :
						_forcedHiddenDepth > obj._forcedHiddenDepth ? 1 :

						_forcedItalicsDepth < obj._forcedItalicsDepth ? -1 :
						_forcedItalicsDepth > obj._forcedItalicsDepth ? 1 :

						_forcedSmallCapsDepth < obj._forcedSmallCapsDepth ? -1 :
						_forcedSmallCapsDepth > obj._forcedSmallCapsDepth ? 1 :

						_forcedUnderlineDepth < obj._forcedUnderlineDepth ? -1 :
						_forcedUnderlineDepth > obj._forcedUnderlineDepth ? 1 :

						_forcedStrikeDepth < obj._forcedStrikeDepth ? -1 :
						_forcedStrikeDepth > obj._forcedStrikeDepth ? 1 :

						_forcedZoomDepth < obj._forcedZoomDepth ? -1 :
						_forcedZoomDepth > obj._forcedZoomDepth ? 1 :
			
						_forcedLeadingCapsDepth < obj._forcedLeadingCapsDepth ? -1 :
						_forcedLeadingCapsDepth > obj._forcedLeadingCapsDepth ? 1 :
			
						_forcedTitleCapsDepth < obj._forcedTitleCapsDepth ? -1 :
						_forcedTitleCapsDepth > obj._forcedTitleCapsDepth ? 1 :

						string.Compare(_webLink, obj._webLink, StringComparison.Ordinal);
		}

		public override bool Equals(object obj) {
			return Equals(obj as CDotCmdCharProps);
		}

		/// <summary>
		/// A null argument is unequal, the same reference is equal, and anything else is equal when
		/// Compare returns 0.
		/// </summary>
		public bool Equals(CDotCmdCharProps other) {
			if ((object)other == null) return false;
			if ((object)this == (object)other) return true;
			return Compare(other) == 0;
		}

		/// <summary>
		/// Every instance hashes to 0, so equal objects always hash alike.
		/// </summary>
		public override int GetHashCode() {
			return 0;
		}

		/// <summary>
		/// Null-safe: two nulls are equal, and a single null is unequal.
		/// </summary>
		public static bool Equals(CDotCmdCharProps a, CDotCmdCharProps b) {
			if ((object)a != null) return a.Equals(b);
			return (object)b == null;
		}

		/// <summary>
		/// Both operators go through the static Equals, so comparing with null never throws.
		/// </summary>
		public static bool operator==(CDotCmdCharProps a, CDotCmdCharProps b) {
			return Equals(a, b);
		}

		public static bool operator!=(CDotCmdCharProps a, CDotCmdCharProps b) {
			return !Equals(a, b);
		}

		public int CompareTo(CDotCmdCharProps other) {
			return Compare(other);
		}
	}
}

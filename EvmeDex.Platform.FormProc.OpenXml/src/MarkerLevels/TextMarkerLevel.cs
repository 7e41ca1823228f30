using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml.MarkerLevels
{
	/**
	 * This is a marker level for OPC text containing levels (MainDoc, Headers, Footnotes, Comments, etc.)
	 *
	 * In theory, none of the TextMarkerLevel positions will be ambiguous, unless it is
	 * NodeTextOffset or TextOffset are greater than the length of the current node's text.
	 *
	 * It is convenient from a programming perspective for the Text Marker Level position to be
	 * unambiguous...
	 */
	abstract class TextMarkerLevel : MarkerLevel
	{
		protected int m_txtOffset;
		protected int m_nodeTxtOffset;
		protected RunFormatInfo m_runFormatInfo;

		//
		//
		// Constructors/initializers
		public TextMarkerLevel(OpenXmlPart part) :
			base(part)
		{
			m_txtOffset = 0;
			m_nodeTxtOffset = 0;
			m_runFormatInfo = null;
		}
		internal TextMarkerLevel(TextMarkerLevel level) :
			base(level)
		{
			// Calls the base Duplicate a second time via the TextMarkerLevel overload; harmless
			// since it only copies fields.
			Duplicate(level);
		}
		internal void Duplicate(TextMarkerLevel level)
		{
			// Let base class handle most of it..
			base.Duplicate(level);
			m_txtOffset = level.m_txtOffset;
			m_nodeTxtOffset = level.m_nodeTxtOffset;

			// If the source level has no formatting info, then this level
			// doesn't keep any either...
			if (level.m_runFormatInfo == null)
			{
				m_runFormatInfo = null;
			}
			else
			{
				// An existing format info object is reused and overwritten, so the copy never
				// shares the source's RunFormatInfo.
				if (m_runFormatInfo == null)
					m_runFormatInfo = new RunFormatInfo();
				m_runFormatInfo.Duplicate(level.m_runFormatInfo);
			}
		}

		//
		// Positioning Functions
		internal override void SetToBoundary(Boundary boundary)
		{
			// Offsets are cleared before the base call so a level at a boundary never keeps text
			// offsets from its previous position.
			m_txtOffset = 0;
			m_nodeTxtOffset = 0;
			base.SetToBoundary(boundary);
		}
		public void SetTxtOffset(int nNodeTxtOffset, int nTxtOffset,
			bool bAtNodeStartDefault)
		{
			m_txtOffset = nTxtOffset;
			m_nodeTxtOffset = nNodeTxtOffset;
			int nNodeTextLength = 0;
			if (m_node is Text)
			{
				nNodeTextLength = (m_node as Text).Text.Length;
			}
			/*
			 * We don't let the TextMarkerLevel NodeText or TextOffset be ambiguous.
			 *
			 * In short, we clear AtNode start if we have a txt offset greater than zero,
			 * indicating that we are located somewhere after the start of the node...
			 */
			if (nTxtOffset > 0)
			{
				// A positive offset means the position is inside the node, so it cannot be at the
				// node start; e.g. offset 3 in "Hello" is after "Hel".
				m_bAtNodeStart = false;
			}
			else if (nNodeTextLength > 0)
			{
				// Offset 0 in non-empty text is unambiguously the node start; only empty text or
				// non-Text nodes use the caller's default.
				m_bAtNodeStart = true;
			}
			else
			{
				m_bAtNodeStart = bAtNodeStartDefault;
			}
			// We don't try and distinguish between at start and start-1...
			m_bAtStart = false;
		}
		public int TxtOffset
		{
			get { return m_txtOffset; }
			set { m_txtOffset = value; }
		}
		public int NodeTxtOffset
		{
			get { return m_nodeTxtOffset; }
			set { m_nodeTxtOffset = value; }
		}

		public override void SetPosToNodeEnd()
		{
			if (m_node is Text)
			{
				// At a Text node the node end means the offset equals the text length, e.g. 5 for
				// "Hello".
				m_txtOffset = (m_node as Text).Text.Length;
			}
			// A field at its start moves past its text...
			else if (m_bAtNodeStart && Owner.UseHD12Fields && DocxBaseFormProc.IsHDField(this.Node))
			{
				m_nodeTxtOffset += this.Node.InnerText.Length;
			}

			m_bAtNodeStart = false;
		}

		//
		//
		// Formatting-data functions...
		internal bool BeginCharProp(CharProp prop)
		{
			// Begin, query and end calls create the format info on demand, so after any of them
			// HasForcedCharProps is true even if nothing stays set.
			return GetRunFormatInfo().BeginCharProp(prop);
		}
		internal bool IsForcedCharPropOn(CharProp prop)
		{
			return GetRunFormatInfo().IsForcedCharPropOn(prop);
		}
		internal bool EndCharProp(CharProp prop)
		{
			return GetRunFormatInfo().EndCharProp(prop);
		}
		internal bool HasForcedCharProps()
		{
			return m_runFormatInfo != null;
		}
		internal bool IsForcedCharPropSet(CharProp prop)
		{
			if (m_runFormatInfo == null)
				return false;

			return m_runFormatInfo.IsCharPropSet(prop);
		}
		internal void ClearForcedCharProp(CharProp prop)
		{
			if (m_runFormatInfo != null)
				m_runFormatInfo.ClearCharProp(prop);
		}
		internal bool BeginFontZoom(int percent)
		{
			return GetRunFormatInfo().BeginFontZoom(percent);
		}
		internal bool EndFontZoom()
		{
			return GetRunFormatInfo().EndFontZoom();
		}
		internal bool IsFontZoomed()
		{
			return GetRunFormatInfo().IsFontZoomed();
		}
		internal int GetFontZoom()
		{
			return GetRunFormatInfo().GetFontZoom();
		}
		internal bool IsZoomSet()
		{
			if (m_runFormatInfo == null)
				return false;

			return m_runFormatInfo.IsZoomSet();
		}
		internal void ClearZoomSet()
		{
			if (m_runFormatInfo != null)
				m_runFormatInfo.ClearZoomSet();
		}
		RunFormatInfo GetRunFormatInfo()
		{
			if (m_runFormatInfo == null)
				m_runFormatInfo = new RunFormatInfo();
			return m_runFormatInfo;
		}

		//
		//
		// Required virtual functions...
		override public bool Equals(object obj)
		{
			if (base.Equals(obj) == false)
			{
				return false;
			}
			// Object is the same except for possibly TxtOffset...
			TextMarkerLevel p = obj as TextMarkerLevel;
			if (p == null)
			{
				return false;
			}

			// NodeTxtOffset and TxtOffset are both compared, matching GetHashCode.
			if (m_nodeTxtOffset != p.m_nodeTxtOffset)
			{
				return false;
			}
			if (m_txtOffset != p.m_txtOffset)
			{
				return false;
			}
			return true;
		}
		override public int GetHashCode()
		{
			if (this == null)
				return 0;
			return (BuildIdentString() + m_nodeTxtOffset.ToString() + "_" + m_txtOffset.ToString()).GetHashCode();
		}

		//
		//
		// Static functions
		public static int CompareTo(TextMarkerLevel left, TextMarkerLevel right)
		{
			// Special case: AtStart or AtEnd?
			if (left.AtStart != right.AtStart)
			{
				// A level at its start sorts before one that is not, before any offset is looked
				// at.
				return right.AtStart ? 1 : -1;
			}
			if (left.AtEnd != right.AtEnd)
			{
				return left.AtEnd ? 1 : -1;
			}

			if (left.AtEnd == false)
			{
				// Node text offset outranks text offset, which outranks tree position; nodes are
				// compared last because the tree walk is slow.
				if (left.NodeTxtOffset != right.NodeTxtOffset)
				{
					return left.NodeTxtOffset > right.NodeTxtOffset ? 1 : -1;
				}
				if (left.TxtOffset != right.TxtOffset)
				{
					return left.TxtOffset > right.TxtOffset ? 1 : -1;
				}
				// Nodes rarely the same, so do that last
				// (this is a bit slow)
				if (!(left.IsOrphanedNode() || right.IsOrphanedNode()))
				{
					if (left.Node != right.Node)
					{
						return CompareNodes(left, right);
					}
					else
					{
						if (left.AtNodeStart != right.AtNodeStart)
						{
							// Works just like the text levels...
							return left.AtNodeStart ? -1 : 1;
						}
					}
				}
			}
			// Equal...
			return 0;
		}
		// May not be the most ideal way to calculate..
		protected int CalcNodeOffset()
		{
			if (m_bAtStart)
			{
				return 0;
			}

			OpenXmlElement rootNode = m_node;

			OpenXmlElement parent;
			// Climbs from the current node until a bounding node is reached, then sums text from
			// that root in document order.
			for (parent = rootNode; parent != null && AtBoundingNode(rootNode) == false;
				rootNode = parent, parent = parent.Parent) ;
			bool found = false;
			return CalcNodeOffset(rootNode, ref found);
		}
		protected int CalcNodeOffset(OpenXmlElement firstSibling, ref bool found)
		{
			if (firstSibling == null)
				return 0;
			int sum = 0;
			// The shared found flag stops every level of the recursion once the target node is
			// reached.
			for (OpenXmlElement sibling = firstSibling; found == false && sibling != null; sibling = sibling.NextSibling())
			{
				if (sibling == m_node)
				{
					// Target node
					if (AtNodeStart == false)
					{
						// Use text from node itself too
						sum += CalcNodeOffset(sibling.FirstChild, ref found);
					}
					found = true;
					return sum;
				}
				// Not found.. try children..
				if (sibling is Text)
				{
					sum += ((sibling as Text).Text.Length);
				}
				sum += CalcNodeOffset(sibling.FirstChild, ref found);
			}
			return sum;
		}
	}
}

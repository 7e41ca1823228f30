using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml.MarkerLevels
{
	/// <summary>
	/// Abstract base class for levels in the hierarchical document markers, a collection of
	/// "pointers" into an actual WordProcessingML document, a C_SFormProcMarkerLevel "pointer" is
	/// at some sub-document "level" - in the main document, in a footnote, etc. etc. -
	/// indicating a specific, semantically-meaningful position in the WordProcessingML document,
	/// e.g. a specific insertion point into the WordProcessingML document.
	/// 
	/// This is an abstract base class for levels, and specific concrete classes derive from this
	/// one.  There are (so far) two tpes of levels:
	///	- text levels (that means text levels - the root part, i.e. the main document,
	///	  the footnotes, endnotes, comments, etc. document parts can be used as text levels)
	///	- Section-Properties levels
	/// </summary>
	public abstract class MarkerLevel
	{
		/// <summary>
		/// Declaration order matters: CompareNodes orders levels of different types by this enum's
		/// numeric value, so reordering members changes how markers sort.
		/// </summary>
		public enum LevelType
		{
			NoLevelType = 0,
			MainDoc, SectProp, HdrFtr, Comment, Footnote, Endnote
		};
		internal enum Boundary
		{
			Start, End
		};

		internal MarkerLevel(OpenXmlPart part)
		{
			// Don't do inter-class stuff - no validation!
			m_part = part;
			// The derived constructor is expected to assign the real level type; until then the
			// level compares as NoLevelType.
			m_levelType = LevelType.NoLevelType;
			// The position starts on the part's root element, which is not necessarily this
			// level's bounding node.
			m_node = part.RootElement;
			m_bAtStart = true;
			m_bAtNodeStart = true;
		}
		internal MarkerLevel(MarkerLevel level)
		{
			Duplicate(level);
		}
		abstract internal MarkerLevel CreateCopy();
		public void Duplicate(MarkerLevel level)
		{
			// Don't do inter-class stuff - no validation!
			m_part = level.m_part;
			m_levelType = level.m_levelType;
			m_node = level.m_node;
			m_bAtStart = level.m_bAtStart;
			m_bAtNodeStart = level.m_bAtNodeStart;
		}

		//
		//
		// Static functions
		internal static bool IsTextLevel(LevelType type)
		{
			switch (type)
			{
				case LevelType.MainDoc:
				case LevelType.HdrFtr:
				case LevelType.Comment:
				case LevelType.Footnote:
				case LevelType.Endnote:
					return true;
				case LevelType.SectProp:
					return false;
			}
			return false;
		}
		internal bool IsTextLevel()
		{
			return IsTextLevel(m_levelType);
		}

		//
		//
		// Properties

		internal OpenXmlPart Part
		{
			get { return m_part; }
			set { m_part = value; }
		}
		internal LevelType Level
		{
			get { return m_levelType; }
			set { m_levelType = value; }
		}
		public OpenXmlElement Node
		{
			get
			{
				return m_node;
			}
			set
			{
				// Don't do inter-class stuff - no validation!
				m_node = value;

				// If the node that got set is not a boundary node,
				// and we have an owner, we will assume that we are
				// moved past the start.
				if (AtBoundingNode(m_node) == false && m_owner != null)
				{
					m_owner.MovePastStart();
				}
			}
		}
		internal bool AtStart
		{
			get { return m_bAtStart; }
		}
		public bool AtEnd
		{
			get { return !m_bAtStart && AtBoundingNode(m_node); }
		}
		public bool AtNodeStart
		{
			get { return m_bAtNodeStart; }
			set { m_bAtNodeStart = value; }
		}
		public virtual void SetPosToNodeEnd()
		{
			m_bAtNodeStart = false;
			if (m_owner != null)
			{
				m_owner.MovePastStart();
			}
		}
		public DocxFormProcMkr Owner
		{
			get { return m_owner; }
			set { m_owner = value; }
		}
		internal void MovePastStart()
		{
			// Don't do inter-class stuff - no validation!
			m_bAtStart = false;

			// If we have an owner, notify it that this level is no
			// longer at its start boundary.
			if (m_owner != null)
			{
				m_owner.MovePastStart();
			}
		}
		internal virtual void SetToBoundary(Boundary boundary)
		{
			Node = GetBoundingNode();
			// Start and node-start are set together, so a level at its start boundary is also at
			// the start of its bounding node.
			m_bAtStart = (boundary == Boundary.Start);
			m_bAtNodeStart = m_bAtStart;

			// If we have gone past start, make sure the owner knows
			if (boundary == Boundary.End && m_owner != null)
			{
				m_owner.MovePastStart();
			}
		}
		abstract internal OpenXmlElement GetBoundingNode();
		internal void SetPosToStart()
		{
			SetToBoundary(Boundary.Start);
		}
		internal void SetPosToEnd()
		{
			// SetToBoundary already notifies the owner for Boundary.End, so the owner gets
			// MovePastStart twice here.
			SetToBoundary(Boundary.End);
			if (m_owner != null)
				m_owner.MovePastStart();
		}

		public override bool Equals(object obj)
		{
			// If parameter is null return false.
			if (obj == null)
			{
				// This is always false inside an instance method, so a null argument never
				// compares equal.
				return (this == null);
			}

			// If parameter cannot be cast to MarkerLevel return false.
			MarkerLevel p = obj as MarkerLevel;
			if (p == null)
			{
				return false;
			}

			// Fields are compared in the same set used by BuildIdentString, keeping Equals and
			// GetHashCode consistent for equal levels.
			if (m_levelType != p.m_levelType)
			{
				return false;
			}

			if (m_node == null && p.m_node != null ||
					m_node != null && m_node.Equals(p.m_node) == false)
			{
				return false;
			}

			if (m_part == null && p.m_part != null ||
					m_part != null && m_part.Equals(p.m_part) == false)
			{
				return false;
			}

			if (m_bAtStart != p.m_bAtStart)
			{
				return false;
			}

			if (m_bAtNodeStart != p.m_bAtNodeStart)
			{
				return false;
			}

			return true;
		}
		public override int GetHashCode()
		{
			if (this == null)
				return 0;
			// BuildIdentString requires m_part and m_node to be non-null or it throws.
			return BuildIdentString().GetHashCode();
		}
		public string BuildIdentString()
		{
			return m_bAtNodeStart.ToString() + m_part.ToString() + m_levelType.ToString() + m_node.ToString() + m_bAtStart.ToString();
		}

		internal static bool IsBoundingNode(OpenXmlElement node)
		{
			if (node is Document) return true;
			if (node is Header) return true;
			if (node is Footer) return true;
			if (node is Comment) return true;
			if (node is Footnote) return true;
			if (node is Endnote) return true;
			if (node is SectionProperties) return true;
			return false;
		}
		abstract internal bool AtBoundingNode(OpenXmlElement node);

		internal virtual bool IsGhostNode(OpenXmlElement node)
		{
			return false;
		}

		/// <summary>
		/// Returns true when no ancestor of the node, itself included, is a bounding node of this
		/// level, which is the case for a node detached from the document tree.
		/// </summary>
		internal bool IsOrphanedNode()
		{
			if (m_node == null)
				return false;
			// This function may be slow, but it is called rarely... 
			// It is only called when we have found text that is the
			// same from multiple docs, and it is always called for
			// exactly 2 markers...
			OpenXmlElement parent = m_node;
			for (; parent != null; parent = parent.Parent)
			{
				if (AtBoundingNode(parent))
					break;
			}
			return parent == null;
		}
		public static int CompareNodes(MarkerLevel left, MarkerLevel right)
		{

			// Levels of different types are ordered by LevelType value alone, e.g. MainDoc (1)
			// sorts before Footnote (4) whatever the nodes are.
			if (left.Level != right.Level)
			{
				// Very different....
				return (left.Level < right.Level) ? -1 : 1;
			}
			if (left.Node == right.Node)
			{
				if (left.AtNodeStart != right.AtNodeStart)
				{
					// Works just like the text levels...
					return left.AtNodeStart ? -1 : 1;
				}
				// Exact same level and position in node...
				return 0;
			}

			OpenXmlElement rootParent = FindCommonParent(left.Node, right.Node);

			// Zero here means "not comparable", not "same position"; callers cannot tell the two
			// apart.
			if (rootParent == null)
			{
				// Nodes do not have a common parent, so we can't say which is 'less'..
				return 0;
			}
			return CompareNodes(left, right, rootParent);
		}
		private static int CompareNodes(MarkerLevel left, MarkerLevel right, OpenXmlElement root)
		{
			// If a left (or right) is the root, but a right (or left) is not,
			// then either the right (or left) is a descendant of the root or
			// is not comparable
			if (left.Node == root && left.Node != right.Node)
			{
				if (MarkerLevel.IsDescendant(root, right.Node))
				{
					// Root is an ancestor of right... nodes are related...
					if (left.AtNodeStart == false)
					{
						// Left position is at the end of the root, after all of its descendants
						return 1;
					}
					else
					{
						// All of the root's content comes before any of the descendant's content
						return -1;
					}
				}
				else
				{
					// Root is not an ancestor of right.
					// Nodes not related.. comparison failed
					return -1;
				}
			}
			else if (right.Node == root)
			{
				// Left's node is a descendent of our root node..
				// if we are here, left's node is not the root..
				if (MarkerLevel.IsDescendant(root, left.Node))
				{
					// Root is an ancestor of left... nodes are related...
					if (right.AtNodeStart == false)
					{
						// The right pos is at the end of the node, after
						// all of the left's descendants
						return -1;
					}
					else
					{
						// All of the root's content comes before any of the left's descendant's content
						return 1;
					}
				}
				else
				{
					// Root is not an ancestor of left.
					// Nodes not related.. comparison failed
					return 1;
				}
			}

			// This is the basic DF-search...
			for (OpenXmlElement rootSub = root.FirstChild; rootSub != null; rootSub = rootSub.NextSibling())
			{
				// Depth-first over the common ancestor's children; the first child subtree that
				// holds either node decides the order.
				int subComp = CompareNodes(left, right, rootSub);
				if (subComp != 0)
				{
					return subComp;
				}
			}
			// Overall comparison is a tie...
			return 0;
		}
		/// <summary>
		/// Recursive walk of the whole subtree: cost grows with subtree size and deep trees add
		/// stack depth.
		/// </summary>
		static bool IsDescendant(OpenXmlElement root, OpenXmlElement descendant)
		{
			for (OpenXmlElement rootSub = root.FirstChild; rootSub != null; rootSub = rootSub.NextSibling())
			{
				if (rootSub == descendant)
				{
					return true;
				}
				if (IsDescendant(rootSub, descendant))
				{
					return true;
				}
			}
			return false;
		}
		static bool IsRoot(OpenXmlElement root, OpenXmlElement child)
		{
			OpenXmlElement parent = child;
			while (parent != null && parent != root)
			{
				parent = parent.Parent;
			}
			return parent != null;
		}
		/// <summary>
		/// Both nodes are climbed one step at a time; at each step the current ancestor is tested
		/// as an ancestor of the other node, so the lowest shared ancestor is found when depths
		/// differ.
		/// </summary>
		static OpenXmlElement FindCommonParent(OpenXmlElement node1, OpenXmlElement node2)
		{
			for (OpenXmlElement curParent1 = node1, curParent2 = node2; curParent1 != null && curParent2 != null; curParent1 = curParent1.Parent, curParent2 = curParent2.Parent)
			{
				if (IsRoot(curParent1, node2))
					return curParent1;
				if (IsRoot(curParent2, node1))
					return curParent2;
			}
			return null;
		}

		//
		// Data Members
		protected OpenXmlPart m_part;
		/*
		 * What flavor of marker level is this?
		 */
		protected LevelType m_levelType;
		/*
		 * m_node is a row in a table, paragraph, hyperlink, run, element of a run
		 * (text, break, etc.)
		 */
		protected OpenXmlElement m_node;
		/// <summary>
		/// True only until the position moves; once cleared, it returns only through
		/// SetToBoundary(Start).
		/// </summary>
		protected bool m_bAtStart;
		protected bool m_bAtNodeStart;
		DocxFormProcMkr m_owner;
	}
}

/*
 * Bounds a marker level to a single footnote: the level type is Footnote, the given note is both
 * the level's node and its bounding node, and any Footnote element counts as a bounding node.
 * CreateCopy builds a new level holding the same footnote.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml.MarkerLevels
{
    class FootnoteMarkerLevel : TextMarkerLevel
    {
        public FootnoteMarkerLevel(Footnote note, OpenXmlPart part) : base(part)
        {
            Level = LevelType.Footnote;
            m_node = note;
            Footnote = note;
        }

		internal FootnoteMarkerLevel(FootnoteMarkerLevel level) : base(level)
		{
			Footnote = level.Footnote;
		}

		internal override bool AtBoundingNode(OpenXmlElement node)
        {
            return node is Footnote;
        }

        internal override OpenXmlElement GetBoundingNode()
        {
            return Footnote;
        }

		internal override MarkerLevel CreateCopy()
		{
			return new FootnoteMarkerLevel(this);
		}

		internal Footnote Footnote { get; private set; }
    }
}

/*
 * Bounds a marker level to a single endnote: the level type is Endnote, the given note is both the
 * level's node and its bounding node, and any Endnote element counts as a bounding node.
 * CreateCopy builds a new level holding the same endnote.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml.MarkerLevels
{
    class EndNoteMarkerLevel : TextMarkerLevel
    {
        public EndNoteMarkerLevel(Endnote note, OpenXmlPart part) : base(part)
        {
            Level = LevelType.Endnote;
            m_node = note;
            Endnote = note;
        }

		internal EndNoteMarkerLevel(EndNoteMarkerLevel level) : base(level)
		{
			Endnote = level.Endnote;
		}

		internal override bool AtBoundingNode(OpenXmlElement node)
        {
            return node is Endnote;
        }

        internal override OpenXmlElement GetBoundingNode()
        {
            return Endnote;
        }                

		internal override MarkerLevel CreateCopy()
		{
			return new EndNoteMarkerLevel(this);
		}

		internal Endnote Endnote { get; private set; }
    }
}

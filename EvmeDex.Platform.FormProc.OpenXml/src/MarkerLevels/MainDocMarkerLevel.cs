/*
 * Bounds a marker level to the main document part: the level type is MainDoc, the bounding node is
 * the part's root, and a Document element counts as bounding. IsGhostNode returns true for section
 * properties elements. CreateCopy builds a new level through the copy constructor.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml.MarkerLevels
{
    class MainDocMarkerLevel : TextMarkerLevel
    {
        public MainDocMarkerLevel(OpenXmlPart part) : base(part)
        {
            Level = LevelType.MainDoc;
        }

		internal MainDocMarkerLevel(MainDocMarkerLevel level) : base(level) {}

		internal override bool AtBoundingNode(OpenXmlElement node)
        {
            return node is Document;
        }

		// The Document element is the root element of the Word document's main part.
		internal override OpenXmlElement GetBoundingNode()
        {
            return m_part.RootElement;
        }

		internal override MarkerLevel CreateCopy()
		{
			return new MainDocMarkerLevel(this);
		}

		internal override bool IsGhostNode(OpenXmlElement node)
        {
            return node is SectionProperties;
        }
    }
}

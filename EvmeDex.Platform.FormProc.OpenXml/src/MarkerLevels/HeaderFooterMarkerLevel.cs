/*
 * Bounds a marker level to a header or footer part: the level type is HdrFtr, the bounding node is
 * the part's root element, and either a Header or a Footer element counts as a bounding node.
 * CreateCopy builds a new level through the copy constructor.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml.MarkerLevels
{
    class HeaderFooterMarkerLevel : TextMarkerLevel
    {
        public HeaderFooterMarkerLevel(OpenXmlPart part) : base(part)
        {
            Level = LevelType.HdrFtr;
        }

		internal HeaderFooterMarkerLevel(HeaderFooterMarkerLevel level) : base(level)	{ }

		internal override bool AtBoundingNode(OpenXmlElement node)
        {
            return node is Header || node is Footer;
        }

        internal override OpenXmlElement GetBoundingNode()
        {
            return m_part.RootElement;
        }

		internal override MarkerLevel CreateCopy()
		{
			return new HeaderFooterMarkerLevel(this);
		}
	}
}

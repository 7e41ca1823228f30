/*
 * A marker level that stands on one section-properties element. Its type is SectProp, and its node
 * and bounding node are that element. Any SectionProperties counts as a boundary, so once the
 * level has moved past its start it reports AtEnd.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml.MarkerLevels
{
	class SectionPropMarkerLevel : MarkerLevel
	{
		public SectionPropMarkerLevel(OpenXmlPart part, SectionProperties sectProps) :
			base(part)
		{
			Level = LevelType.SectProp;
			Node = sectProps;
			SectionProperties = sectProps;
		}
		internal SectionPropMarkerLevel(SectionPropMarkerLevel level) :
			base(level)
		{
			// The base copy brings over the part, type, node and start flags. The section
			// properties belong only to this subclass, so they are copied here.
			SectionProperties = level.SectionProperties;
		}
		internal override bool AtBoundingNode(OpenXmlElement node)
		{
			if (node is SectionProperties) return true;
			return false;
		}
		internal override OpenXmlElement GetBoundingNode()
		{
			return SectionProperties;
		}
		internal SectionProperties SectionProperties
		{
			get;
			private set;
		}
		internal override MarkerLevel CreateCopy()
		{
			return new SectionPropMarkerLevel(this);
		}

	}
}

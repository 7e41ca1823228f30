/*
 * A mutable document position made of an OpenXML element and a text offset; Duplicate copies
 * another instance's element reference and offset, and Clear resets them to null and zero.
 */
using DocumentFormat.OpenXml;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public class DocxModelToHdTplFormProcMkr
	{
		OpenXmlElement _node;
		int _txtOffset;

		public DocxModelToHdTplFormProcMkr()
		{
		}

		public void Duplicate(DocxModelToHdTplFormProcMkr mkr)
		{
			_node = mkr._node;
			_txtOffset = mkr._txtOffset;
		}

		public void Clear()
		{
			_node = null;
			_txtOffset = 0;
		}

		public OpenXmlElement Node
		{
			get { return _node; }
			set { _node = value; }
		}

		public int TxtOffset
		{
			get { return _txtOffset; }
			set { _txtOffset = value; }
		}
	}
}

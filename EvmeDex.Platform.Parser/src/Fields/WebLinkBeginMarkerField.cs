/*
 * Marks the start of a web link and stores the link's target text. Duplicate copies the link after
 * the marker base state, and the setter flags the field dirty only when the link changes.
 */
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser.Fields
{
	public class WebLinkBeginMarkerField : MarkerField
	{
		private string _link = "";

		public WebLinkBeginMarkerField(string fieldID) : base(fieldID, FieldType.WebLinkBegin)
		{
		}

		#region Methods

		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);

			WebLinkBeginMarkerField wbmf = (WebLinkBeginMarkerField)src;

			Link = wbmf.Link;
		}

		#endregion

		#region Properties

		public string Link
		{
			get
			{
				return _link;
			}
			set
			{
				if (_link != value)
				{
					_link = value;
					MakeDirty();
				}
			}
		}
		#endregion
	}
}

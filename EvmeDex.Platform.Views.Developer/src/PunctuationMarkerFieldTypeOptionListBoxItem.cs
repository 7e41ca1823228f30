/*
 * A field-type option list-box item whose base is built with false and an empty string, plus a
 * settable CanInsert flag.
 */
using System.Windows;

using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Language;

namespace EvmeDex.Platform.Views.Developer
{
	public class PunctuationMarkerFieldTypeOptionListBoxItem : OptionListBoxItem<FieldType>
	{
		public PunctuationMarkerFieldTypeOptionListBoxItem()
			: base(false, string.Empty)
		{
		}

		public bool CanInsert { get; set; }
	}
}

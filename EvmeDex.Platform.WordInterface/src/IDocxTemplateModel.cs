using System.Windows;

using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// The template model of a DOCX template open in Word.
	/// </summary>
	public interface IDocxTemplateModel : ITextTemplateModel, IDocxFieldDeserializer {
		Field GetAndUpdateField(IWordContentControl control, IDocxFieldRepository fields);
		Rect GetFieldPosition(Field field);
	}
}

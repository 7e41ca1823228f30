using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	/// <summary>
	/// Reads back the answer data that DocxBaseFormProc.AddAnswerData keeps for a field: the document
	/// variable "AnswerData:" + the field's tag, in the settings of the document that holds the field.
	/// </summary>
	public static class AnswerDataExtensions
	{
		public static bool TryGetAnswerData(this SdtElement field, out string data)
		{
			data = null;
			string tag = field?.SdtProperties?.GetFirstChild<Tag>()?.Val?.Value;
			var root = field?.Ancestors().LastOrDefault();
			OpenXmlPart part = root is Document d ? d.MainDocumentPart : root is Header h ? (OpenXmlPart)h.HeaderPart : (root as Footer)?.FooterPart;
			var document = part?.OpenXmlPackage as WordprocessingDocument;
			var variables = document?.MainDocumentPart?.DocumentSettingsPart?.Settings?.GetFirstChild<DocumentVariables>();
			if (tag == null || variables == null)
				return false;
			data = variables.Elements<DocumentVariable>().FirstOrDefault(v => v.Name?.Value == "AnswerData:" + tag)?.Val?.Value;
			return !string.IsNullOrEmpty(data);
		}
	}
}

/*
 * Declares conversion between a FlowDocument and text, for whole documents and for range
 * fragments. BeginField and EndField expose two field-related strings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;

namespace EvmeDex.Platform.Controls
{
	public interface ITextTemplateFormatter
	{
		string BeginField { get; }

		string EndField { get; }

		string GetText(FlowDocument document);

		void SetContent(FlowDocument document, ICollection<FieldTextContent> fields, string text);

		string GetTextFragment(TextRange range);

		/// <summary>
		/// Fields produced during insertion are passed to the caller's addAction with a
		/// TextPointer. When scanning, the shouldCreate predicate decides per range which ones are
		/// added.
		/// </summary>
		TextPointer InsertTextFragment(TextRange range, Action<FieldTextContent, TextPointer> addAction, string text);


		void ScanForNewFields(TextPointer start, TextPointer end, Func<TextRange, bool> shouldCreate, Action<FieldTextContent, TextRange> addAction);

		FieldTextContent CreateFieldTextContent(string fieldText, TextRange range);
	}
}

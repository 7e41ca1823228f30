/*
 * Declares an editable plain-text document that combines text, a selection and embedded
 * FieldTextContent fields with WPF TextRange and TextPointer positions. It covers change events,
 * undo and redo, range-based editing, searching and field navigation. IsReadOnly has only a
 * getter, so its changes are announced through IsReadOnlyChanged.
 */
using EvmeDex.Platform.Content;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Documents;

namespace EvmeDex.Platform.Controls
{
	public interface IPlainTextDocument
	{
		event EventHandler TextChanged;

		event EventHandler SelectionChanged;

		event EventHandler<SelectedFieldChangedEventArgs> SelectedFieldChanged;

		/// <summary>
		/// This event uses the same handler type as the collection-changed event of
		/// ObservableCollection, which matches the Fields property.
		/// </summary>
		event NotifyCollectionChangedEventHandler FieldsCollectionChanged;

		event EventHandler IsReadOnlyChanged;
		bool IsReadOnly
		{
			get;
		}
		string TextContents
		{
			get;
			set;
		}

		TextSelection Selection
		{
			get;
		}

		FieldTextContent SelectedField
		{
			get;
		}

		ObservableCollection<FieldTextContent> Fields
		{
			get;
		}

		void BeginChange();

		void EndChange();

		void Undo();

		void Redo();

		void UndoClear();

		void SetFocus();

		/// <summary>
		/// ReplaceText returns a TextRange rather than void, so callers get back a range after the
		/// replacement.
		/// </summary>
		TextRange ReplaceText(TextRange range, string text);

		TextRange GetParagraphRange(TextRange range);

		void Select(TextRange range);

		void SelectFieldContent(FieldTextContent field);

		FieldTextContent FieldAtPosition(TextRange position);

		/// <summary>
		/// Here a location is given as two integers, a field number and a position, not as a
		/// TextPointer.
		/// </summary>
		void GoToFieldLocation(int fieldNumber, int fieldPosition);

		IEnumerable<FieldTextContent> GetFieldsOutsideSelection(bool preceding);

		void MoveSelectionBeforeField(FieldTextContent field);

		void MoveSelectionAfterField(FieldTextContent fieldContent);

		bool FindNext(string text, int endPos, bool matchCase, bool matchWholeWord);

		int GetStoryEnd(TextRange range);

		void DeleteField(FieldTextContent field);

		FieldTextContent InsertField(string fieldText, TextRange range);

		TextPointer InsertEmptyParagraph(TextPointer position);

		string GetRangeTextContents(TextRange range);
	}
}

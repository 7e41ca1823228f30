using System;
using System.Windows;

using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// Wraps one open document, and disposing it releases the wrapper.
	/// </summary>
	public interface IWordDocument : IDisposable {

		event Action Activated;
        event Action SelectionChange;
		/// <summary>
		/// Handlers get an args object, which lets them act before the save or close happens.
		/// </summary>
		event Action<IBeforeSaveEventArgs> BeforeSave;
		event Action<IBeforeCloseEventArgs> BeforeClose;
		event Action<IWordContentControl> ContentControlAfterAdd;
		event Action<IWordContentControl> ContentControlBeforeDelete;
		event Action<IWordContentControl> ContentControlOnEnter;
		event Action<IWordContentControl> ContentControlOnExit;
		bool IsReadOnly { get; }
		bool IsSaved { get; }
		void Save();
		// a doc is considered in autosave mode if it's open but the user hasn't done a Save As or Save Copy As yet
		bool IsInAutosave { get; }
		void Undo();
		void Redo();
		/// <summary>
		/// Clears the undo history, after which earlier edits can no longer be undone.
		/// </summary>
		void UndoClear();
		/// <summary>
		/// Positions are character offsets in the main text story, and Range(start) is taken to
		/// begin at that offset.
		/// </summary>
		IWordRange Range(int start);
		/// <summary>
		/// The range covers the offsets from start up to end.
		/// </summary>
		IWordRange Range(int start, int end);
		IWordApplication Application { get; }

		IWordRange Content { get; }
		void SetFocusToDoc();
		string FullName { get; }
		IWordSelection Selection { get; }
		IWordSections Sections { get; }

		/// <summary>
		/// Collection of Content Control objects in a Document
		/// </summary>
		IWordContentControls ContentControls { get; }
		IWordParagraphs Paragraphs { get; }
		IWordTables Tables { get; }
		IWordFootnotes Footnotes { get; }
		IWordEndnotes Endnotes { get; }
		IWordComments Comments { get; }
		IWordDocumentProperties CustomDocumentProperties { get; }
		/// <summary>
		/// The id is passed by ref, so the caller gets back the id of the custom XML part that was
		/// stored.
		/// </summary>
		void SetCustomXml(ref string id, string xml);
		string GetCustomXmlFromID(string id);
		void SetVariableValue(string name, string value);
		string GetVariableValue(string name);
		/// <summary>
		/// Returns where the range appears on screen as a WPF Rect.
		/// </summary>
		Rect GetRangePosition(IWordRange range);
	}
}

/*
 * Wraps one Word document for the rest of the add-in. The constructor subscribes to three VSTO
 * document events, one application-wide Word event and four content-control events, and Dispose
 * removes each of them. Each handler forwards to the matching interface event, wrapping the Word
 * arguments. The part properties build a new wrapper around the live Word collection on every
 * read. Custom XML parts and document variables are read and written directly on the Word
 * document.
 */
using System;
using System.Windows;

using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.WordInterface;

using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// The IWordDocument over one VSTO document: its events come from the VSTO document (activate, save, close)
	/// and from Word (selection, content controls), its parts from the Word document underneath.
	/// </summary>
	class WordDocument : IWordDocument
	{
		#region constructor

		public WordDocument(Microsoft.Office.Tools.Word.Document vstoDocument)
		{
			// InnerObject is the Word interop document behind the VSTO one; every part and
			// content-control call below goes through it.
			VstoDocument = vstoDocument ?? throw new ArgumentNullException(nameof(vstoDocument));
			CoreDocument = vstoDocument.InnerObject;
			VstoDocument.ActivateEvent += OnActivate;
			VstoDocument.BeforeSave += OnBeforeSave;
			VstoDocument.BeforeClose += OnBeforeClose;
			// WindowSelectionChange belongs to the Word application, so it fires for selections in
			// every open document, not only this one.
			CoreDocument.Application.WindowSelectionChange += OnSelectionChange;
			CoreDocument.ContentControlAfterAdd += OnContentControlAfterAdd;
			CoreDocument.ContentControlBeforeDelete += OnContentControlBeforeDelete;
			CoreDocument.ContentControlOnEnter += OnContentControlOnEnter;
			CoreDocument.ContentControlOnExit += OnContentControlOnExit;
		}

		#endregion

		#region properties

		public Microsoft.Office.Tools.Word.Document VstoDocument { get; }
		public Document CoreDocument { get; }

		#endregion

		#region events

		public event Action Activated;
		public event Action SelectionChange;
		public event Action<IBeforeSaveEventArgs> BeforeSave;
		public event Action<IBeforeCloseEventArgs> BeforeClose;
		public event Action<IWordContentControl> ContentControlAfterAdd;
		public event Action<IWordContentControl> ContentControlBeforeDelete;
		public event Action<IWordContentControl> ContentControlOnEnter;
		public event Action<IWordContentControl> ContentControlOnExit;

		/// <summary>
		/// These handlers only forward. Without subscribers the ?. calls skip the invoke, and the
		/// argument wrappers are never built.
		/// </summary>
		void OnActivate(object sender, Microsoft.Office.Tools.Word.WindowEventArgs e) => Activated?.Invoke();
		void OnBeforeSave(object sender, Microsoft.Office.Tools.Word.SaveEventArgs e) => BeforeSave?.Invoke(new WordBeforeSaveArgs(e));
		void OnBeforeClose(object sender, System.ComponentModel.CancelEventArgs e) => BeforeClose?.Invoke(new WordBeforeCloseArgs(e));

		void OnSelectionChange(Selection selection)
		{
			// Selection changes in another document's window are dropped, so listeners see only
			// this document's selection changes.
			if (selection.Document == CoreDocument)
				SelectionChange?.Invoke();
		}

		/// <summary>
		/// Every notification wraps the control in a new WordContentControl. The inUndoRedo flag is
		/// not passed on, so listeners also get adds and deletes caused by undo or redo.
		/// </summary>
		void OnContentControlAfterAdd(ContentControl control, bool inUndoRedo) => ContentControlAfterAdd?.Invoke(new WordContentControl(control));
		void OnContentControlBeforeDelete(ContentControl control, bool inUndoRedo) => ContentControlBeforeDelete?.Invoke(new WordContentControl(control));
		void OnContentControlOnEnter(ContentControl control) => ContentControlOnEnter?.Invoke(new WordContentControl(control));
		/// <summary>
		/// The cancel flag is never set, so leaving a content control is never blocked here.
		/// </summary>
		void OnContentControlOnExit(ContentControl control, ref bool cancel) => ContentControlOnExit?.Invoke(new WordContentControl(control));

		#endregion

		#region methods

		public bool IsReadOnly => CoreDocument.ReadOnly;
		public bool IsSaved => CoreDocument.Saved;
		public void Save() => CoreDocument.Save();
		public bool IsInAutosave => CoreDocument.IsInAutosave;

		public void Undo() => CoreDocument.Undo();
		public void Redo() => CoreDocument.Redo();
		public void UndoClear() => CoreDocument.UndoClear();

		/// <summary>
		/// With one offset the range is empty and collapsed at that point; for example, Range(10)
		/// spans 10 to 10.
		/// </summary>
		public IWordRange Range(int start) => new WordRange(CoreDocument.Range(start, start));
		public IWordRange Range(int start, int end) => new WordRange(CoreDocument.Range(start, end));

		/// <summary>
		/// Each read builds a fresh wrapper, so two reads give two distinct objects over the same
		/// Word object.
		/// </summary>
		public IWordApplication Application => new WordApplication(CoreDocument.Application);
		public IWordRange Content => new WordRange(CoreDocument.Content);
		public void SetFocusToDoc() => CoreDocument.ActiveWindow.Activate();
		public string FullName => CoreDocument.FullName;
		/// <summary>
		/// This reads the selection of the document's active window, which is the one the user
		/// sees.
		/// </summary>
		public IWordSelection Selection => new WordSelection(CoreDocument.ActiveWindow.Selection);
		public IWordSections Sections => new WordSections(CoreDocument.Sections);
		public IWordContentControls ContentControls => new WordContentControls(CoreDocument.ContentControls);
		public IWordParagraphs Paragraphs => new WordParagraphs(CoreDocument.Paragraphs);
		public IWordTables Tables => new WordTables(CoreDocument.Tables);
		public IWordFootnotes Footnotes => new WordFootnotes(CoreDocument.Footnotes);
		public IWordEndnotes Endnotes => new WordEndnotes(CoreDocument.Endnotes);
		public IWordComments Comments => new WordComments(CoreDocument.Comments);
		/// <summary>
		/// CustomDocumentProperties comes back untyped from interop, so it is cast to the Office
		/// DocumentProperties type before wrapping.
		/// </summary>
		public IWordDocumentProperties CustomDocumentProperties => new WordDocumentProperties((Microsoft.Office.Core.DocumentProperties)CoreDocument.CustomDocumentProperties);

		public void SetCustomXml(ref string id, string xml)
		{
			// The id passed in names the part to replace. If no part has that ID, SelectByID
			// yields null and nothing is deleted.
			if (!string.IsNullOrEmpty(id))
				CoreDocument.CustomXMLParts.SelectByID(id)?.Delete();
			// The new part's ID is written back through ref, so the caller keeps it for the next
			// call. For example, starting from an empty id adds a part and sets id to its ID; the
			// next call deletes that part and adds a new one.
			id = CoreDocument.CustomXMLParts.Add(xml).Id;
		}

		public string GetCustomXmlFromID(string id) => CoreDocument.CustomXMLParts.SelectByID(id)?.XML;

		public void SetVariableValue(string name, string value)
		{
			// Names match without regard to case, so "Key" updates an existing "KEY" instead of
			// adding a second variable.
			foreach (Variable variable in CoreDocument.Variables)
			{
				if (string.Equals(variable.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					variable.Value = value;
					return;
				}
			}
			CoreDocument.Variables.Add(name, value);
		}

		public string GetVariableValue(string name)
		{
			foreach (Variable variable in CoreDocument.Variables)
				if (string.Equals(variable.Name, name, StringComparison.OrdinalIgnoreCase))
					return variable.Value;
			// Null means no variable has this name, as distinct from a variable whose value is
			// empty.
			return null;
		}

		public Rect GetRangePosition(IWordRange range)
		{
			// The range must be a WordRange, or the cast throws InvalidCastException. GetPoint
			// gives the range's screen position and size in the active window.
			CoreDocument.ActiveWindow.GetPoint(out int left, out int top, out int width, out int height, ((WordRange)range).CoreRange);
			return new Rect(left, top, width, height);
		}

		public void Dispose()
		{
			// This removes exactly the handlers the constructor added. The selection event lives
			// on the Word application, which otherwise keeps calling OnSelectionChange after this
			// wrapper is dropped.
			VstoDocument.ActivateEvent -= OnActivate;
			VstoDocument.BeforeSave -= OnBeforeSave;
			VstoDocument.BeforeClose -= OnBeforeClose;
			CoreDocument.Application.WindowSelectionChange -= OnSelectionChange;
			CoreDocument.ContentControlAfterAdd -= OnContentControlAfterAdd;
			CoreDocument.ContentControlBeforeDelete -= OnContentControlBeforeDelete;
			CoreDocument.ContentControlOnEnter -= OnContentControlOnEnter;
			CoreDocument.ContentControlOnExit -= OnContentControlOnExit;
		}

		#endregion
	}
}

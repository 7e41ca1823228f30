// Stand-in for Microsoft.Office.Interop.Word's Application, Documents, Document, Window, View and Pane: documents
// are kept in memory as text (paragraphs ended by '\r'); a .docx is read and written through DocumentFormat.OpenXml
// with its paragraphs' text and, when opened, its run-level content controls, saved with the Title and Comments built-in
// properties as its core properties (formatting, tables and the like are not kept), any other file as plain text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
	/// <summary>
	/// Documents.Open and Documents.Add build a Document, add it to the list and raise the open or
	/// new-document event before activating it, and Close removes it and activates the last
	/// document left. No dialog is ever shown, so calls that would prompt in Word either throw or
	/// skip the prompt.
	/// </summary>
	public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
	public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
	public delegate void ApplicationEvents4_DocumentChangeEventHandler();
	public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
	public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
	public delegate void ApplicationEvents4_WindowActivateEventHandler(Document Doc, Window Wn);
	public delegate void ApplicationEvents4_WindowDeactivateEventHandler(Document Doc, Window Wn);
	public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);
	public delegate void DocumentEvents2_ContentControlAfterAddEventHandler(ContentControl NewContentControl, bool InUndoRedo);
	public delegate void DocumentEvents2_ContentControlBeforeDeleteEventHandler(ContentControl OldContentControl, bool InUndoRedo);
	public delegate void DocumentEvents2_ContentControlOnEnterEventHandler(ContentControl ContentControl);
	public delegate void DocumentEvents2_ContentControlOnExitEventHandler(ContentControl ContentControl, ref bool Cancel);

	/// <summary>The application's members, as Word's _Application interface.</summary>
	public interface _Application
	{
		Documents Documents { get; }
		Document ActiveDocument { get; }
		Window ActiveWindow { get; }
		Selection Selection { get; }
		bool ScreenUpdating { get; set; }
		string Version { get; }
	}

	public class Application : _Application
	{
		public Application()
		{
			Documents = new Documents(this);
		}

		public Documents Documents { get; }
		/// <summary>
		/// With no document open this throws InvalidOperationException, where Word raises a
		/// COMException with this message.
		/// </summary>
		public Document ActiveDocument => Documents.Active ?? throw new InvalidOperationException("This command is not available because no document is open.");
		public Window ActiveWindow => ActiveDocument.ActiveWindow;
		public Selection Selection => ActiveWindow.Selection;
		public bool ScreenUpdating { get; set; } = true;
		public UndoRecord UndoRecord { get; } = new UndoRecord();
		public string Version { get; set; } = "16.0";
		public bool Visible { get; set; } = true;

		public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
		public event ApplicationEvents4_NewDocumentEventHandler NewDocument;
		public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
		public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
		public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
		public event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
		public event ApplicationEvents4_WindowDeactivateEventHandler WindowDeactivate;
		public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;

		/// <summary>
		/// The exceptions of add-ins' handlers of the open, new-document, change and window events: Word goes on with its
		/// own work when a handler fails, as it does with a COM event sink's failure.
		/// </summary>
		public IList<Exception> EventHandlerExceptions { get; } = new List<Exception>();

		void Raise(Delegate handlers, params object[] args)
		{
			foreach (var handler in handlers?.GetInvocationList() ?? new Delegate[0])
			{
				try
				{
					handler.DynamicInvoke(args);
				}
				catch (System.Reflection.TargetInvocationException e)
				{
					EventHandlerExceptions.Add(e.InnerException);
				}
			}
		}

		/// <summary>
		/// Unlike the events sent through Raise, this event and the before-save and before-close
		/// events let a handler's exception reach the caller.
		/// </summary>
		internal void RaiseSelectionChange(Selection selection) => WindowSelectionChange?.Invoke(selection);

		internal void Activate(Document document)
		{
			var previous = Documents.Active;
			if (previous == document)
				return;
			if (previous != null)
				Raise(WindowDeactivate, previous, previous.ActiveWindow);
			Documents.Active = document;
			Raise(DocumentChange);
			if (document != null)
				Raise(WindowActivate, document, document.ActiveWindow);
		}

		internal void RaiseDocumentChange() => Raise(DocumentChange);

		internal void RaiseOpened(Document document, bool isNew)
		{
			if (isNew)
				Raise(NewDocument, document);
			else
				Raise(DocumentOpen, document);
			Activate(document);
		}

		internal bool RaiseBeforeSave(Document document, bool saveAsUI)
		{
			var cancel = false;
			// A handler that sets SaveAsUI to true changes nothing here, where Word would then
			// show the Save As dialog.
			DocumentBeforeSave?.Invoke(document, ref saveAsUI, ref cancel);
			return !cancel;
		}

		internal bool RaiseBeforeClose(Document document)
		{
			var cancel = false;
			DocumentBeforeClose?.Invoke(document, ref cancel);
			return !cancel;
		}
	}

	public class Documents : IEnumerable
	{
		readonly Application _application;
		internal readonly List<Document> Items = new List<Document>();

		internal Documents(Application application) { _application = application; }

		internal Document Active { get; set; }

		public int Count => Items.Count;

		/// <summary>
		/// A missing index or name throws ArgumentOutOfRangeException or InvalidOperationException
		/// here, where Word raises a COMException.
		/// </summary>
		public Document this[object index] => index is int i ? Items[i - 1]
			: Items.First(d => string.Equals(d.FullName, Convert.ToString(index), StringComparison.OrdinalIgnoreCase) || string.Equals(d.Name, Convert.ToString(index), StringComparison.OrdinalIgnoreCase));

		/// <summary>Opens the file (or activates it when it is open already).</summary>
		public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null,
			object PasswordDocument = null, object PasswordTemplate = null, object Revert = null, object WritePasswordDocument = null,
			object WritePasswordTemplate = null, object Format = null, object Encoding = null, object Visible = null)
		{
			var path = Path.GetFullPath(Convert.ToString(FileName));
			var open = Items.FirstOrDefault(d => string.Equals(d.FullName, path, StringComparison.OrdinalIgnoreCase));
			if (open != null)
			{
				open.Activate();
				return open;
			}
			// ReadOnly, the passwords, Format, Visible and the other arguments are ignored, so a
			// document is never opened read-only as Word would open it.
			var document = new Document(_application, path, Document.ReadText(path));
			document.ReadContentControls(path);
			Items.Add(document);
			_application.RaiseOpened(document, false);
			return document;
		}

		/// <summary>A new unsaved document, with the text of <paramref name="Template"/> when one is given.</summary>
		public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
		{
			var template = Template as string;
			var document = new Document(_application, null, string.IsNullOrEmpty(template) ? "\r" : Document.ReadText(template));
			Items.Add(document);
			_application.RaiseOpened(document, true);
			return document;
		}

		public IEnumerator GetEnumerator() => Items.GetEnumerator();
	}

	public class View
	{
		public WdViewType Type { get; set; } = WdViewType.wdPrintView;
		public bool ShowAll { get; set; }
	}

	public class Pane
	{
		public View View { get; } = new View();
	}

	public class Window
	{
		internal Window(Document document)
		{
			Document = document;
			Selection = new Selection(document.MainStory);
			ActivePane = new Pane();
		}

		public Document Document { get; }
		public Selection Selection { get; }
		public Pane ActivePane { get; }
		public View View => ActivePane.View;
		public string Caption => Document.Name;
		/// <summary>
		/// Always 0, where Word gives the window's handle.
		/// </summary>
		public int Hwnd => 0;

		public void Activate() => Document.Activate();

		/// <summary>The stand-in lays nothing out: every range is at the window's origin, 0 wide and high.</summary>
		public void GetPoint(out int ScreenPixelsLeft, out int ScreenPixelsTop, out int ScreenPixelsWidth, out int ScreenPixelsHeight, object obj)
		{
			ScreenPixelsLeft = ScreenPixelsTop = ScreenPixelsWidth = ScreenPixelsHeight = 0;
		}
	}

	public class Document
	{
		string _fullName;
		readonly int _number;
		static int s_untitled;

		internal Document(Application application, string fullName, string text)
		{
			Application = application;
			_fullName = fullName;
			if (fullName == null)
				_number = ++s_untitled;
			MainStory = new Story(this, WdStoryType.wdMainTextStory, text.EndsWith("\r") ? text : text + "\r");
			ActiveWindow = new Window(this);
			Bookmarks = new Bookmarks(this);
			Sections = new Sections(new Section(this));
		}

		internal Story MainStory { get; }
		internal readonly List<ContentControl> AllContentControls = new List<ContentControl>();
		internal readonly List<InlineShape> AllInlineShapes = new List<InlineShape>();
		internal int LastContentControlId;

		public Application Application { get; }
		public Window ActiveWindow { get; }
		public string FullName => _fullName ?? "Document" + _number;
		public string Name => System.IO.Path.GetFileName(FullName);
		public string Path => _fullName == null ? string.Empty : System.IO.Path.GetDirectoryName(_fullName);
		public bool Saved { get; set; } = true;
		public bool IsInAutosave => false;
		public bool ReadOnly { get; set; }

		public Range Content => new Range(MainStory, 0, MainStory.Text.Length);
		public Range Range(object Start = null, object End = null)
			=> new Range(MainStory, Start == null || Start == Type.Missing ? 0 : Convert.ToInt32(Start), End == null || End == Type.Missing ? MainStory.Text.Length : Convert.ToInt32(End));
		public Range Range(ref object Start, ref object End) => Range(Start, End);

		public Paragraphs Paragraphs => Content.Paragraphs;
		public Tables Tables => Content.Tables;
		public ContentControls ContentControls => new ContentControls(this, null);
		public Bookmarks Bookmarks { get; }
		public Sections Sections { get; }
		public Comments Comments { get; } = new Comments();
		public Footnotes Footnotes { get; } = new Footnotes();
		public Endnotes Endnotes { get; } = new Endnotes();
		public Fields Fields { get; } = new Fields();
		public InlineShapes InlineShapes => Content.InlineShapes;
		public object CustomDocumentProperties { get; } = new Microsoft.Office.Core.DocumentProperties();
		/// <summary>
		/// Only these six built-in properties exist, each an empty string, while Word has many
		/// more; asking for any other name throws.
		/// </summary>
		public object BuiltInDocumentProperties { get; } = BuiltIns();
		public Variables Variables { get; } = new Variables();
		public Microsoft.Office.Core.CustomXMLParts CustomXMLParts { get; } = new Microsoft.Office.Core.CustomXMLParts();

		public event DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd;
		public event DocumentEvents2_ContentControlBeforeDeleteEventHandler ContentControlBeforeDelete;
		public event DocumentEvents2_ContentControlOnEnterEventHandler ContentControlOnEnter;
		public event DocumentEvents2_ContentControlOnExitEventHandler ContentControlOnExit;

		internal void RaiseContentControlAfterAdd(ContentControl control) => ContentControlAfterAdd?.Invoke(control, false);
		internal void RaiseContentControlBeforeDelete(ContentControl control) => ContentControlBeforeDelete?.Invoke(control, false);
		internal void RaiseContentControlOnEnter(ContentControl control) => ContentControlOnEnter?.Invoke(control);
		internal void RaiseContentControlOnExit(ContentControl control)
		{
			var cancel = false;
			// Cancel is dropped, so a handler cannot keep the selection inside the control as it
			// can in Word.
			ContentControlOnExit?.Invoke(control, ref cancel);
		}

		/// <summary>The stand-in records no edits, so there is never anything to undo or redo.</summary>
		public bool Undo(object Times = null) => false;
		public bool Redo(object Times = null) => false;
		public void UndoClear() { }

		static Microsoft.Office.Core.DocumentProperties BuiltIns()
		{
			var properties = new Microsoft.Office.Core.DocumentProperties();
			foreach (var name in new[] { "Title", "Subject", "Author", "Keywords", "Comments", "Company" })
				properties.Add(name, false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, string.Empty);
			return properties;
		}

		public void Activate() => Application.Activate(this);

		public void Save()
		{
			// Word would show the Save As dialog for a document that was never saved, but the stub
			// throws instead.
			if (_fullName == null)
				throw new InvalidOperationException("The Word stand-in cannot ask for a file name: use SaveAs2.");
			if (Application.RaiseBeforeSave(this, false))
				Write(_fullName, null);
		}

		public void SaveAs2(object FileName = null, object FileFormat = null, object LockComments = null, object Password = null,
			object AddToRecentFiles = null, object WritePassword = null, object ReadOnlyRecommended = null, object EmbedTrueTypeFonts = null,
			object SaveNativePictureFormat = null, object SaveFormsData = null, object SaveAsAOCELetter = null, object Encoding = null,
			object InsertLineBreaks = null, object AllowSubstitutions = null, object LineEnding = null, object AddBiDiMarks = null,
			object CompatibilityMode = null)
		{
			var path = System.IO.Path.GetFullPath(Convert.ToString(FileName));
			if (!Application.RaiseBeforeSave(this, false))
				return;
			// Only the Word XML formats or a .docx-family extension give a package, so any other
			// format, PDF included, is written as plain text.
			Write(path, FileFormat as WdSaveFormat?);
			_fullName = path;
		}

		public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => Close(SaveChanges, OriginalFormat, RouteDocument);

		public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
		{
			if (!Application.RaiseBeforeClose(this))
				return;
			// Only wdSaveChanges saves; with null or wdPromptToSaveChanges the changes are dropped
			// without the prompt Word would show.
			if (SaveChanges is WdSaveOptions o && o == WdSaveOptions.wdSaveChanges && !Saved)
				Save();
			Application.Documents.Items.Remove(this);
			if (Application.Documents.Active == this)
				Application.Activate(Application.Documents.Items.LastOrDefault());
			else
				Application.RaiseDocumentChange();
		}

		void Write(string path, WdSaveFormat? format)
		{
			var paragraphs = MainStory.Text.ToString().TrimEnd('\r').Split('\r');
			if (format == WdSaveFormat.wdFormatXMLDocument || format == WdSaveFormat.wdFormatDocumentDefault || IsWordXml(path))
			{
				using (var package = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
				{
					var main = package.AddMainDocumentPart();
					main.Document = new W.Document(new W.Body(paragraphs.Select(p => new W.Paragraph(new W.Run(new W.Text(p) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })))));
					var builtIns = (Microsoft.Office.Core.DocumentProperties)BuiltInDocumentProperties;
					package.PackageProperties.Title = BuiltIn(builtIns, "Title");
					package.PackageProperties.Description = BuiltIn(builtIns, "Comments");
				}
			}
			else
				File.WriteAllText(path, string.Join(Environment.NewLine, paragraphs));
			Saved = true;
		}

		static string BuiltIn(Microsoft.Office.Core.DocumentProperties properties, string name)
		{
			var value = Convert.ToString(properties[name].Value);
			return string.IsNullOrEmpty(value) ? null : value;
		}

		static bool IsWordXml(string path)
		{
			var extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
			return extension == ".docx" || extension == ".docm" || extension == ".dotx" || extension == ".dotm";
		}

		/// <summary>
		/// The run-level content controls (w:sdt in a paragraph) of a .docx over the text they hold, with their tag, title and
		/// placeholder text (the glossary part named by w:placeholder).
		/// </summary>
		internal void ReadContentControls(string path)
		{
			if (!IsWordXml(path))
				return;
			using (var package = WordprocessingDocument.Open(path, false))
			{
				var main = package.MainDocumentPart;
				if (main?.Document?.Body == null)
					return;
				var placeholders = (main.GlossaryDocumentPart?.GlossaryDocument?.Descendants<W.DocPart>() ?? Enumerable.Empty<W.DocPart>())
					.ToDictionary(d => d.DocPartProperties?.DocPartName?.Val?.Value ?? string.Empty, d => d.DocPartBody?.InnerText ?? string.Empty);
				int offset = 0;
				foreach (var paragraph in main.Document.Body.Descendants<W.Paragraph>())
				{
					var spans = new Dictionary<W.SdtRun, int[]>();
					int position = offset;
					foreach (var text in paragraph.Descendants<W.Text>())
					{
						var sdt = text.Ancestors<W.SdtRun>().FirstOrDefault();
						if (sdt != null && !spans.ContainsKey(sdt))
							spans[sdt] = new[] { position, position };
						position += text.Text.Length;
						if (sdt != null)
							spans[sdt][1] = position;
					}
					foreach (var span in spans)
					{
						var properties = span.Key.SdtProperties;
						var control = new ContentControl(this, WdContentControlType.wdContentControlRichText, new Range(MainStory, span.Value[0], span.Value[1]))
						{
							Tag = properties?.GetFirstChild<W.Tag>()?.Val?.Value,
							Title = properties?.GetFirstChild<W.SdtAlias>()?.Val?.Value,
						};
						var name = properties?.GetFirstChild<W.SdtPlaceholder>()?.DocPartReference?.Val?.Value;
						if (name != null && placeholders.TryGetValue(name, out var placeholder))
							control.SetPlaceholderText(Text: placeholder);
						AllContentControls.Add(control);
					}
					offset += paragraph.InnerText.Length + 1;
				}
			}
		}

		internal static string ReadText(string path)
		{
			if (!IsWordXml(path))
				return File.ReadAllText(path).Replace("\r\n", "\r").Replace('\n', '\r');
			using (var package = WordprocessingDocument.Open(path, false))
			{
				var body = package.MainDocumentPart?.Document?.Body;
				if (body == null)
					return "\r";
				return string.Concat(body.Descendants<W.Paragraph>().Select(p => p.InnerText + "\r"));
			}
		}
	}
}

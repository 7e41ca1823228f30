// Stand-in for the VSTO runtime's Microsoft.Office.Tools.Word: the VSTO view of a Word document (raising
// BeforeSave, BeforeClose, Shutdown and ActivateEvent from the Word application's events) and the factory that
// makes it and the ribbon factory.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Office.Tools.Ribbon;
using Wd = Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Tools.Word
{
	public class SaveEventArgs : CancelEventArgs
	{
		public SaveEventArgs(bool showSaveAsDialog, bool cancel) : base(cancel) { ShowSaveAsDialog = showSaveAsDialog; }

		public bool ShowSaveAsDialog { get; set; }
	}

	public delegate void SaveEventHandler(object sender, SaveEventArgs e);

	public class WindowEventArgs : EventArgs
	{
		public WindowEventArgs(Wd.Window window) { Window = window; }

		public Wd.Window Window { get; }
	}

	public delegate void WindowEventHandler(object sender, WindowEventArgs e);

	public class Document
	{
		bool _shutDown;

		internal Document(Wd.Document innerObject)
		{
			InnerObject = innerObject;
			var application = innerObject.Application;
			application.DocumentBeforeSave += OnBeforeSave;
			application.DocumentBeforeClose += OnBeforeClose;
			application.WindowActivate += OnWindowActivate;
			application.DocumentChange += OnDocumentChange;
		}

		public Wd.Document InnerObject { get; }
		public Wd.Application Application => InnerObject.Application;
		public string FullName => InnerObject.FullName;
		public Wd.Window ActiveWindow => InnerObject.ActiveWindow;

		public event SaveEventHandler BeforeSave;
		public event CancelEventHandler BeforeClose;
		public event EventHandler Shutdown;
		public event WindowEventHandler ActivateEvent;

		void OnBeforeSave(Wd.Document doc, ref bool saveAsUI, ref bool cancel)
		{
			if (doc != InnerObject || BeforeSave == null) return;
			var e = new SaveEventArgs(saveAsUI, cancel);
			BeforeSave(this, e);
			saveAsUI = e.ShowSaveAsDialog;
			cancel = e.Cancel;
		}

		void OnBeforeClose(Wd.Document doc, ref bool cancel)
		{
			if (doc != InnerObject || BeforeClose == null) return;
			var e = new CancelEventArgs(cancel);
			BeforeClose(this, e);
			cancel = e.Cancel;
		}

		void OnWindowActivate(Wd.Document doc, Wd.Window window)
		{
			if (doc == InnerObject)
				ActivateEvent?.Invoke(this, new WindowEventArgs(window));
		}

		/// <summary>Shutdown is raised once, when the document is no longer open.</summary>
		void OnDocumentChange()
		{
			// VSTO raises Shutdown when the document closes; here it waits for a later
			// DocumentChange of the Word application in which this document is no longer in
			// Application.Documents.
			foreach (Wd.Document open in InnerObject.Application.Documents)
				if (open == InnerObject) return;
			if (_shutDown) return;
			_shutDown = true;
			var application = InnerObject.Application;
			application.DocumentBeforeSave -= OnBeforeSave;
			application.DocumentBeforeClose -= OnBeforeClose;
			application.WindowActivate -= OnWindowActivate;
			application.DocumentChange -= OnDocumentChange;
			Shutdown?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>Globals.Factory: one VSTO document per Word document, and the add-in's ribbon factory.</summary>
	public class ApplicationFactory
	{
		readonly Dictionary<Wd.Document, Document> _documents = new Dictionary<Wd.Document, Document>();
		readonly RibbonFactory _ribbonFactory = new RibbonFactory();

		public RibbonFactory GetRibbonFactory() => _ribbonFactory;

		public Document GetVstoObject(Wd.Document document)
		{
			if (!_documents.TryGetValue(document, out var vsto))
			{
				vsto = new Document(document);
				vsto.Shutdown += (s, e) => _documents.Remove(document);
				_documents.Add(document, vsto);
			}
			return vsto;
		}
	}
}

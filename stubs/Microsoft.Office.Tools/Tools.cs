// Stand-in for the VSTO runtime's Microsoft.Office.Tools: AddInBase (the add-in's host item, started and stopped by
// its host through OnConnection/OnDisconnection), CustomTaskPane and CustomTaskPaneCollection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
	public class CustomTaskPane : IDisposable
	{
		bool _visible;
		MsoCTPDockPosition _dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;

		internal CustomTaskPane(UserControl control, string title, object window)
		{
			Control = control;
			Title = title;
			Window = window;
		}

		public UserControl Control { get; private set; }
		public string Title { get; }
		public object Window { get; }
		public int Width { get; set; } = 350;
		public int Height { get; set; } = 600;
		public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

		public bool Visible
		{
			get { return _visible; }
			set
			{
				if (_visible == value) return;
				_visible = value;
				VisibleChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public MsoCTPDockPosition DockPosition
		{
			get { return _dockPosition; }
			set
			{
				if (_dockPosition == value) return;
				_dockPosition = value;
				DockPositionChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler VisibleChanged;
		public event EventHandler DockPositionChanged;

		public void Dispose()
		{
			Control?.Dispose();
			Control = null;
		}
	}

	public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
	{
		readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

		public int Count => _panes.Count;
		public CustomTaskPane this[int index] => _panes[index];

		public CustomTaskPane Add(UserControl control, string title) => Add(control, title, null);

		public CustomTaskPane Add(UserControl control, string title, object window)
		{
			var pane = new CustomTaskPane(control ?? throw new ArgumentNullException(nameof(control)), title, window);
			_panes.Add(pane);
			return pane;
		}

		public bool Remove(CustomTaskPane customTaskPane)
		{
			var removed = _panes.Remove(customTaskPane);
			customTaskPane?.Dispose();
			return removed;
		}

		public IEnumerator<CustomTaskPane> GetEnumerator() => _panes.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>The add-in's host item. Its host calls OnConnection when it loads the add-in and OnDisconnection when it unloads it.</summary>
	public abstract class AddInBase
	{
		RibbonBase[] _ribbons = new RibbonBase[0];

		public CustomTaskPaneCollection CustomTaskPanes { get; } = new CustomTaskPaneCollection();

		/// <summary>The object that other programs reach through the add-in's COMAddIn.Object.</summary>
		public object ComAddInObject { get; private set; }

		/// <summary>The exceptions of the ribbons' Load handlers: Office goes on without the failed callback.</summary>
		public IList<Exception> RibbonLoadExceptions { get; } = new List<Exception>();

		public event EventHandler Startup;
		public event EventHandler Shutdown;

		protected virtual void Initialize() { }
		protected virtual RibbonBase[] CreateRibbonObjects() => new RibbonBase[0];
		protected virtual object RequestComAddInAutomationService() => null;

		/// <summary>Loads the add-in: initializes it, creates its ribbons, raises Startup, then loads the ribbons (a failed Load is kept in RibbonLoadExceptions).</summary>
		public void OnConnection()
		{
			Initialize();
			_ribbons = CreateRibbonObjects() ?? new RibbonBase[0];
			Startup?.Invoke(this, EventArgs.Empty);
			ComAddInObject = RequestComAddInAutomationService();
			foreach (var ribbon in _ribbons)
			{
				try
				{
					ribbon.OnLoad();
				}
				catch (Exception e)
				{
					RibbonLoadExceptions.Add(e);
				}
			}
		}

		/// <summary>Unloads the add-in: raises Shutdown and removes its task panes and ribbons.</summary>
		public void OnDisconnection()
		{
			Shutdown?.Invoke(this, EventArgs.Empty);
			foreach (var pane in CustomTaskPanes.ToList())
				CustomTaskPanes.Remove(pane);
			foreach (var ribbon in _ribbons)
				ribbon.Dispose();
			_ribbons = new RibbonBase[0];
		}
	}
}

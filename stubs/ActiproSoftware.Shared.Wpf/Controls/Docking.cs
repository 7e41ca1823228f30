// Stand-in for the Actipro Docking controls (ActiproSoftware.Windows.Controls.Docking): a dock site holding
// document and tool windows (ContentControls), laid out with the tool windows in a column beside the selected
// document (which has a close button), their activation, closing and state, windows made for the items of a
// document/tool items source, and the advanced tab control.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ActiproSoftware.Windows.Controls.Docking
{
	public enum DockingWindowState
	{
		Docked,
		Document,
		Floating,
		AutoHide,
	}

	public class DockingWindowEventArgs : RoutedEventArgs
	{
		public DockingWindowEventArgs(DockingWindow window) { Window = window; }
		public DockingWindow Window { get; }
	}

	public class DockingWindowsEventArgs : RoutedEventArgs
	{
		public DockingWindowsEventArgs(ReadOnlyCollection<DockingWindow> windows) { Windows = windows; }
		public ReadOnlyCollection<DockingWindow> Windows { get; }
	}

	/// <summary>
	/// Holds document and tool windows; shows the open tool windows in a column on the left and, beside them, the
	/// document selected or activated last (the front document, told by PrimaryDocumentChanged), with a button that
	/// closes it (WindowClosed), after which the last open document is activated. A window joins the site
	/// when added to Documents or ToolWindows. Each item of DocumentItemsSource / ToolItemsSource gets a
	/// DocumentWindow / ToolWindow whose DataContext and Content are the item, shown with the item template
	/// (selector); the window's Title/IsOpen/IsActive/IsSelected are bound to the item's properties of the
	/// same name and type where it has them.
	/// </summary>
	public class DockSite : ContentControl
	{
		public DockSite()
		{
			Documents.CollectionChanged += (s, e) => Attach(e.NewItems);
			ToolWindows.CollectionChanged += (s, e) => Attach(e.NewItems);
			var column = new FrameworkElementFactory(typeof(UniformGrid));
			column.SetValue(UniformGrid.ColumnsProperty, 1);
			var tools = new ItemsControl { ItemsSource = ToolWindows, ItemsPanel = new ItemsPanelTemplate(column) };
			var layout = new Grid();
			layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
			var front = new DockPanel();
			DockPanel.SetDock(_close, Dock.Top);
			_close.Click += (s, e) => CloseFrontDocument();
			front.Children.Add(_close);
			front.Children.Add(_front);
			Grid.SetColumn(front, 1);
			layout.Children.Add(tools);
			layout.Children.Add(front);
			Content = layout;
		}

		private readonly ContentControl _front = new ContentControl();
		private readonly Button _close = new Button { Content = "\u00D7", HorizontalAlignment = HorizontalAlignment.Right, Visibility = Visibility.Collapsed };

		public ObservableCollection<DocumentWindow> Documents { get; } = new ObservableCollection<DocumentWindow>();
		public ObservableCollection<ToolWindow> ToolWindows { get; } = new ObservableCollection<ToolWindow>();
		public DockingWindow ActiveWindow { get; private set; }

		public static readonly DependencyProperty DocumentItemsSourceProperty = DependencyProperty.Register("DocumentItemsSource", typeof(IEnumerable), typeof(DockSite), new PropertyMetadata(null, OnItemsSourceChanged));
		public static readonly DependencyProperty ToolItemsSourceProperty = DependencyProperty.Register("ToolItemsSource", typeof(IEnumerable), typeof(DockSite), new PropertyMetadata(null, OnItemsSourceChanged));
		public static readonly DependencyProperty DocumentItemTemplateProperty = DependencyProperty.Register("DocumentItemTemplate", typeof(DataTemplate), typeof(DockSite));
		public static readonly DependencyProperty DocumentItemTemplateSelectorProperty = DependencyProperty.Register("DocumentItemTemplateSelector", typeof(DataTemplateSelector), typeof(DockSite));
		public static readonly DependencyProperty ToolItemTemplateProperty = DependencyProperty.Register("ToolItemTemplate", typeof(DataTemplate), typeof(DockSite));
		public static readonly DependencyProperty ToolItemTemplateSelectorProperty = DependencyProperty.Register("ToolItemTemplateSelector", typeof(DataTemplateSelector), typeof(DockSite));

		public IEnumerable DocumentItemsSource { get { return (IEnumerable)GetValue(DocumentItemsSourceProperty); } set { SetValue(DocumentItemsSourceProperty, value); } }
		public IEnumerable ToolItemsSource { get { return (IEnumerable)GetValue(ToolItemsSourceProperty); } set { SetValue(ToolItemsSourceProperty, value); } }
		public DataTemplate DocumentItemTemplate { get { return (DataTemplate)GetValue(DocumentItemTemplateProperty); } set { SetValue(DocumentItemTemplateProperty, value); } }
		public DataTemplateSelector DocumentItemTemplateSelector { get { return (DataTemplateSelector)GetValue(DocumentItemTemplateSelectorProperty); } set { SetValue(DocumentItemTemplateSelectorProperty, value); } }
		public DataTemplate ToolItemTemplate { get { return (DataTemplate)GetValue(ToolItemTemplateProperty); } set { SetValue(ToolItemTemplateProperty, value); } }
		public DataTemplateSelector ToolItemTemplateSelector { get { return (DataTemplateSelector)GetValue(ToolItemTemplateSelectorProperty); } set { SetValue(ToolItemTemplateSelectorProperty, value); } }

		public event EventHandler<DockingWindowEventArgs> WindowActivated;
		public event EventHandler<DockingWindowEventArgs> WindowClosed;
		/// <summary>Raised when another document (or none) comes in front, with that document.</summary>
		public event EventHandler<DockingWindowEventArgs> PrimaryDocumentChanged;
		public event EventHandler<DockingWindowsEventArgs> WindowsDragged;

		private void Attach(System.Collections.IList windows)
		{
			if (windows == null) return;
			foreach (DockingWindow w in windows)
			{
				w.DockSite = this;
				w.SetBinding(VisibilityProperty, new Binding(nameof(DockingWindow.IsOpen)) { Source = w, Converter = new BooleanToVisibilityConverter() });
				if (w.ParentContainer == null)
					w.ParentContainer = this;
			}
		}

		private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var site = (DockSite)d;
			if (e.OldValue is INotifyCollectionChanged oldSource)
				oldSource.CollectionChanged -= site.OnItemsSourceCollectionChanged;
			if (e.NewValue is INotifyCollectionChanged newSource)
				newSource.CollectionChanged += site.OnItemsSourceCollectionChanged;
			site.SyncItemWindows();
		}

		private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => SyncItemWindows();

		/// <summary>Removes the windows whose item left its source and makes windows for the new items.</summary>
		private void SyncItemWindows()
		{
			SyncItemWindows(DocumentItemsSource, Documents, () => new DocumentWindow(), DocumentItemTemplate, DocumentItemTemplateSelector);
			SyncItemWindows(ToolItemsSource, ToolWindows, () => new ToolWindow(), ToolItemTemplate, ToolItemTemplateSelector);
		}

		private void SyncItemWindows<T>(IEnumerable source, ObservableCollection<T> windows, Func<T> create, DataTemplate template, DataTemplateSelector selector) where T : DockingWindow
		{
			var items = source?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();
			foreach (var window in windows.Where(w => w.IsItemContainer && !items.Contains(w.Content)).ToList())
			{
				windows.Remove(window);
				if (ActiveWindow == window)
					ActiveWindow = null;
				// Only a front document that was active hands the activation on; one that was only
				// shown (a preview replaced on selection) leaves the keyboard focus where it is.
				if (_front.Content == window && window.IsActive)
					ActivateLastDocument();
				else if (_front.Content == window)
					ShowDocument(Documents.LastOrDefault(d => d.IsOpen));
			}
			foreach (var item in items.Where(i => !windows.Any(w => w.IsItemContainer && w.Content == i)))
			{
				var window = create();
				window.IsItemContainer = true;
				window.DataContext = item;
				window.Content = item;
				window.ContentTemplate = template;
				window.ContentTemplateSelector = selector;
				windows.Add(window);
				BindToItem(window, item, DockingWindow.TitleProperty, BindingMode.OneWay);
				BindToItem(window, item, DockingWindow.IsOpenProperty, BindingMode.TwoWay);
				BindToItem(window, item, DockingWindow.IsSelectedProperty, BindingMode.TwoWay);
				BindToItem(window, item, DockingWindow.IsActiveProperty, BindingMode.TwoWay);
			}
		}

		private static void BindToItem(DockingWindow window, object item, DependencyProperty property, BindingMode mode)
		{
			var itemProperty = item.GetType().GetProperty(property.Name);
			if (itemProperty == null || itemProperty.PropertyType != property.PropertyType)
				return;
			if (itemProperty.GetSetMethod() == null)
				mode = BindingMode.OneWay;
			window.SetBinding(property, new Binding(property.Name) { Source = item, Mode = mode });
		}

		internal void OnWindowActivated(DockingWindow window)
		{
			if (ActiveWindow != null && ActiveWindow != window)
				ActiveWindow.IsActive = false;
			ActiveWindow = window;
			if (window is DocumentWindow)
				ShowDocument(window);
			WindowActivated?.Invoke(this, new DockingWindowEventArgs(window));
		}

		/// <summary>Closes the front document and tells the listeners; the last open document then comes in front, active.</summary>
		private void CloseFrontDocument()
		{
			if (!(_front.Content is DockingWindow window))
				return;
			window.Close();
			WindowClosed?.Invoke(this, new DockingWindowEventArgs(window));
			ActivateLastDocument();
		}

		private void ActivateLastDocument()
		{
			var document = Documents.LastOrDefault(d => d.IsOpen);
			ShowDocument(document);
			document?.Activate();
		}

		/// <summary>Brings a document in front: it becomes selected and the one shown before is no longer selected (nor active).</summary>
		internal void ShowDocument(DockingWindow document)
		{
			if (_front.Content == document)
				return;
			var previous = _front.Content as DockingWindow;
			_front.Content = document;
			_close.Visibility = document != null ? Visibility.Visible : Visibility.Collapsed;
			_close.ToolTip = ActiproSoftware.Products.Docking.SR.GetString("UIAdvancedTabItemCloseButtonToolTip");
			if (previous != null)
				previous.IsSelected = previous.IsActive = false;
			if (document != null)
				document.IsSelected = true;
			PrimaryDocumentChanged?.Invoke(this, new DockingWindowEventArgs(document));
		}

		/// <summary>Moves windows into another container (a tab group) and tells the listeners.</summary>
		public void MoveWindows(object container, params DockingWindow[] windows)
		{
			foreach (var w in windows)
				w.ParentContainer = container;
			WindowsDragged?.Invoke(this, new DockingWindowsEventArgs(windows.ToList().AsReadOnly()));
		}
	}

	/// <summary>A window of a dock site: a ContentControl with a title, open/active/selected flags and a state.</summary>
	public abstract class DockingWindow : ContentControl
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DockingWindow));
		public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(DockingWindow), new PropertyMetadata(true));
		public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(DockingWindow), new PropertyMetadata(false, OnIsActiveChanged));
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(DockingWindow), new PropertyMetadata(false, OnIsSelectedChanged));
		public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(DockingWindowState), typeof(DockingWindow));

		public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
		public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
		public bool IsActive { get { return (bool)GetValue(IsActiveProperty); } set { SetValue(IsActiveProperty, value); } }
		public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
		public DockingWindowState State { get { return (DockingWindowState)GetValue(StateProperty); } set { SetValue(StateProperty, value); } }
		public string SerializationId { get; set; }
		public DockSite DockSite { get; internal set; }
		/// <summary>True for a window the dock site made for an item of its items source.</summary>
		internal bool IsItemContainer { get; set; }
		/// <summary>The container (tab group) that holds the window.</summary>
		public object ParentContainer { get; internal set; }

		public void Activate() => Activate(true);

		public void Activate(bool focus)
		{
			IsOpen = true;
			IsSelected = true;
			IsActive = true;
			if (focus)
				Focus();
		}

		public void Open() => IsOpen = true;

		public void Close()
		{
			IsActive = false;
			IsOpen = false;
		}

		private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var window = (DockingWindow)d;
			if ((bool)e.NewValue)
				window.DockSite?.OnWindowActivated(window);
		}

		private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue && d is DocumentWindow window)
				window.DockSite?.ShowDocument(window);
		}
	}

	public class DocumentWindow : DockingWindow
	{
		public DocumentWindow() { State = DockingWindowState.Document; }
	}

	public class ToolWindow : DockingWindow
	{
		public ToolWindow() { State = DockingWindowState.Docked; }
	}

	public class AdvancedTabControl : TabControl { }

	public class AdvancedTabItem : TabItem { }
}

namespace ActiproSoftware.Windows.Controls.Docking.Serialization
{
	using System.Collections.Generic;
	using System.Xml.Linq;

	public class XmlToolWindow
	{
		public string SerializationId { get; set; }
		public DockingWindowState State { get; set; }
		public bool IsOpen { get; set; }
	}

	public class XmlDockSiteLayout
	{
		public List<XmlToolWindow> ToolWindows { get; } = new List<XmlToolWindow>();
	}

	/// <summary>Saves and restores the state of a dock site's tool windows as XML, matched by SerializationId.</summary>
	public class DockSiteLayoutSerializer
	{
		public XmlDockSiteLayout RootNode { get; private set; }

		public string SaveToString(DockSite dockSite)
		{
			var root = new XElement("DockSiteLayout",
				dockSite.ToolWindows.Select(w => new XElement("ToolWindow",
					new XAttribute("SerializationId", w.SerializationId ?? string.Empty),
					new XAttribute("State", w.State),
					new XAttribute("IsOpen", w.IsOpen))));
			return root.ToString(SaveOptions.DisableFormatting);
		}

		public void LoadFromString(string layout, DockSite dockSite)
		{
			var node = new XmlDockSiteLayout();
			foreach (var e in XElement.Parse(layout).Elements("ToolWindow"))
			{
				node.ToolWindows.Add(new XmlToolWindow
				{
					SerializationId = (string)e.Attribute("SerializationId"),
					State = (DockingWindowState)Enum.Parse(typeof(DockingWindowState), (string)e.Attribute("State")),
					IsOpen = (bool)e.Attribute("IsOpen"),
				});
			}
			RootNode = node;
			foreach (var saved in node.ToolWindows)
			{
				var window = dockSite.ToolWindows.FirstOrDefault(w => w.SerializationId == saved.SerializationId);
				if (window != null)
				{
					window.State = saved.State;
					window.IsOpen = saved.IsOpen;
				}
			}
		}
	}
}

namespace ActiproSoftware.Products.Docking
{
	using System.Collections.Generic;

	/// <summary>The docking controls' UI strings, which the program may replace by name.</summary>
	public static class SR
	{
		private static readonly Dictionary<string, string> s_custom = new Dictionary<string, string>();

		public static void SetCustomString(string name, string value) => s_custom[name] = value;

		public static string GetString(string name) => s_custom.TryGetValue(name, out var value) ? value : name;
	}
}

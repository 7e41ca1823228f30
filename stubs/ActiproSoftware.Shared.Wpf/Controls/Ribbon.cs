// Stand-in for the Actipro Ribbon (ActiproSoftware.Windows.Controls.Ribbon, .Ribbon.Controls, .Ribbon.Input):
// a ribbon shown as a tab control of tabs and groups, labelled buttons and toggle buttons, popup buttons and menus, the
// application menu and the ribbon window.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.DocumentManagement;

namespace ActiproSoftware.Windows.Controls.Ribbon
{
	/// <summary>A window that hosts a ribbon; its title shows the document's name.</summary>
	public class RibbonWindow : Window
	{
		public string DocumentName
		{
			get => Title;
			set => Title = value;
		}
	}

	/// <summary>
	/// The ribbon: a row with the application menu (behind a "File" button), the quick-access items and the
	/// tab-panel items, above a tab control that shows the tabs.
	/// </summary>
	[ContentProperty("Tabs")]
	public class Ribbon : ContentControl
	{
		private readonly TabControl _tabs = new TabControl();
		private readonly PopupButton _applicationButton = new PopupButton { Label = "File" };

		public Ribbon()
		{
			var top = new StackPanel { Orientation = Orientation.Horizontal };
			top.Children.Add(_applicationButton);
			top.Children.Add(new HorizontalItems { ItemsSource = QuickAccessToolBarItems });
			top.Children.Add(new HorizontalItems { ItemsSource = TabPanelItems });
			var dock = new DockPanel();
			DockPanel.SetDock(top, Dock.Top);
			dock.Children.Add(top);
			dock.Children.Add(_tabs);
			Content = dock;
		}

		public ItemCollection Tabs => _tabs.Items;
		public ObservableCollection<object> QuickAccessToolBarItems { get; } = new ObservableCollection<object>();
		public ObservableCollection<object> TabPanelItems { get; } = new ObservableCollection<object>();

		public ApplicationMenu ApplicationMenu
		{
			get { return _applicationButton.PopupContent as ApplicationMenu; }
			set { _applicationButton.PopupContent = value; }
		}
	}
}

namespace ActiproSoftware.Windows.Controls.Ribbon.Input
{
	/// <summary>The parameter a checkable ribbon control passes to its command.</summary>
	public interface ICheckableCommandParameter
	{
		bool? IsChecked { get; set; }
		object Tag { get; set; }
		bool Handled { get; set; }
	}

	/// <summary>
	/// The parameter XAML gives a ribbon control's command: a Freezable, so that a binding on its Tag finds the
	/// control's DataContext and names.
	/// </summary>
	public class CheckableCommandParameter : Freezable, ICheckableCommandParameter
	{
		public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(CheckableCommandParameter));
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CheckableCommandParameter));
		public static readonly DependencyProperty HandledProperty = DependencyProperty.Register("Handled", typeof(bool), typeof(CheckableCommandParameter));

		public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
		public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }
		public bool Handled { get { return (bool)GetValue(HandledProperty); } set { SetValue(HandledProperty, value); } }

		protected override Freezable CreateInstanceCore() => new CheckableCommandParameter();
	}
}

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
	/// <summary>Lays items out in a row.</summary>
	public class HorizontalItems : ItemsControl
	{
		public HorizontalItems()
		{
			ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel)) { });
			ItemsPanel.VisualTree.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
		}
	}

	/// <summary>A ribbon tab: the label is the header, its groups are laid out in a row.</summary>
	[ContentProperty("Items")]
	public class Tab : TabItem
	{
		private readonly HorizontalItems _groups = new HorizontalItems();

		public Tab() { Content = _groups; }

		public ItemCollection Items => _groups.Items;
		public string Label { get { return Header as string; } set { Header = value; } }
	}

	/// <summary>A group of controls in a tab, with a label.</summary>
	[ContentProperty("Items")]
	public class Group : GroupBox
	{
		private readonly HorizontalItems _items = new HorizontalItems();

		public Group() { Content = _items; }

		public ItemCollection Items => _items.Items;
		public string Label { get { return Header as string; } set { Header = value; } }
	}

	/// <summary>A button with a label and small and large images.</summary>
	public class Button : System.Windows.Controls.Button
	{
		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(Button), new PropertyMetadata(null, OnLabelChanged));

		public string Label { get { return (string)GetValue(LabelProperty); } set { SetValue(LabelProperty, value); } }
		public ImageSource ImageSourceSmall { get; set; }
		public ImageSource ImageSourceLarge { get; set; }

		internal static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var button = (ContentControl)d;
			if (button.Content == null || button.Content == e.OldValue)
				button.Content = e.NewValue;
		}
	}

	/// <summary>A checkable button with a label.</summary>
	public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
	{
		public static readonly DependencyProperty LabelProperty = Button.LabelProperty.AddOwner(typeof(ToggleButton), new PropertyMetadata(null, Button.OnLabelChanged));

		public string Label { get { return (string)GetValue(LabelProperty); } set { SetValue(LabelProperty, value); } }
	}

	/// <summary>
	/// A button that opens its popup content (for example a menu) below itself. The popup is the button's logical
	/// child, so its content inherits the DataContext, finds names and routes commands through the button's tree.
	/// </summary>
	[ContentProperty("PopupContent")]
	public class PopupButton : Button
	{
		private readonly Popup _popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

		public PopupButton()
		{
			_popup.PlacementTarget = this;
			AddLogicalChild(_popup);
			// A click on a button in the popup (which bubbles here through the popup) closes it, as a menu does.
			AddHandler(ClickEvent, new RoutedEventHandler((s, e) => { if (e.OriginalSource != this) _popup.IsOpen = false; }));
		}

		protected override IEnumerator LogicalChildren
		{
			get
			{
				var children = new ArrayList { _popup };
				for (var content = base.LogicalChildren; content != null && content.MoveNext();)
					children.Add(content.Current);
				return children.GetEnumerator();
			}
		}

		public object PopupContent
		{
			get { return _popup.Child; }
			set { _popup.Child = value as UIElement; }
		}

		protected override void OnClick()
		{
			base.OnClick();
			_popup.IsOpen = !_popup.IsOpen;
		}
	}

	/// <summary>A menu of ribbon controls, one under another.</summary>
	public class Menu : ItemsControl { }

	/// <summary>The application menu: its items, and additional content shown after them.</summary>
	public class ApplicationMenu : ItemsControl
	{
		private object _additionalContent;

		public object AdditionalContent
		{
			get { return _additionalContent; }
			set
			{
				if (_additionalContent != null)
					Items.Remove(_additionalContent);
				_additionalContent = value;
				if (value != null)
					Items.Add(value);
			}
		}
	}

	/// <summary>A menu of the recent documents that its manager holds.</summary>
	public class RecentDocumentMenu : ItemsControl
	{
		private RecentDocumentManager _manager;

		public RecentDocumentManager RecentDocumentManager
		{
			get { return _manager; }
			set
			{
				_manager = value;
				ItemsSource = value?.Documents;
			}
		}
	}
}

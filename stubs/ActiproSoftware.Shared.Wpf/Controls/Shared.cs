// Stand-in for the Actipro Shared library (ActiproSoftware.Shared.Wpf): the deferrable observable
// collection, dock sides, the recent-document manager, and the theme manager with its asset resource keys.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace ActiproSoftware.Windows
{
	/// <summary>An observable collection whose change notices can be held back while a batch of changes is made.</summary>
	public class DeferrableObservableCollection<T> : ObservableCollection<T>
	{
		private int _deferLevel;
		private bool _changedWhileDeferred;

		public DeferrableObservableCollection() { }
		public DeferrableObservableCollection(IEnumerable<T> items) : base(items) { }

		public IDisposable DeferNotifications()
		{
			_deferLevel++;
			return new Deferral(this);
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (_deferLevel > 0)
				_changedWhileDeferred = true;
			else
				base.OnCollectionChanged(e);
		}

		private void EndDefer()
		{
			if (--_deferLevel == 0 && _changedWhileDeferred)
			{
				_changedWhileDeferred = false;
				base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		private class Deferral : IDisposable
		{
			private DeferrableObservableCollection<T> _owner;
			public Deferral(DeferrableObservableCollection<T> owner) { _owner = owner; }
			public void Dispose()
			{
				_owner?.EndDefer();
				_owner = null;
			}
		}
	}
}

namespace ActiproSoftware.Windows.Controls
{
	public enum Side
	{
		Left,
		Top,
		Right,
		Bottom,
	}
}

namespace ActiproSoftware.Windows.DocumentManagement
{
	/// <summary>Keeps the list of recently opened documents, newest first.</summary>
	public class RecentDocumentManager : DependencyObject
	{
		public ObservableCollection<string> Documents { get; } = new ObservableCollection<string>();
		public int MaxDocumentCount { get; set; } = 10;

		public void NotifyDocumentOpened(string location)
		{
			Documents.Remove(location);
			Documents.Insert(0, location);
			while (Documents.Count > MaxDocumentCount)
				Documents.RemoveAt(Documents.Count - 1);
		}
	}
}

namespace ActiproSoftware.Windows.Themes
{
	/// <summary>Holds the theme name set on an element (inherited by its children).</summary>
	public static class ThemeManager
	{
		/// <summary>
		/// The attached property here only stores the theme name and passes it down the element
		/// tree; no styles or theme resources are applied, unlike Actipro's ThemeManager, which
		/// restyles elements to the named theme.
		/// </summary>
		public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached("Theme", typeof(string), typeof(ThemeManager),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		public static string GetTheme(DependencyObject obj) => (string)obj.GetValue(ThemeProperty);
		public static void SetTheme(DependencyObject obj, string value) => obj.SetValue(ThemeProperty, value);
	}

	/// <summary>Resource keys of the theme brushes that an element's resources may override.</summary>
	public static class AssetResourceKeys
	{
		public static readonly ComponentResourceKey WindowTitleBarBackgroundActiveBrushKey = Key("WindowTitleBarBackgroundActiveBrushKey");
		public static readonly ComponentResourceKey WindowTitleBarBackgroundInactiveBrushKey = Key("WindowTitleBarBackgroundInactiveBrushKey");
		public static readonly ComponentResourceKey WindowTitleBarInnerBorderActiveBrushKey = Key("WindowTitleBarInnerBorderActiveBrushKey");
		public static readonly ComponentResourceKey WindowTitleBarInnerBorderInactiveBrushKey = Key("WindowTitleBarInnerBorderInactiveBrushKey");
		public static readonly ComponentResourceKey RibbonBackgroundNormalBrushKey = Key("RibbonBackgroundNormalBrushKey");
		public static readonly ComponentResourceKey WindowBorderActiveBrushKey = Key("WindowBorderActiveBrushKey");
		public static readonly ComponentResourceKey WindowGlassExtensionBackgroundActiveBrushKey = Key("WindowGlassExtensionBackgroundActiveBrushKey");
		public static readonly ComponentResourceKey WindowNonGlassExtensionBackgroundActiveBrushKey = Key("WindowNonGlassExtensionBackgroundActiveBrushKey");
		public static readonly ComponentResourceKey WindowNonGlassExtensionBackgroundInactiveBrushKey = Key("WindowNonGlassExtensionBackgroundInactiveBrushKey");

		/// <summary>
		/// Only the keys exist in this stub and nothing here supplies a brush for any of them, so a
		/// lookup finds one only where the program's own resources define it, whereas Actipro's
		/// themes provide a brush for each key.
		/// </summary>
		private static ComponentResourceKey Key(string name) => new ComponentResourceKey(typeof(AssetResourceKeys), name);
	}
}

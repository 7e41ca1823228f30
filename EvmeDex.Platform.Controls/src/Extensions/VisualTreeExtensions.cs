using System;
using System.Windows;
using System.Windows.Media;

namespace EvmeDex.Platform.Controls.Extensions
{
	/// <summary>
	/// Finding elements up and down the visual tree.
	/// </summary>
	public static class VisualTreeExtensions
	{
		/// <summary>
		/// The nearest ancestor of type <typeparamref name="T"/> (the element itself not included); null when there is none.
		/// Content elements (runs, paragraphs) are walked through their logical parent.
		/// </summary>
		public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
		{
			DependencyObject parent = GetParent(element);
			while (parent != null && !(parent is T))
				parent = GetParent(parent);
			return parent as T;
		}

		/// <summary>
		/// The first descendant of type <typeparamref name="T"/>, depth first, that passes <paramref name="predicate"/> (any, when null).
		/// </summary>
		public static T GetFirstVisualChild<T>(this DependencyObject element, Func<T, bool> predicate = null) where T : DependencyObject
		{
			if (element == null)
				return null;
			int count = VisualTreeHelper.GetChildrenCount(element);
			for (int i = 0; i < count; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(element, i);
				if (child is T match && (predicate == null || predicate(match)))
					return match;
				T found = GetFirstVisualChild(child, predicate);
				if (found != null)
					return found;
			}
			return null;
		}

		private static DependencyObject GetParent(DependencyObject element)
		{
			if (element == null)
				return null;
			if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
				return VisualTreeHelper.GetParent(element);
			return (element as FrameworkContentElement)?.Parent;
		}
	}
}

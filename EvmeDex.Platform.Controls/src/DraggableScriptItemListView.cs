using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// List of script items (or components) whose selected item can be dragged into a script editor.
	/// The drag carries an <see cref="HDScriptClipboardData"/> under <see cref="HDScriptClipboardData.HDPasteFormat"/>,
	/// which <see cref="HDScriptEditor"/> accepts; its containers keep a multi-selection on a press.
	/// </summary>
	public class DraggableScriptItemListView : ListView
	{
		private Point? _dragStart;

		protected override DependencyObject GetContainerForItemOverride() => new DraggableListViewItem();

		protected override bool IsItemItsOwnContainerOverride(object item) => item is DraggableListViewItem;

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			_dragStart = e.GetPosition(this);
			base.OnPreviewMouseLeftButtonDown(e);
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);
			if (e.LeftButton != MouseButtonState.Pressed || _dragStart == null)
				return;

			Vector moved = e.GetPosition(this) - _dragStart.Value;
			if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
				&& System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;

			_dragStart = null;
			var data = CreateClipboardData(SelectedItem);
			if (data == null)
				return;

			// The adorner follows the mouse while the editor's drag-over moves it.
			var window = Window.GetWindow(this);
			var source = (window?.Content as UIElement) ?? this;
			var layer = AdornerLayer.GetAdornerLayer(source);
			DragAdorner adorner = null;
			if (layer != null)
			{
				adorner = new DragAdorner(source, data.DisplayText ?? string.Empty);
				layer.Add(adorner);
				data.DragAdornerInfo = new HDScriptDragAdornerInfo { AdornedElement = adorner, AdornerSource = source };
			}

			try
			{
				DragDrop.DoDragDrop(this, new DataObject(HDScriptClipboardData.HDPasteFormat, data), DragDropEffects.Copy | DragDropEffects.Move);
			}
			finally
			{
				if (adorner != null)
					layer.Remove(adorner);
			}
		}

		/// <summary>
		/// The dragged data of an item: a script item pastes its paste text; a component or a local variable
		/// pastes its name, anything else its display text. A component that a dialog can hold also carries its
		/// type, by which a dialog's contents (DialogContentsListBox) take the drop.
		/// </summary>
		protected virtual HDScriptClipboardData CreateClipboardData(object item)
		{
			if (item == null)
				return null;
			if (item is IScriptItem scriptItem)
			{
				return new HDScriptClipboardData
				{
					DisplayText = scriptItem.Name,
					PasteText = scriptItem.PasteText,
					ResultType = scriptItem.ResultType,
					ValueResultType = scriptItem.ValueResultType
				};
			}
			if (item is IComponentDescriptor descriptor)
			{
				DialogItemType? itemType = null;
				try { itemType = Dialog.CompTypeToDialogItemType(descriptor.Type); }
				catch (System.ArgumentOutOfRangeException) { }
				return new HDScriptClipboardData { DisplayText = descriptor.Name, PasteText = descriptor.Name, ResultType = itemType.HasValue ? descriptor.Type : (CompType?)null, DialogItemResultType = itemType };
			}
			string text = (item as ILocalVarDef)?.Name ?? item.ToString();
			return new HDScriptClipboardData { DisplayText = text, PasteText = text };
		}
	}
}

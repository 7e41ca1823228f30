/*
 * A list box for the dialog editor that lets users reorder dialog items by dragging and accepts
 * components or script data dropped from elsewhere. A drag starts in OnPreviewMouseMove, which
 * calls BeginDrag and then waits inside DoDragDrop. Meanwhile OnPreviewDragOver moves the drag
 * ghost, auto-scrolls and works out the drop index and row flags, OnDragOver decides whether the
 * drop is allowed and shows a blue insertion line, and OnDrop moves or inserts items through the
 * view model. The fields carry this state between handlers, so OnDrop uses whatever the last
 * drag-over event computed.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Controls.Extensions;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class DialogContentsListBox : ListBox
	{
		private const int MaximumItemsPerRow = 3;
		private const double AdornerLineWidth = 2;

		/// <summary>
		/// Index of the item being dragged out of this list, or -1 when no internal drag is
		/// running; a value of 0 or more marks a drop as a move rather than an insert.
		/// </summary>
		private int _oldIndex = -1;
		/// <summary>
		/// Blue insertion-line adorner, created lazily by ShowAdorner and cleared after each drop
		/// and at the start of each drag.
		/// </summary>
		private DragAdorner _dropAdorner;
		private ScrollViewer _scrollViewer;
		private Point _startPoint;
		private int _dropIndex;
		/// <summary>
		/// Row flags for the drop: whether the dropped item starts a new row and whether the item
		/// after it starts one; each drag-over resets both to true, and only side drops in layout
		/// view change them.
		/// </summary>
		private bool _startNewRow;
		private bool _followingNewRow;
		/// <summary>
		/// Set by OnDrop for an internal move, so BeginDrag knows the item was already moved and
		/// must not be removed afterwards.
		/// </summary>
		private bool _moved;

		public DialogContentsListBox()
		{
		}

		/// <summary>
		/// Looked up again on each access until the template supplies a ScrollViewer, then cached.
		/// </summary>
		protected ScrollViewer ScrollViewer => _scrollViewer ?? (_scrollViewer = this.GetFirstVisualChild<ScrollViewer>());
		public Point StartPoint => _startPoint;

		protected override void OnDragLeave(DragEventArgs e)
		{
			base.OnDragLeave(e);
			try
			{
				// Errors from hiding the line are logged instead of propagating out of the drag
				// operation.
				ShowAdorner(false);
			}
			catch (Exception ex)
			{
				Logger.Log.Error(SubSystem.ComponentStudio, ex.Message);
			}
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			var allowedDrop = false;

			var vm = DataContext as DialogEditorViewModel;
			if (vm != null && !vm.Component.IsReadOnly)
			{
				// An internal move is always allowed; otherwise every dropped component must pass
				// CanInsertItem.
				if (ComponentClipboard.ContainsEvmeDexComponents((DataObject)e.Data))
					allowedDrop = _oldIndex >= 0 || ComponentClipboard.ToEvmeDexComponents((DataObject)e.Data).All(c => vm.CanInsertItem(c.Name, c.CompType));
				else
				{
					var hdScriptClipboardData =
						e.Data.GetData(HDScriptClipboardData.HDPasteFormat, false) as HDScriptClipboardData;
					if (hdScriptClipboardData != null)
						allowedDrop = _oldIndex >= 0 || hdScriptClipboardData.ResultType.HasValue && vm.CanInsertItem(hdScriptClipboardData.DisplayText, hdScriptClipboardData.ResultType.Value);
				}
			}

			if (!allowedDrop)
				e.Effects = DragDropEffects.None;
			else
				ShowAdorner(true);
			// Marked handled in both cases, so a refused drop shows the no-drop cursor.
			e.Handled = true;
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);
			_startPoint = e.GetPosition(this);
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				var position = e.GetPosition(this);
				// A drag begins only after the pointer moves farther than the system drag
				// threshold from the press point, so a plain click still selects.
				if (Math.Abs(position.X - _startPoint.X) >
				    SystemParameters.MinimumHorizontalDragDistance ||
				    Math.Abs(position.Y - _startPoint.Y) >
				    SystemParameters.MinimumVerticalDragDistance)
					BeginDrag(e);
			}
		}

		protected override void OnPreviewDragOver(DragEventArgs e)
		{
			base.OnPreviewDragOver(e);

			// Only drags that carry an adorner, such as those started by BeginDrag, are tracked
			// here.
			var itemData = (e.Data?.GetData(HDScriptClipboardData.HDPasteFormat, false) as HDScriptClipboardData)?.DragAdornerInfo;
			var adornedElement = itemData?.AdornedElement;
			if (adornedElement != null)
			{
				var position = e.GetPosition(itemData.AdornerSource);
				var itemPosition = e.GetPosition(this);

				const double hotZone = 60;
				// Average row height from the scroll extent: 300 pixels over 12 items gives 25; an
				// empty list uses 20.
				double itemHeight = Items.Count > 0 ? Math.Max(1, (int)Math.Round(ScrollViewer.ExtentHeight / Items.Count)) : 20;
				var mouseX = position.X + 15;
				var mouseY = position.Y;
				adornedElement.OffsetLeft = mouseX;
				adornedElement.OffsetTop = mouseY;

				_startNewRow = true;
				_followingNewRow = true;
				if (ScrollViewer != null)
				{
					// Within 60 pixels of the top or bottom edge, each drag-over event scrolls by
					// one row height.
					if (itemPosition.Y < hotZone)
						ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset - itemHeight);
					else if (itemPosition.Y > (ActualHeight - hotZone))
						ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + itemHeight);
					if (_dropAdorner != null)
					{
						double x = 0;
						double width = AdornerLineWidth;
						double y = 0;
						_dropIndex = 0;
						if (Items.Count > 0)
						{
							var viewModel = DataContext as DialogEditorViewModel;
							// Row under the pointer, capped at the item count: at y 70 with no
							// scroll and rows of 25, 2.8 rounds to 3.
							var itemNumber = Math.Min(Items.Count, (int)Math.Round(Math.Min(Items.Count, (itemPosition.Y + ScrollViewer.VerticalOffset) / itemHeight), 0));
							if (viewModel.ActivePanel == DialogContentView.List)
								_dropIndex = itemNumber;
							else if (viewModel.ActivePanel == DialogContentView.Layout)
							{
								const int EdgeMargin = 10;
								var originalSource = (FrameworkElement)e.OriginalSource;
								var listBoxItem = ItemContainerGenerator.ContainerFromItem(originalSource.DataContext) as ListBoxItem;
								// The pointer is over no item container, so the drop goes after
								// the last item.
								if (listBoxItem == null)
								{
									// must be in empty area after last item
									_dropIndex = Items.Count;
									var lastListBoxItem = (ListBoxItem)ItemContainerGenerator.ContainerFromItem(Items[Items.Count - 1]);
									itemHeight = lastListBoxItem.ActualHeight;
									// Integer division of the last item's top by its height gives
									// the row below it.
									itemNumber = 1 + (int)Math.Round(lastListBoxItem.TranslatePoint(new Point(), ScrollViewer).Y, 0) / (int)itemHeight;
								}
								else // in a list box item
								{
									var itemPos = listBoxItem.TranslatePoint(new Point(), ScrollViewer);
									itemNumber = (int)Math.Round(itemPos.Y / listBoxItem.ActualHeight, 0);
									x = itemPos.X;
									y = itemPos.Y;
									var dialogItem = (DialogItemViewModel)listBoxItem.DataContext;
									_dropIndex = viewModel.DialogItems.IndexOf(dialogItem);
									// Counts the other items sharing this row; the side drops
									// below are offered only while this is under 2.
									var numItemsInRow = dialogItem.PreviousItems.Count + dialogItem.FollowingItems.Count;
									// Within 10 pixels of the left edge the line turns vertical at
									// full item height, and the new item starts a row only if this
									// item was first in its row.
									if (numItemsInRow < 2 && position.X < x + EdgeMargin) // dropping to left
									{
										width = listBoxItem.ActualHeight;
										if (x > 0)
											x++;
										_startNewRow = dialogItem.PreviousItems.Count == 0;
										_followingNewRow = false;
									}
									else if ((numItemsInRow < 2 &&
									          position.X > x + listBoxItem.ActualWidth - EdgeMargin))
									{
										// dropping to right
										width = listBoxItem.ActualHeight;
										x = x + listBoxItem.ActualWidth + AdornerLineWidth / 2;
										// A right-edge drop goes after this item, and the
										// following item starts a new row only if this item ended
										// its row.
										_dropIndex++;
										_startNewRow = false;
										_followingNewRow = dialogItem.FollowingItems.Count == 0;
									}
									else // dropping at the top or bottom of the dialog item
									{
										x = 0;
										// Upper half of the item: insert before the first item of
										// its row; lower half: insert after the last item of its
										// row and draw the line at its bottom.
										if (itemPosition.Y - y < (listBoxItem.ActualHeight / 2))
											_dropIndex -= dialogItem.PreviousItems.Count;
										else
										{
											_dropIndex += dialogItem.FollowingItems.Count + 1;
											y += listBoxItem.ActualHeight;
										}
									}
								}
							}

							// When no item position set y, the line is drawn at the row boundary:
							// row 3 with height 25 and no scroll gives 75.
							if (y == 0 && itemNumber > 0)
								y = Math.Max(0, itemNumber * itemHeight - ScrollViewer.VerticalOffset);
						}
						_dropAdorner.OffsetLeft = x;
						// The line's thickness goes into Height; ShowAdorner then picks Width from
						// it: full viewport width for a horizontal line, otherwise 2 pixels.
						_dropAdorner.Height = width;
						_dropAdorner.OffsetTop = y;
					}
				}
			}
		}

		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			var vm = DataContext as DialogEditorViewModel;
			if (vm != null)
			{
				var itemData =
					e.Data.GetData(HDScriptClipboardData.HDPasteFormat, false) as HDScriptClipboardData;
				if (itemData != null)
				{
					if (_oldIndex >= 0)
					{
						_moved = true;
						// Removing the source first shifts later indices down, so a downward
						// target is reduced by one: moving from 1 to drop index 4 gives 3, capped
						// at the last index.
						if (vm.DialogItems.Count > 1)
							vm.MoveDialogItem(_oldIndex, Math.Min(vm.DialogItems.Count - 1, _dropIndex - (_oldIndex < _dropIndex ? 1 : 0)), _startNewRow, !_followingNewRow);
					}
					else
					{
						if (ComponentClipboard.ContainsEvmeDexComponents((DataObject)e.Data))
						{
							var components = ComponentClipboard.ToEvmeDexComponents((DataObject)e.Data);
							var dropIndex = _dropIndex;
							// A single component joins the current row as one unit only when the
							// next item is not forced onto a new row.
							var insertAsUnitary = components.Count() == 1 && !_followingNewRow;
							// Several components, or a drop that starts a row, use default
							// placement; otherwise the item goes on the previous line.
							var placement = _startNewRow || components.Count() > 1 ? VariablePlacement.Default : VariablePlacement.OnPreviousLine;
							// All inserts share one undo group, each at the next consecutive
							// index.
							using (vm.Component.UndoGroup())
							{
								foreach (var component in components)
								{
									// Pictures become ImageVariable items; other types go through
									// the dialog's type mapping.
									var itemType = component.CompType == CompType.imageVarType ? EvmeDex.Platform.Components.DialogItemType.ImageVariable : EvmeDex.Platform.Components.Dialog.CompTypeToDialogItemType(component.CompType);
									vm.InsertDialogItem(component.Name, itemType, dropIndex++, placement, insertAsUnitary);
								}
							}
						}
						else if (itemData.DialogItemResultType.HasValue)
						{
							var placement = _startNewRow ? VariablePlacement.Default : VariablePlacement.OnPreviousLine;
							vm.InsertDialogItem(itemData.DisplayText, itemData.DialogItemResultType.Value, _dropIndex, placement, !_followingNewRow);
						}
					}
				}
			}
			// Hides the line and drops the reference, so the next drag creates a fresh adorner.
			ShowAdorner(false);
			_dropAdorner = null;
			e.Handled = true;
		}

		protected void BeginDrag(MouseEventArgs e)
		{
			var vm = DataContext as DialogEditorViewModel;
			_dropAdorner = null;
			if (vm == null || vm.Component.IsReadOnly)
				return;

			var container = (e.OriginalSource as DependencyObject).GetVisualParent<ListBoxItem>();
			if (container == null) return;
			// The dragged view model is resolved from the container around the pressed element; a
			// press outside any item starts no drag.
			var viewModel = (DialogItemViewModel)ItemContainerGenerator.ItemFromContainer(container);
			_oldIndex = vm.DialogItems.IndexOf(viewModel);
			if (_oldIndex < 0) return;

			var adorner = new DragAdorner(this, viewModel.Item.Name);
			var itemData = new HDScriptDragAdornerInfo {AdornedElement = adorner, AdornerSource = this};
			var hdsClipboardData = new HDScriptClipboardData {DragAdornerInfo = itemData};
			var dataObj = new DataObject(HDScriptClipboardData.HDPasteFormat, hdsClipboardData);
			try
			{
				_moved = false;
				// DoDragDrop returns only when the drop finishes, so OnDrop has already run for
				// drops inside this list.
				var effects = DragDrop.DoDragDrop(this, dataObj, DragDropEffects.Move);
				ShowAdorner(false);
				// A Move result with no internal move means another target accepted the item, so
				// it is removed here.
				if (effects == DragDropEffects.Move && !_moved)
					vm.RemoveDialogItem(_oldIndex);
			}
			catch (COMException ex)
			{
				// COM exceptions with this one HResult are not logged; all others are.
				if (ex.HResult != -2147467259)
					Logger.Log.Exception(ex);
			}

			// Resetting to -1 makes later drops count as inserts again.
			_oldIndex = -1;
		}

		private void ShowAdorner(bool isVisible)
		{
			var layer = AdornerLayer.GetAdornerLayer(this);
			if (layer != null)
			{
				if (_dropAdorner == null)
				{
					// The line is a blue Border that ignores hit testing, so it never becomes the
					// drop target under the pointer.
					_dropAdorner = new DragAdorner(this, new Border
					                                     	{
					                                     		Background = Brushes.Blue,
					                                     		HorizontalAlignment = HorizontalAlignment.Stretch,
					                                     		VerticalAlignment = VerticalAlignment.Stretch,
					                                     		IsHitTestVisible = false}
					                               );
					layer.Add(_dropAdorner);
				}
				_dropAdorner.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
				if (ScrollViewer != null)
					_dropAdorner.Width = _dropAdorner.Height == AdornerLineWidth
						                     ? ScrollViewer.ViewportWidth
						                     : AdornerLineWidth;
			}
		}
	}
}

/*
 * Supplies a data grid column whose cells hold a focus scope that wraps a borderless
 * TemplatableTextPropertyView. The scope's data context is bound to the column's Binding. Building
 * a cell first clears the error text of every cell in its row that reports errors. When focus
 * enters a cell, it is passed to the cell's rich text box and reported to the view model. When
 * focus leaves, the view model is told only under the conditions the lost-focus handler checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Controls.Extensions;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class DataGridTemplatableTextColumn : DataGridBoundColumn
	{
		protected override void CancelCellEdit(FrameworkElement editingElement, object uneditedValue)
		{
			if (editingElement is TemplatableTextPropertyView)
			{
				FixedTableDataGridCell cell = editingElement.DataContext as FixedTableDataGridCell;
				if (cell != null)
				{
					cell.Content = (uneditedValue is string) ? (string)uneditedValue : "";
				}
			}
		}

		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
		{
			return null;
		}

		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			return GetView(cell, dataItem);
		}

		private TemplatableTextFocusScope GetView(DataGridCell cell, object row)
		{
			return CreateNewEditingElement(cell);
		}

		private TemplatableTextFocusScope CreateNewEditingElement(DataGridCell cell)
		{
			// clear handled errors, whouldn't allow move off the page
			var cells = (cell.DataContext as FixedTableDataGridRow).Cells;
			for (int i = 0; i < cells.Count; i++)
				if (cells[i].FoundErrors)
					cells[i].ErrorText = "";

			var focusScope = new TemplatableTextFocusScope();

			var templatableText = new TemplatableTextPropertyView()
			{
				BorderThickness = new Thickness(0),
			};
			focusScope.Children.Add(templatableText);

			cell.GotKeyboardFocus += (s, e) =>
			{
				var srcCell = e.OriginalSource as DataGridCell;
				var editor = srcCell.GetFirstVisualChild<RichTextBox>();
				if (editor != null)
				{
					editor.Focus();
					// ReceivedFocus is queued on the dispatcher, so it runs after the current
					// focus change has been processed.
					this.Dispatcher.BeginInvoke((Action)(() =>
					{
						(editor.DataContext as TemplatableTextPropertyViewModel)?.ReceivedFocus();
					}));
				}
			};

			cell.LostKeyboardFocus += (s, e) =>
			{
				/* Don't mess with this.  This is meticulously crafted
				 * to deal with edge cases of how the focus moves 
				 * around when in and out of templatable text boxes
				 * and/or the component studio field list.
				 */
				var editor = e.OriginalSource as HDRichTextBox;
				if (editor != null)
				{
					// LostFocus is reported when focus moves outside the focus scope yet stays
					// inside the component studio, or when the editor is no longer visible.
					if ((TemplatableTextFocusScope.OutsideTemplatableTextFocusScope(e.NewFocus)
						&& ComponentStudioView.InsideComponentStudio(e.NewFocus))
						|| !editor.IsVisible)
					{
						(editor.DataContext as TemplatableTextPropertyViewModel)?.LostFocus();
					}
				}
			};

			UpdateCellBinding(cell, Binding as Binding, focusScope);

			return focusScope;
		}

		public static void UpdateCellBinding(DataGridCell cell, Binding binding, FrameworkElement element)
		{
			if (binding == null)
				throw new Exception($"The property {nameof(DataGridEditableTextColumn)}.{nameof(Binding)} must be of type {nameof(Binding)}.");

			// The column's Binding becomes the scope's DataContext, so the view inherits the bound
			// value as its data context.
			element.SetBinding(FrameworkElement.DataContextProperty, binding);
		}

		protected override bool CommitCellEdit(FrameworkElement editingElement)
		{
			// Pushes a bound TextBox.Text to its source when there is one; the result is always
			// true.
			BindingExpression bindingExpression = editingElement.GetBindingExpression(TextBox.TextProperty);
			if (bindingExpression != null)
			{
				bindingExpression.UpdateSource();
			}
			return true;
		}
	}
}

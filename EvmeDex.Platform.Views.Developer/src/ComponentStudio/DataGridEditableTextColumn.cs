/*
 * Supplies a data grid column whose cells show an ExpressionOrTextEditor bound two-way to the
 * column's path, with that path's error properties bound beside it. Keyboard focus landing on a
 * cell is passed on to the editor's content, after the content's Loaded event when needed. The
 * edit-lifecycle overrides act only on a TextBox whose data context is a FixedTableDataGridCell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Controls.Extensions;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	class DataGridEditableTextColumn : DataGridBoundColumn
	{
		/// <summary>
		/// Editor waiting for its Loaded event before it takes focus; one field serves every cell
		/// of the column.
		/// </summary>
		FrameworkElement _fwNeedsFocus;

		protected override void CancelCellEdit(FrameworkElement editingElement, object uneditedValue)
		{
			if (editingElement is TextBox)
			{
				FixedTableDataGridCell cell = editingElement.DataContext as FixedTableDataGridCell;
				if (cell != null)
				{
					// A non-string unedited value, null included, is restored as an empty string.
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

		private FrameworkElement GetView(DataGridCell cell, object row)
		{
			return CreateNewEditingElement(cell);
		}

		public ScriptEditContext ScriptEditContext { get; set; }

		public bool PreviousKeyState { get; set; }

		public EvmeDex.Platform.Answers.ValType PreviousType { get; set; }

		private FrameworkElement CreateNewEditingElement(DataGridCell cell)
		{
			// Neither focusable nor a tab stop, so focus stops at the cell and the handler below
			// hands it on.
			ExpressionOrTextEditor editor = new ExpressionOrTextEditor()
			{
				ScriptEditContext = ScriptEditContext,
				IsTabStop = false, Focusable = false,
			};

			cell.GotKeyboardFocus += (s, e) =>
			{
				// Uses the cell that raised the event, not the captured editor, and focuses the
				// editor's content, deferring through SetFocusAfterLoaded while that content is
				// not loaded.
				var srcCell = e.OriginalSource as DataGridCell;
				ExpressionOrTextEditor exprEditor = srcCell.GetFirstVisualChild<ExpressionOrTextEditor>();
				if (exprEditor != null)
				{
					FrameworkElement fwEditor = exprEditor.Content as FrameworkElement;
					if (fwEditor != null)
					{
						if (fwEditor.IsLoaded)
						{
							fwEditor.Focus();
						}
						else
						{
							_fwNeedsFocus = fwEditor;
							fwEditor.Loaded += SetFocusAfterLoaded;
						}
					}
				}
			};

			// Throws unless the column's Binding is a Binding, since the as-cast gives null.
			UpdateCellBinding(cell, Binding as Binding, editor);

			return editor;
		}

		void SetFocusAfterLoaded(object sender, RoutedEventArgs e)
		{
			if (_fwNeedsFocus != null)
			{
				// Unsubscribing first makes the handler run once per wait.
				_fwNeedsFocus.Loaded -= SetFocusAfterLoaded;
				_fwNeedsFocus.Focus();
			}
		}

		public static void UpdateCellBinding(DataGridCell cell, Binding binding, FrameworkElement element)
		{
			if (binding == null)
				throw new Exception($"The property {nameof(DataGridEditableTextColumn)}.{nameof(Binding)} must be of type {nameof(Binding)}.");

			Binding newBinding = new Binding()
			{
				Path = binding.Path,
				Source = cell.DataContext,
				Mode = BindingMode.TwoWay,
			};

			if (newBinding.Path != null)
			{
				element.SetBinding(ExpressionOrTextEditor.ExpressionTextProperty, newBinding);
			}

			// Error property paths come from deleting every "Content" in the path:
			// "Cells[2].Content" yields "Cells[2].FoundErrors" and "Cells[2].ErrorText".
			string path = binding.Path.Path.Replace("Content", string.Empty);
			Binding foundErrorsBinding = new Binding($"{path}FoundErrors")
			{
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				Source = cell.DataContext
			};
			element.SetBinding(ExpressionOrTextEditor.HasErrorProperty, foundErrorsBinding);

			Binding errorTextBinding = new Binding($"{path}ErrorText")
			{
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				Source = cell.DataContext,
				Mode = BindingMode.TwoWay,
			};
			element.SetBinding(ExpressionOrTextEditor.ErrorTextProperty, errorTextBinding);
		}

		protected override bool CommitCellEdit(FrameworkElement editingElement)
		{
			BindingExpression bindingExpression = editingElement.GetBindingExpression(TextBox.TextProperty);
			if (bindingExpression != null)
			{
				bindingExpression.UpdateSource();
			}
			// Always true, so a commit is never refused.
			return true;
		}
		protected override void RefreshCellContent(FrameworkElement editingElement, string propertyName)
		{
			if (editingElement is TextBox)
			{
				FixedTableDataGridCell cell = editingElement.DataContext as FixedTableDataGridCell;
				if (cell != null)
				{
					((TextBox)editingElement).Text = cell.Content;
				}
			}
		}

		protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
		{
			if (editingElement is TextBox)
			{
				FixedTableDataGridCell cell = editingElement.DataContext as FixedTableDataGridCell;
				if (cell != null)
				{
					// This Content becomes the unedited value later passed to CancelCellEdit.
					return cell.Content;
				}
			}
			return "";
		}
	}
}

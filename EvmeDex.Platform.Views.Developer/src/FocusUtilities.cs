using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Linq;
using ActiproSoftware.Text;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Markup.Primitives;
using ActiproSoftware.Windows.Controls.SyntaxEditor;

namespace EvmeDex.Platform.Views.Developer
{
	public static class FocusUtilities
	{
		private static FrameworkElement _focusElement = null;
		private static FocusedProperty _focusProperty = null;

		/// <summary>
		/// Sets focus to the beginning of an UIElement identified by long offset.
		/// </summary>
		/// <param name="element">UIElement that's printing errors, warnings, etc.</param>
		/// <param name="offset">Offset within the document that corresponds to where the element should focus.</param>
		/// <param name="fieldNumber">Number of field diagnostics, warnings, etc.</param>
		public static void GotoOffset(UIElement element, int offset, int fieldNumber, int fieldPosition)
		{
			if (element == null) throw new ArgumentNullException("element");

			//Can be less than 0 if the lexer is not finished parsing the segment. 
			//If we don't return it will throw an exception when setting focus.
			if (offset < 0) return;

			Keyboard.Focus(element);
			element.Focus();

			if (element is HDScriptEditor)
			{
				GotoScriptOffset((HDScriptEditor)element, offset, fieldNumber, fieldPosition);
			}
			else if (element is PlainTextEditor)
			{
				GotoEditorOffset((PlainTextEditor)element, offset, fieldNumber, fieldPosition);
			}
			else if (element is TextBox)
			{
				GotoTextOffset((TextBox)element, offset, fieldNumber, fieldPosition);
			}
			else if (element is ComboBox)
			{
				GotoTextOffset((ComboBox)element, offset, fieldNumber, fieldPosition);
			}
			//Nothing's focusable
		}

		public static void GotoScriptOffset(this HDScriptEditor element, int offset, int fieldNumber, int fieldPosition)
		{
			var snapshot = element.ActiveView.CurrentSnapshot;
			//Script editor is not fully initialized, register with the DocumentTextChanged event.
			if (!snapshot.HasContent)
			{
				// The request is stored and retried once the editor has content; a later request
				// replaces the stored offset.
				element.DocumentTextChanged += Element_DocumentTextChanged;
				_focusProperty = new FocusedProperty() { Offset = offset, FieldNumber = fieldNumber, FieldOffset = fieldPosition };
				return;
			}
			int docoffset = 0;
			for (int i = 0; i < snapshot.Lines.Count; i++)
			{
				// Each line is counted as its length plus 2 for a CR/LF terminator, so docoffset
				// is the running offset of the end of line i in CRLF terms.
				docoffset += snapshot.Lines[i].Length + 2;
				if (offset < docoffset)
				{
					// Subtracting i drops one character per line before this one, turning a
					// CRLF-based offset into one that matches the newline-only text from
					// GetText(LineTerminator.Newline) and the caret.
					offset -= i;
					if (fieldNumber > 0)
					{
						// The quoted string starting at the adjusted offset is searched for «…»
						// fields; the offset returned by GetFieldOffset is relative to that match,
						// not to the start of the document.
						var match_L = Regex.Match(snapshot.GetText(LineTerminator.Newline).Substring(offset), @"\"".*?\""", RegexOptions.Singleline);
						if (match_L.Success)
						{
							offset += GetFieldOffset(match_L.Value, fieldNumber, fieldPosition);
						}
					}
					break;
				}
			}
			element.Caret.Offset = offset;
		}

		private static void Element_DocumentTextChanged(object sender, EditorSnapshotChangedEventArgs e)
		{
			var editor = sender as HDScriptEditor;
			if (editor != null && editor.ActiveView.CurrentSnapshot.HasContent)
			{
				// The handler is removed before the retry runs, so it fires at most once for each
				// subscription.
				editor.DocumentTextChanged -= Element_DocumentTextChanged;
				// Deferring through the dispatcher lets the editor finish applying the new text
				// before the caret is moved.
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
				{
					try
					{
						if (_focusProperty != null)
						{
							editor.GotoScriptOffset(_focusProperty.Offset, _focusProperty.FieldNumber, _focusProperty.FieldOffset);
							_focusProperty = null;
						}
					}
					catch (Exception ex)
					{
						Logger.Log.Exception(ex);
					}
				}));
			}
		}

		private static void GotoTextOffset(TextBox element, int offset, int fieldNumber, int fieldPosition)
		{
			if (fieldNumber < 0)
			{
				// A negative field number means a plain character offset; negative offsets are
				// clamped to 0.
				element.CaretIndex = offset > 0 ? offset : 0;
				return;
			}
			element.CaretIndex = GetFieldOffset(element.Text, fieldNumber, fieldPosition);
		}

		private static void GotoTextOffset(ComboBox element, int offset, int fieldNumber, int fieldPosition)
		{
			// The caret is placed in the template's editable text box; a ComboBox without one is
			// left as it is.
			if (element.Template.FindName("PART_EditableTextBox", element) is TextBox tb)
			{
				// Unlike the TextBox case, field number 0 here also means a plain offset.
				if (fieldNumber <= 0)
				{
					tb.CaretIndex = offset > 0 ? offset : 0;
					return;
				}
				tb.CaretIndex = GetFieldOffset(element.Text, fieldNumber, fieldPosition);
			}
		}

		private static void GotoEditorOffset(PlainTextEditor element, int offset, int fieldNumber, int fieldPosition)
		{
			if (fieldNumber < 0)
			{
				element.Document?.GoToCharacterOffset(offset);
				return;
			}
			element.Document?.GoToFieldLocation(fieldNumber, fieldPosition);
		}


		/// <summary>
		/// This function takes in a field number and string and figures out where the field is
		/// </summary>
		/// <param name="text">Some string that has fields in it.</param>
		/// <param name="fieldNumber">This is formatted like Document diagnostics field numbers, ex. 1, 2, 3, 4, 5.</param>
		/// <returns>Returns absolute offset into the document in characters.</returns>
		public static int GetFieldOffset(this string text, int fieldNumber, int fieldPosition)
		{

			//Figures out where the caret should go in the text box
			int offset = 0;
			if (fieldNumber > 0)
			{
				// skips the leading fields that start with ««
				var l2TxtFields = Regex.Matches(text, @"«.*?»", RegexOptions.Singleline).OfType<Match>()
					.SkipWhile((match) => match.Value.StartsWith("««")).ToList();
				// A field number past the number of fields leaves the offset at 0, so the caret
				// goes to the start of the text.
				if (fieldNumber - 1 < l2TxtFields.Count) {
					var field = l2TxtFields[fieldNumber-1];
					//Get position to right before the first character in the field.
					offset += field.Index + 1;
					//Need this to dig inside the field, position within the field.
					if (fieldPosition > 0)
					{
						// Example: with field "«abc»" (length 5) and fieldPosition 9, only 3 is
						// added, so the caret lands after "c" and before the closing ».
						offset += Math.Min(fieldPosition, field.Length - 2);//stays before the closing »
					}
				}
			}
			return offset;
		}

		/// <summary>
		/// Finds and sets the caret to the right field and offset based from the parameters passed into it.
		/// </summary>
		/// <param name="rootObject">Root dependency object of the control we want to set focus in.</param>
		/// <param name="focused">Describes the property, field and offset where the focus should be set.</param>
		public static void SetFocusFromBinding(DependencyObject rootObject, FocusedProperty focused)
		{
			if (rootObject == null)
				throw new ArgumentNullException("rootObject");

			FrameworkElement rootElem = rootObject as FrameworkElement;

			// The target is held in a static field, so a second request made before the first
			// completes replaces it.
			_focusProperty = focused;
			// An element that is not loaded is handled on its Loaded event, because focus cannot
			// be set while it is off screen.
			if (rootElem != null && !rootElem.IsLoaded)
			{
				//If the root object is pulled from the visual tree and put on the screen, set focus after the visual tree's root object loads.
				rootElem.Loaded += FocusUtilities_RootObjectLoaded;
			}
			else
			{
				FocusUtilities_RootObjectLoaded(rootObject, null);
			}
		}

		public static bool FindSetFocusableChildAndRequestSetFocus(DependencyObject rootObject, FocusedProperty focused, int stopDepth = 128)
		{
			RequestSetFocusArgs args = new RequestSetFocusArgs() { FocusProperty = focused };
			return GetVisualChildrenRecursivelyAndTest(rootObject, x => x is ISetFocusable && (x as ISetFocusable).RequestSetFocus(args), stopDepth);

		}

		private static bool GetVisualChildrenRecursivelyAndTest(DependencyObject o, Func<DependencyObject, bool> test, int stopDepth = 0, int currentdepth = 0)
		{
			// The depth limit is checked before anything else, so the default stopDepth of 0
			// searches nothing and returns false.
			if (currentdepth >= stopDepth)
				return false;
			int childCount = VisualTreeHelper.GetChildrenCount(o);
			List<DependencyObject> children = new List<DependencyObject>();
			if (childCount > 0)
			{
				// All direct children are tested before any of them is searched deeper, so the
				// nearest matching element wins.
				for (int i = 0; i < childCount; i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(o, i);
					if (test(child))
						return true;
					children.Add(child);
				}
				foreach (var child in children)
				{
					if (GetVisualChildrenRecursivelyAndTest(child, test, stopDepth, currentdepth + 1))
						return true;
				}
			}
			return false;
		}

		private static void FocusUtilities_RootObjectLoaded(object sender, RoutedEventArgs e)
		{
			if (sender == null)
				throw new ArgumentNullException("sender");
			if (!(sender is DependencyObject))
				throw new ArgumentException("sender");
			Action<DependencyObject> GotoElement = (obj) =>
			{
				var targetElem = obj as FrameworkElement;
				if (targetElem == null) return;
				_focusElement = targetElem;
				if (targetElem.IsLoaded)
				{
					FocusUtilities_TargetElemLoaded(targetElem, null);
				}
				else
				{
					targetElem.Loaded += FocusUtilities_TargetElemLoaded;
				}
			};
			//If a function references a subscriber, 
			//it must unssubscribe from the subscriber otherwise it will cause a memory leak
			if (sender is FrameworkElement)
			{
				((FrameworkElement)sender).Loaded -= FocusUtilities_RootObjectLoaded;
			}
			var rootObject = sender as DependencyObject;
			// Without a property name there is nothing to match a binding against, so no focus is
			// set.
			if (_focusProperty != null && !string.IsNullOrEmpty(_focusProperty.PropertyName))
			{
				if (_focusProperty.FocusData is ComponentUndoneEventArgs)
				{
					ComponentUndoneEventArgs args = _focusProperty.FocusData as ComponentUndoneEventArgs;
					// The tab named after ContainerTag is selected first, so the grid or field
					// inside it is realized before being searched.
					var item = LogicalTreeHelper.FindLogicalNode(rootObject, _focusProperty.ContainerTag.ToString()) as TabItem;
					if (item != null)
						item.IsSelected = true;
					if (args.Target is Option)
					{
						//If the target is a option， focus on the option grid
						if (SetFocusInOptionGrid(args, rootObject)) return;
					}
					else if (args.Target is UndoableCollection<string>)
					{
						//If the target is a format,  focus on the format grid
						if (SetFocusInFormatGrid(args, rootObject)) return;
					}
					else if (item != null && item.Name == _focusProperty?.ContainerTag.ToString())
					{
						//Set Focus in the correct TabItem
						GetFocusFromBinding(item, GotoElement);
					}
				}
				// This full search of the root also runs when the grid or tab attempts above do
				// not return.
				GetFocusFromBinding(rootObject, GotoElement);
			}
		}

		private static void GetFocusFromBinding(DependencyObject rootObject, Action<DependencyObject> GotoElement)
		{
			if (_focusProperty == null) return;
			var sources = new List<DependencyObject>();
			// A field number of zero or more lets the sidebar's Template or DefaultValue tab be
			// opened during the search.
			if (GetBindingSources(_focusProperty?.PropertyName, _focusProperty.ContainerTag, rootObject, sources, _focusProperty.FieldNumber >= 0))
			{
				sources.ForEach(GotoElement);
			}
			else
			{
				// When no bound control is found, the fallback is an element whose Name equals the
				// property name.
				var elementvisuals = FindVisualChildren<FrameworkElement>(rootObject, _focusProperty.PropertyName);
				//Set the focus on the first focsusable matching child of a type FrameworkElement;
				if (elementvisuals.Count() > 0)
					GotoElement(elementvisuals.FirstOrDefault());
			}
		}

		private static void FocusUtilities_TargetElemLoaded(object sender, RoutedEventArgs e)
		{
			bool handled = false;
			if (_focusElement != null && _focusProperty != null)
			{ 
				if (_focusElement is AdditionalFilesView)
				{
					// FocusData holds the list row index in this case; a missing or non-int value
					// makes the cast throw.
					SetFocusInListBox(_focusElement, (int)_focusProperty.FocusData);
				}
				if (_focusElement is TemplatableTextPropertyView)
				{
					(_focusElement as TemplatableTextPropertyView).SetFocus(_focusProperty);
					handled = true;
				}

				if (!handled)
				{
					GotoOffset(_focusElement, _focusProperty.Offset, _focusProperty.FieldNumber, _focusProperty.FieldOffset);
				}

				// Both static fields are cleared so that a later Loaded event cannot act on an old
				// request.
				_focusElement = null;
				_focusProperty = null;
			}
			(sender as FrameworkElement).Loaded -= FocusUtilities_TargetElemLoaded;
		}

		public static IEnumerable<T> FindVisualChildren<T>(DependencyObject rootObject, string childName = null) where T : DependencyObject
		{
			if (rootObject == null) yield break;

			int childrenCount = 0;
			// Items of an ItemsControl are walked directly, so a TabControl's unselected tabs and
			// their content are searched too.
			if (rootObject is ItemsControl tabControl)
			{
				childrenCount = tabControl.Items.Count;
				for (int i = 0; i < childrenCount; i++)
				{
					DependencyObject child = tabControl.Items[i] as DependencyObject;
					if (child != null && child is T)
					{
						if (String.IsNullOrEmpty(childName) || ((child is FrameworkElement) && (child as FrameworkElement).Name == childName))
						{
							yield return (T)child;
						}
					}
					if (child is ContentControl && (child as ContentControl).Content is DependencyObject)
					{
						//The child content may contain the object we want
						foreach (var contentChild in FindVisualChildren<T>((child as ContentControl).Content as DependencyObject, childName))
						{
							yield return contentChild;
						}
					}
				}
			}
			else
			{
				childrenCount = VisualTreeHelper.GetChildrenCount(rootObject);
				for (int i = 0; i < childrenCount; i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(rootObject, i);
					if (child != null && child is T)
					{
						if (String.IsNullOrEmpty(childName) || ((child is FrameworkElement) && (child as FrameworkElement).Name == childName))
						{
							yield return (T)child;
						}
					}
					foreach (var childOfChild in FindVisualChildren<T>(child, childName))
					{
						yield return childOfChild;
					}
				}
			}
		}

		/// <summary>
		/// If the undone event args are from a multiple choice format, set the focus in the format grid, 
		/// index is where the focus should be set
		/// </summary>
		/// <param name="args"> The args that contains the rowIndex to focus on</param>
		/// <param name="rootObject"> The root object that contains the usercontrol's hierarchy</param>
		/// <returns> a bool value if the focus was set </returns>
		private static bool SetFocusInFormatGrid(ComponentUndoneEventArgs args, DependencyObject rootObject)
		{
			return args.Component is MultipleChoiceFormat && SetFocusInGrid(rootObject, "FormatGrid", args.Index);
		}

		/// <summary>
		/// If the undone event args are from a multiple choice variable , set the focus in the options grid, 
		/// focus on the property prop name
		/// </summary>
		/// <param name="args"> The args that contains the event sender</param>
		/// <param name="rootObject"> The root object that contains the usercontrol's hierarchy</param>
		/// <returns> a bool value if the focus was set </returns>
		private static bool SetFocusInOptionGrid(ComponentUndoneEventArgs args, DependencyObject rootObject)
		{
			if (!(args.Component is MultipleChoiceVariable mcVar)) return false;
			// The row is the option's index in the variable's Options list, and the column is the
			// one whose SortMemberPath matches the property that changed.
			return SetFocusInGrid(rootObject, "OptionGrid", mcVar.Options.IndexOf((Option)args.Target), predicate: c => c.SortMemberPath == args.PropName);
		}

		private static bool SetFocusInGrid(DependencyObject rootObject, string gridName, int rowIndex, Func<DataGridColumn, bool> predicate = null)
		{
			if (LogicalTreeHelper.FindLogicalNode(rootObject, gridName) is DataGrid dg)
			{
				// When no predicate is given, the first column is used; a grid with no columns
				// throws here.
				var column = predicate != null ? dg.Columns.FirstOrDefault(predicate) : dg.Columns[0];
				if (column != null && rowIndex >= 0)
				{
					// rowIndex has to be within the grid's items, or the indexer throws.
					dg.CurrentCell = new DataGridCellInfo(dg.Items[rowIndex], column);
					dg.BeginEdit();
					return true;
				}
			}
			return false;
		}

		private static bool SetFocusInListBox(DependencyObject rootObject, int rowIndex)
		{
			var listbox = FindVisualChildren<System.Windows.Controls.ListBox>(rootObject).FirstOrDefault();
			if (listbox != null)
			{
				listbox.SelectedIndex = rowIndex;
				listbox.Focus();
				return true;
			}
			return false;
		}


		/// <summary>
		/// A recursive method where a binding object matches the property name and is added to a list
		/// , if a binding object is found.
		/// </summary>
		/// <param name="propertyName">The name of the data context field or property.</param>
		/// <param name="root">Depending on what root you start off with.</param>
		/// <param name="sources">This will hold the dependency property that contains a binding object.</param>
		/// <returns>A bool representing where or not our list is empty or not.</returns>
		private static bool GetBindingSources(string propertyName, ExpanderTag containerTag, DependencyObject root, List<DependencyObject> sources, bool isField)
		{
			// A root already in sources is not added again, so a control bound to the property
			// through several bindings appears only once.
			Predicate<Binding> isTarget = (b) => b.Path != null && b.Path.Path == propertyName && !sources.Contains(root);

			if (root is TabControl)
			{
				var tabControl = root as TabControl;
				foreach(TabItem ti in tabControl.Items) {
					if(ti.Tag is ExpanderTag && (ExpanderTag)ti.Tag == containerTag)
					{
						//Without this, the tab item will be selected, but it will actually have the old content.
						tabControl.IsEnabled = false;
						ti.IsSelected = true;
						tabControl.IsEnabled = true;
					}
				}
			}

			if (root is BaseComponentEditorView && isField)
			{
				foreach (TabItem tabItem in (root as BaseComponentEditorView).Sidebar.Items)
				{
					if (tabItem.Tag is ExpanderTag )
					{
						// Only the first Template or DefaultValue tab found is considered; the
						// loop stops there whether or not that tab is visible.
						if((ExpanderTag)tabItem.Tag == ExpanderTag.FieldEditorTab ||(ExpanderTag)tabItem.Tag == ExpanderTag.ChildFieldEditorTab)
						{
							if(tabItem.Visibility == Visibility.Visible)
							{
								tabItem.IsSelected = true;
								break;
							}
							else
							{
								break;
							}
						}
					}
				}
			}

			if (containerTag != ExpanderTag.None && root is Expander)
			{
				var expander = (Expander)root;
				if (expander.Tag is ExpanderTag && (ExpanderTag)expander.Tag == containerTag)
				{
					expander.IsExpanded = true;
				}
			}

			if (containerTag != ExpanderTag.None && root is TabItem)
			{
				var tabItem = (TabItem)root;
				if (tabItem.Tag is ExpanderTag && (ExpanderTag)tabItem.Tag == containerTag)
				{
					tabItem.IsSelected = true;
					(tabItem.Content as FrameworkElement)?.UpdateLayout();
					(tabItem.Content as FrameworkElement)?.Focus();
				}
			}

			List<BindingBase> rootBindings = GetBindingObjects(root);
			foreach (var item in rootBindings)
			{
				if (item is Binding)
				{
					if (isTarget((item as Binding)))
					{
						sources.Add(root);
					}
				}
				else if (item is MultiBinding)
				{
					foreach (Binding child in (item as MultiBinding).Bindings)
					{
						if (isTarget(child))
						{
							sources.Add(root);
						}
					}
				}
				else if (item is PriorityBinding)
				{
					foreach (Binding child in (item as PriorityBinding).Bindings)
					{
						if (isTarget(child))
						{
							sources.Add(root);
						}
					}
				}
			}
			// A ContentControl's content is searched instead of its visual children, so content
			// that is not yet in the visual tree is still reached.
			if (root is ContentControl && (root as ContentControl).Content is DependencyObject)
			{
				GetBindingSources(propertyName, containerTag, (root as ContentControl).Content as DependencyObject, sources, isField);
			}
			else
			{
				int childCount = VisualTreeHelper.GetChildrenCount(root);
				if (childCount > 0)
				{
					for (int i = 0; i < childCount; i++)
					{
						DependencyObject child = VisualTreeHelper.GetChild(root, i);
						GetBindingSources(propertyName, containerTag, child, sources, isField);
					}
				}
			}

			return sources.Count > 0;
		}

		/// <summary>
		/// This function will retrieve a list of binding objects from any given element.
		/// </summary>
		private static List<BindingBase> GetBindingObjects(object element)
		{
			List<BindingBase> Listbindings = new List<BindingBase>();

			if (element is TemplatableTextPropertyView)
			{
				// The dependency property is "DataContext" and we're pulling the binding that is used to define the Text property
				var dataContextBinding = BindingOperations.GetBindingBase(element as DependencyObject, FrameworkElement.DataContextProperty);
				if (dataContextBinding != null)
				{
					Listbindings.Add(dataContextBinding);
				}
			}

			foreach (DependencyProperty property in GetDependencyProperties(element))
			{
				// Visibility bindings are skipped, so a control whose visibility depends on the
				// property is never taken as its editor.
				if (property.Name == "Visibility")
				{
					continue;
				}
				BindingBase binding = BindingOperations.GetBindingBase(element as DependencyObject, property);
				if (binding != null)
				{
					Listbindings.Add(binding);
				}
			}
			return Listbindings;
		}

		/// <summary>
		/// This function returns the dependency properties of your element.
		/// </summary>
		private static List<DependencyProperty> GetDependencyProperties(object element)
		{
			List<DependencyProperty> Listdependencyprops = new List<DependencyProperty>();
			//Query the MarkupObject
			MarkupObject mo = MarkupWriter.GetMarkupObjectFor(element);
			if (mo != null)
			{
				foreach (MarkupProperty mp in mo.Properties)
				{
					//Only include the dependency property if it is not null or 
					//if the property is attached
					if (mp.DependencyProperty != null || mp.IsAttached)
					{
						Listdependencyprops.Add(mp.DependencyProperty);
					}
				}
			}
			// SelectedValue and SelectedIndex are added for a ComboBox, since they may be bound
			// without being reported as markup properties.
			if (element is ComboBox)
			{
				if (!Listdependencyprops.Contains(Selector.SelectedValueProperty))
				{
					Listdependencyprops.Add(Selector.SelectedValueProperty);
				}
				if (!Listdependencyprops.Contains(Selector.SelectedIndexProperty))
				{
					Listdependencyprops.Add(Selector.SelectedIndexProperty);
				}
			}
			return Listdependencyprops;
		}
		public static void SetKeyboardFocus(this UIElement element)
		{
			Keyboard.Focus(element);
			element.Focus();
		}
		public static void SetKeyboardFocus(this ComboBox element)
		{
			if (element.Template.FindName("PART_EditableTextBox", element) is TextBox tb)
			{
				SetKeyboardFocus(tb);
			}
			else
			{
				Keyboard.Focus(element);
				element.Focus();
			}
		}
	}
}

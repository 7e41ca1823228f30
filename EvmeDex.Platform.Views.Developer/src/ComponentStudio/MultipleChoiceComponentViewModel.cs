/*
 * Edits a multiple choice variable in the component studio, mapping its style, whether several
 * choices may be picked, field width and focus requests onto bindable properties. Most properties
 * read or write the variable kept in _multipleChoiceVariable, which is only set in
 * UpdateComponentAsync. That method also builds a fresh options view model. Changes flow both
 * ways: component_PropertyChanged turns variable changes into view notifications, and
 * OptionsVM_PropertyChanged writes the options view model's default merge list back to the
 * variable. Style and MultipleSelect depend on each other, so changing either one raises
 * notifications for both.
 */
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Windows.Data;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using System.Linq;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class MultipleChoiceComponentViewModel : VariableComponentViewModel
	{
		#region Constructors

		/// <summary>
		/// Builds one shared, static list of the seven styles. Each is paired with one of two
		/// labels, and the view groups them by the items' Category property, so a picker can show
		/// single and multiple select styles under separate headings.
		/// </summary>
		static MultipleChoiceComponentViewModel()
		{
			// create the multiple choice styles available
			//
			string singleSelect = "Single Select";
			string multipleSelect = "Multiple Select";

			AvailableMultipleChoiceStyles = new ListCollectionView(new System.Collections.Generic.List<MultipleChoiceStyleItem>(
			new MultipleChoiceStyleItem[]
			{	new MultipleChoiceStyleItem(MultipleChoiceStyle.Combobox, singleSelect),
					new MultipleChoiceStyleItem(MultipleChoiceStyle.SingleSelList, singleSelect),
					new MultipleChoiceStyleItem(MultipleChoiceStyle.RadioButtons, singleSelect),
					new MultipleChoiceStyleItem(MultipleChoiceStyle.RadioButtonGrid, singleSelect),
					new MultipleChoiceStyleItem(MultipleChoiceStyle.Checkboxes, multipleSelect),
					new MultipleChoiceStyleItem(MultipleChoiceStyle.CheckboxGrid, multipleSelect),
					new MultipleChoiceStyleItem(MultipleChoiceStyle.MultipleSelList, multipleSelect), 
			} ));

			AvailableMultipleChoiceStyles.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
		}

		/// <summary>
		/// Rejects any component that is not a MultipleChoiceVariable with
		/// ArgumentOutOfRangeException, so the casts made later can rely on the type.
		/// </summary>
		public MultipleChoiceComponentViewModel(Component component, IDialogService dialogService, IMergeTextService mergeTextService,
			IAdvancedMergeFieldService advancedMergeFieldService, IComponentManagementService componentManagementService,
			IEventAggregator eventAggregator, IComponentRepositoryContext context, IComponentTranslationService componentTranslationService,
			ITestBrowserService testBrowserService, ISchedulerProvider schedulerProvider, bool isModal)
			: base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, 
				  eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal)
		{
			// make sure whatever is passed as the component is actually a multiple choice component
			//
			if (component as MultipleChoiceVariable == null)
				throw new ArgumentOutOfRangeException(nameof(component));
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Points _multipleChoiceVariable at the current component, replaces the options view
		/// model, tells bindings about the new values, and only then lets the base class finish the
		/// update.
		/// </summary>
		public override async Task UpdateComponentAsync()
		{
			if (!(Component is MultipleChoiceVariable))
				throw new ArgumentOutOfRangeException();

			_multipleChoiceVariable = (MultipleChoiceVariable)Component;

			// The old options view model is unhooked before it is replaced, so it can no longer
			// write its merge list name into the variable.
			if (OptionsVM != null)
				OptionsVM.PropertyChanged -= OptionsVM_PropertyChanged;

			OptionsVM = new MultipleChoiceOptionsViewModel(_multipleChoiceVariable.Options, _multipleChoiceVariable.DefaultMergeList,
				_multipleChoiceVariable.Name, _dialogService, _mergeTextService, Context.GetEditorContext(), ComponentTranslationService,
				_multipleChoiceVariable.IsReadOnly, _eventAggregator, PropertyTemplateModel, _schedulerProvider)
			{
				AutoSaveMergeText = true
			};
			OptionsVM.PropertyChanged += OptionsVM_PropertyChanged;

			// Style and MultipleSelect are read from the variable that was just assigned, so
			// bindings must read them again.
			RaisePropertyChanged(nameof(OptionsVM));
			RaisePropertyChanged(nameof(Style));
			RaisePropertyChanged(nameof(MultipleSelect));

			// Allow the parent class to do everything else during update
			await base.UpdateComponentAsync();
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Turns a change on the variable into notifications for the view properties that depend on
		/// it, then always passes the event to the base handler.
		/// </summary>
		protected override void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(MultipleSelect):
				{
					RaisePropertyChanged(nameof(MultipleSelect));
					ConvertComponentCommand.RaiseCanExecuteChanged();
					break;
				}
				// Copies the variable's new default merge list into the options view model, which
				// is the reverse of OptionsVM_PropertyChanged.
				case nameof(MultipleChoiceVariable.DefaultMergeList):
				{
					OptionsVM.DefaultMergeListName = _multipleChoiceVariable.DefaultMergeList;
					break;
				}
				// Every IsMCStyle flag, MultipleSelect and the automatic width flag all come from
				// Style, so each one is raised again.
				case nameof(Style):
				{
					RaisePropertyChanged(nameof(Style));
					RaisePropertyChanged(nameof(MultipleSelect));
					RaisePropertyChanged(nameof(this.IsMCStyleRadioButtons));
					RaisePropertyChanged(nameof(this.IsMCStyleRadioButtonGrid));
					RaisePropertyChanged(nameof(this.IsMCStyleSingleSelList));
					RaisePropertyChanged(nameof(this.IsMCStyleCombobox));
					RaisePropertyChanged(nameof(this.IsMCStyleCheckboxes));
					RaisePropertyChanged(nameof(this.IsMCStyleCheckboxGrid));
					RaisePropertyChanged(nameof(this.IsMCStyleMultipleSelList));
					RaisePropertyChanged(nameof(this.StyleMakesDefaultFieldWidthAutomatic));
					break;
				}
				case nameof(MultipleChoiceVariable.OtherAllowed):
				{
					ConvertComponentCommand.RaiseCanExecuteChanged();
					break;
				}
			}

			base.component_PropertyChanged(sender, e);
		}

		/// <summary>
		/// Only a change to DefaultMergeListName is written back to the variable; other option
		/// changes are ignored here.
		/// </summary>
		private void OptionsVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(MultipleChoiceOptionsViewModel.DefaultMergeListName))
				_multipleChoiceVariable.DefaultMergeList = OptionsVM.DefaultMergeListName;
		}

		#endregion

		#region Properties

		public MultipleChoiceOptionsViewModel OptionsVM { get; private set; }
		public MultipleChoiceStyle Style
		{
			get { return _multipleChoiceVariable.Style; }
			// Runs inside an undo group on the variable. MultipleSelect is raised too because it
			// follows from the style.
			set
			{
				using (_multipleChoiceVariable.UndoGroup())
				{
					_multipleChoiceVariable.Style = value;
					RaisePropertyChanged(nameof(MultipleSelect));
				}
			}
		}

		/// <summary>
		/// Backs a radio button in the view. Setting true picks this style; setting false does
		/// nothing, because clearing one choice happens when another one is picked.
		/// </summary>
		public bool IsMCStyleRadioButtons
		{
			get { return GetIsMCStyleRadioButtons(); }
			set
			{
				if (value && !GetIsMCStyleRadioButtons())
					_multipleChoiceVariable.Style = MultipleChoiceStyle.RadioButtons;
			}
		}

		private bool GetIsMCStyleRadioButtons()
		{
			return _multipleChoiceVariable.Style == MultipleChoiceStyle.RadioButtons;
		}

		public bool IsMCStyleRadioButtonGrid
		{
			get { return GetIsMCStyleRadioButtonGrid(); }
			set
			{
				if (value && !GetIsMCStyleRadioButtonGrid())
					_multipleChoiceVariable.Style = MultipleChoiceStyle.RadioButtonGrid;
			}
		}

		private bool GetIsMCStyleRadioButtonGrid()
		{
			return _multipleChoiceVariable.Style == MultipleChoiceStyle.RadioButtonGrid;
		}

		public bool IsMCStyleSingleSelList
		{
			get { return GetIsMCStyleSingleSelList(); }
			set
			{
				if (value && !GetIsMCStyleSingleSelList())
					_multipleChoiceVariable.Style = MultipleChoiceStyle.SingleSelList;
			}
		}

		private bool GetIsMCStyleSingleSelList()
		{
			return _multipleChoiceVariable.Style == MultipleChoiceStyle.SingleSelList;
		}

		public bool IsMCStyleCombobox
		{
			get { return GetIsMCStyleCombobox(); }
			set
			{
				if (value && !GetIsMCStyleCombobox())
					_multipleChoiceVariable.Style = MultipleChoiceStyle.Combobox;
			}
		}

		private bool GetIsMCStyleCombobox()
		{
			return _multipleChoiceVariable.Style == MultipleChoiceStyle.Combobox;
		}

		public bool IsMCStyleCheckboxes
		{
			get { return GetIsMCStyleCheckboxes(); }
			set
			{
				if (value && !GetIsMCStyleCheckboxes())
					_multipleChoiceVariable.Style = MultipleChoiceStyle.Checkboxes;
			}
		}

		private bool GetIsMCStyleCheckboxes()
		{
			return _multipleChoiceVariable.Style == MultipleChoiceStyle.Checkboxes;
		}

		public bool IsMCStyleCheckboxGrid
		{
			get { return GetIsMCStyleCheckboxGrid(); }
			set
			{
				if (value && !GetIsMCStyleCheckboxGrid())
					_multipleChoiceVariable.Style = MultipleChoiceStyle.CheckboxGrid;
			}
		}

		private bool GetIsMCStyleCheckboxGrid()
		{
			return _multipleChoiceVariable.Style == MultipleChoiceStyle.CheckboxGrid;
		}

		public bool IsMCStyleMultipleSelList
		{
			get { return GetIsMCStyleMultipleSelList(); }
			set
			{
				if (value && !GetIsMCStyleMultipleSelList())
					_multipleChoiceVariable.Style = MultipleChoiceStyle.MultipleSelList;
			}
		}

		/// <summary>
		/// Sets the width mode and its number together, using 0 for Default; nothing changes if the
		/// value is false or the width is already Default.
		/// </summary>
		public override bool IsRegDialogWidthDefault
		{
			get
			{
				return (base.IsRegDialogWidthDefault);
			}
			set
			{
				if (value & Variable.FieldWidth != FieldWidth.Default)
				{
					Variable.FieldWidth = FieldWidth.Default;
					Variable.FieldWidthValue = 0;
				}
			}
		}

		/// <summary>
		/// Sets Calculated width with its number -2 inside one undo group, so a single undo reverts
		/// both.
		/// </summary>
		public override bool IsRegDialogWidthAutomatic
		{
			get
			{
				return (base.IsRegDialogWidthAutomatic);
			}
			set
			{
				if (value & Variable.FieldWidth != FieldWidth.Calculated)
				{
					using (Variable.UndoGroup())
					{
						Variable.FieldWidth = FieldWidth.Calculated;
						Variable.FieldWidthValue = -2;
					}
				}
			}
		}

		/// <summary>
		/// Shown only in a non-modal editor, and only when the "Multiple Choice Conversion" flag
		/// under "Development" is on; the flag defaults to false.
		/// </summary>
		public override bool IsConvertComponentVisible
		{
			get
			{
				return (!IsModal && EvmeDex.Platform.Utility.Util.GetHDRegBool("Development", "Multiple Choice Conversion", false));
			}
		}

		protected override bool CanConvertComponent()
		{
			return !IsReadOnly;
		}

		protected override void ConvertComponent()
		{
			// Publishes a conversion request for this one variable: a sequence holding just its
			// descriptor, with null as the second argument.
			_eventAggregator.PublishEvent<ConvertComponentEvent, RenameComponentsEventParam>(new RenameComponentsEventParam(
				Enumerable.Repeat(Context.GetDescriptor(_multipleChoiceVariable), 1), null));
		}

		/// <summary>
		/// Same pattern as the Calculated setter, with Full and -1 as the pair.
		/// </summary>
		public override bool IsRegDialogWidthFull
		{
			get
			{
				return (base.IsRegDialogWidthFull);
			}
			set
			{
				if (value & Variable.FieldWidth != FieldWidth.Full)
				{
					using (Variable.UndoGroup())
					{
						Variable.FieldWidth = FieldWidth.Full;
						Variable.FieldWidthValue = -1;
					}
				}
			}
		}		

		private bool GetIsMCStyleMultipleSelList()
		{
			return _multipleChoiceVariable.Style == MultipleChoiceStyle.MultipleSelList;
		}

		public bool MultipleSelect
		{
			get
			{
				// check for null here; this can be called during Dispose()
				//
				return _multipleChoiceVariable?.MultipleSelect ?? false;
			}
			// Does not set a flag directly; it swaps the style for its counterpart of the other
			// kind. Both Combobox and SingleSelList become MultipleSelList, but MultipleSelList
			// always goes back to SingleSelList. So turning Combobox multiple and then single
			// again ends on SingleSelList, not Combobox.
			set
			{
				if (_multipleChoiceVariable.MultipleSelect != value)
				{
					// toggle the style setting to the one that has the same basic character, but opposite multiple select value
					//
					switch (_multipleChoiceVariable.Style)
					{
						case MultipleChoiceStyle.SingleSelList:
						case MultipleChoiceStyle.Combobox:
							_multipleChoiceVariable.Style = MultipleChoiceStyle.MultipleSelList;
							break;
						case MultipleChoiceStyle.RadioButtons:
							_multipleChoiceVariable.Style = MultipleChoiceStyle.Checkboxes;
							break;
						case MultipleChoiceStyle.RadioButtonGrid:
							_multipleChoiceVariable.Style = MultipleChoiceStyle.CheckboxGrid;
							break;
						case MultipleChoiceStyle.Checkboxes:
							_multipleChoiceVariable.Style = MultipleChoiceStyle.RadioButtons;
							break;
						case MultipleChoiceStyle.CheckboxGrid:
							_multipleChoiceVariable.Style = MultipleChoiceStyle.RadioButtonGrid;
							break;
						case MultipleChoiceStyle.MultipleSelList:
							_multipleChoiceVariable.Style = MultipleChoiceStyle.SingleSelList;
							break;
					}

					RaisePropertyChanged(nameof(MultipleSelect));
				}
			}
		}

		public static ListCollectionView AvailableMultipleChoiceStyles
		{
			get;
			private set;
		}

		/// <summary>
		/// Changes the property name and the expander tab before the base class focuses the edited
		/// setting, for example after an undo.
		/// </summary>
		public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
		{
			switch (propertyName)
			{
				// MultipleSelect has been changed on this mc variable - need to focus on style to account for
				// multiple select change
				case nameof(MultipleSelect):
				{
					// MultipleSelect has no control of its own here; it is changed through the
					// style, so focus goes to Style.
					propertyName = nameof(MultipleChoiceVariable.Style);
					break;
				}
				// Style of this mc variable has been changed - need to potentially focus on multiple or single select
				// as well as focus on the style setting
				case nameof(Style):
				{
					// style changes can change multiple select setting, so we need to account for that
					//
					ComponentUndoneEventArgs cueArgs = focusData as ComponentUndoneEventArgs;
					// If the undone style change moved between single and multiple select, for
					// example RadioButtons to Checkboxes, focus goes to MultipleSelect and the tab
					// stays as it was.
					if (cueArgs != null && HasMultipleSelectChanged(cueArgs.OldVal, cueArgs.NewVal))
					{
						propertyName = nameof(MultipleSelect);
						break;
					}

					// Otherwise the Layout tab is opened and focus goes to the radio flag that
					// matches the current style.
					tag = ExpanderTag.LayoutTab;

					// Select the VM property that corresponds to the new style
					
					switch (Style)
					{
						case MultipleChoiceStyle.Checkboxes:
							propertyName = nameof(IsMCStyleCheckboxes);
							break;

						case MultipleChoiceStyle.CheckboxGrid:
							propertyName = nameof(IsMCStyleCheckboxGrid);
							break;

						case MultipleChoiceStyle.Combobox:
							propertyName = nameof(IsMCStyleCombobox);
							break;

						case MultipleChoiceStyle.MultipleSelList:
							propertyName = nameof(IsMCStyleMultipleSelList);
							break;

						case MultipleChoiceStyle.RadioButtonGrid:
							propertyName = nameof(IsMCStyleRadioButtonGrid);
							break;

						case MultipleChoiceStyle.RadioButtons:
							propertyName = nameof(IsMCStyleRadioButtons);
							break;

						case MultipleChoiceStyle.SingleSelList:
							propertyName = nameof(IsMCStyleSingleSelList);
							break;
					}

					break;
				}
				// Prompt was changed - so on focus, we expand the Layout expander
				case nameof(Prompt):
				{
					tag = ExpanderTag.LayoutTab;
					break;
				}

				case "MCOptionPromptText":
				{
					tag = ExpanderTag.ContentsTab;
					break;
				}

				case ("MCOptionResourceText"):
				{
					tag = ExpanderTag.ContentsTab;
					propertyName = "Text";
					if (focusData is ComponentTextParserStackEntry)
					{
						ComponentTextParserStackEntry stackEntry = focusData as ComponentTextParserStackEntry;

						// Picks the option only when PropertyIndex is a valid index into Options;
						// a negative or too-large index leaves the current selection.
						if (stackEntry.PropertyIndex >= 0 && stackEntry.PropertyIndex < _multipleChoiceVariable.Options.Count)
						{
							OptionsVM.SelectedIndex = stackEntry.PropertyIndex;
						}
					}
					break;
				}
				//Text is the property that is hit most with a change to the toplevel resource
				//as it is one of the resources bound in ComponentPropertyTemplateModel. If we find that the
				//resource is an Option's we want to expand the Content expander and select the effect Option
				//otherwise simply expand the layout expander and select the Top Level Resource Text.
				//This is done as we are unable to discern that an option resource has changed and call any different
				//than a change to the toplevel resource effectively.
				case ("Text"):
				{
					// Opens the Contents tab only when the undone target is a Resource owned by an
					// Option; IndexOf gives -1 if that option is not in this variable's list, so
					// no option is selected then.
					if ((focusData as ComponentUndoneEventArgs)?.Target is Resource
						&& ((focusData as ComponentUndoneEventArgs).Target as Resource)?.Owner is Option)
					{
						tag = ExpanderTag.ContentsTab;
						int index = (_multipleChoiceVariable.Options.IndexOf(
							((focusData as ComponentUndoneEventArgs).Target as Resource)?.Owner as Option));
						if (index >= 0)
						{
							OptionsVM.SelectedIndex = index;
						}
					}
					else
					{
						tag = ExpanderTag.LayoutTab;
					}
					break;
				}
				case (nameof(MultipleChoiceVariable.Options)):
				case (nameof(MultipleChoiceVariable.DefaultMergeList)):
				{
					tag = ExpanderTag.ContentsTab;
					break;
				}
				case nameof(MultipleChoiceVariable.OtherAllowed):
				{
					tag = ExpanderTag.LayoutTab;
					// Becomes the path "Component.OtherAllowed", so the base class focuses the
					// variable's own property.
					propertyName = nameof(Component) + "." + nameof(MultipleChoiceVariable.OtherAllowed);
					break;
				}
			}

			return (base.SetFocusedProperty(propertyName, focusData, tag));
		}

		/// <summary>
		/// True for the combobox and both list styles, and false for the four radio and checkbox
		/// styles.
		/// </summary>
		public bool StyleMakesDefaultFieldWidthAutomatic
		{
			get
			{
				switch (_multipleChoiceVariable.Style)
				{
					case MultipleChoiceStyle.Combobox:
					case MultipleChoiceStyle.MultipleSelList:
					case MultipleChoiceStyle.SingleSelList:
						return (true);
					default:
						return (false);
				}
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Maps the variable's property names to this view model's names; DefaultMergeList maps to
		/// the name of the options view model's property.
		/// </summary>
		protected override string GetVMPropertyFromComponentProperty(string propertyName)
		{
			switch (propertyName)
			{
				case (nameof(MultipleChoiceVariable.MultipleSelect)):
					return nameof(MultipleSelect);
				case (nameof(MultipleChoiceVariable.DefaultMergeList)):
					return nameof(OptionsVM.DefaultMergeListName);
				default:
					return base.GetVMPropertyFromComponentProperty(propertyName);
			}
		}

		/// <summary>
		/// Disposes the options view model before the base class cleans up.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (OptionsVM != null)
				OptionsVM.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Compares the single/multiple kind of two styles. RadioButtons to Checkboxes gives true,
		/// Combobox to SingleSelList gives false, and any value that is not a MultipleChoiceStyle
		/// gives false.
		/// </summary>
		protected bool HasMultipleSelectChanged(object oldValue, object newValue)
		{
			if (oldValue is MultipleChoiceStyle && newValue is MultipleChoiceStyle)
			{
				bool oldIsSingle = IsSingleSelect((MultipleChoiceStyle)oldValue);
				bool newIsSingle = IsSingleSelect((MultipleChoiceStyle)newValue);

				return (oldIsSingle != newIsSingle);
			}

			return (false);
		}

		private bool IsSingleSelect(MultipleChoiceStyle style)
		{
			// Only the three checkbox and multiple-list styles count as multiple select; every
			// other value, including any style not listed, counts as single.
			switch (style)
			{
				case MultipleChoiceStyle.Checkboxes:
				case MultipleChoiceStyle.CheckboxGrid:
				case MultipleChoiceStyle.MultipleSelList:
					return (false);
				default:
					return (true);
			}
		}

		/// <summary>
		/// Flushes pending edits in the options view model into the variable before the base class
		/// reads the component data.
		/// </summary>
		protected override void OnThrottledComponentDataRequested()
		{
			OptionsVM?.SynchronizeToProperty();

			base.OnThrottledComponentDataRequested();
		}

		protected override CompMask GetVariableFormatCompMask()
		{
			// Single select variables use the computed variable mask and multiple select ones use
			// the group format mask.
			if (!MultipleSelect)
				return CompMask.M_COMPUTED_VAR;
			else
				return CompMask.M_GROUP_FORMAT;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Set in UpdateComponentAsync, not in the constructor; the style properties read it
		/// without a null check, but MultipleSelect's getter checks for null.
		/// </summary>
		private MultipleChoiceVariable _multipleChoiceVariable;

		#endregion
	}
}

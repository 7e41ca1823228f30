using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Linq;
using System.Runtime.CompilerServices;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using SortDirection = System.ComponentModel.ListSortDirection;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// A wrapper class for an IDialogItem that adds UI helper properties.
	/// </summary>
	public class DialogEditorViewModel : ScriptComponentViewModel
	{
		private ObservableCollection<DialogItemViewModel> _dialogItems;

		private string _nameOfCreatedComponent;
		private readonly IErrorMessageBoxService _errorMessageBoxService;
		private DialogItemViewModel _selectedValue;

		#region Constructors

		/// <summary>
		/// For XAML designer only.  
		/// Do not use without initializing properties: Repository, SelectedItem, PropertyTemplateModel
		/// </summary>
		public DialogEditorViewModel() : base()
		{
		}

		public static DialogEditorViewModel DialogEditorFactoryMethod(Component component, IDialogService dialogService,
			IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService, IComponentManagementService componentManagementService,
			IEventAggregator eventAggregator, IComponentRepositoryContext componentRepositoryContext, IComponentTranslationService componentTranslationService, ITestBrowserService testBrowserService,
			ISchedulerProvider schedulerProvider, bool isInModalDialog, bool isNewComponent)
		{
			var context = new ComponentScriptEditContext(componentRepositoryContext.GetEditorContext(), component, ScriptEditorListRestriction.Dialog,
				eventAggregator);

			if (context == null)
			{
				throw new ArgumentNullException("scriptEditContext");
			}

			if (!(context.Component is Dialog))
			{
				throw new ArgumentException(s_resourceAccessor.GetLocalizedString("Error_CannotCreateScriptComponentVM"));
			}

			return new DialogEditorViewModel(context, componentTranslationService, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, testBrowserService,
				schedulerProvider, isInModalDialog, new ErrorMessageBoxService());
		}

		TrueFalseGroupType _defaultGroupType = TrueFalseGroupType.SingleSelect;
		private DialogEditorViewModel(ComponentScriptEditContext scriptEditContext, IComponentTranslationService componentTranslationService, IDialogService dialogService, 
			IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService, 
			IComponentManagementService componentManagementService, IEventAggregator eventAggregator, ITestBrowserService testBrowserService, 
			ISchedulerProvider schedulerProvider, bool isInModalDialog, IErrorMessageBoxService errorMessageBoxService)
			: base(scriptEditContext, componentTranslationService, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, testBrowserService,
				schedulerProvider, isInModalDialog)
		{
			// initialize commands
			RepeatTypeCommand = new DelegateCommand<RepeatType?>(SetRepeatType);
			AddNewComponentCommand = new DelegateCommand<DialogItemType?>(AddNewComponent, CanAddNewComponent);
			EditItemsCommand = new DelegateCommand(EditItems, CanEditItems);
			DeleteItemsCommand = new DelegateCommand(DeleteItems, CanDeleteItems);
			LinkVariablesCommand = new DelegateCommand(LinkVariables);

			ToggleIsKeyCommand =  new DelegateCommand(ToggleIsKey);
			_errorMessageBoxService = errorMessageBoxService;
		}

		#endregion

		private int _refCount;
		public override void SubscribeToEvents()
		{
			_eventAggregator.SubscribeToEvent<ComponentCreatedEvent, ComponentCreatedEventArg>(ComponentCreated, ref _refCount);

			base.SubscribeToEvents();
		}

		public override void UnSubscribeFromEvents()
		{
			_eventAggregator.UnSubscribeFromEvent<ComponentCreatedEvent, ComponentCreatedEventArg>(ComponentCreated, ref _refCount);
			base.UnSubscribeFromEvents();
		}

		public override async Task InitializeAsync(Component component)
		{
			// Let the base initialize itself.
			await base.InitializeAsync(component);

			// Repeat title and the repeat iteration button are not translatable items in the payload.
            Prompt = new TemplatableTextPropertyViewModel(_schedulerProvider, _dialogService, 
                PropertyTemplateModel, Component, "ChildPrompt", _eventAggregator, null);
            RepeatTitle = new TemplatableTextPropertyViewModel(_schedulerProvider, _dialogService, 
                PropertyTemplateModel, Component, "RepeatTitle", _eventAggregator, null);
            AddIterationButtonText = new TemplatableTextPropertyViewModel(_schedulerProvider, _dialogService, 
                PropertyTemplateModel, Component, "AddIterationButtonText", _eventAggregator, null);
		}
		
		protected override async void VariableComponentViewModel_ComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
		{
			//If the changed component is a Dialog item of current dialog, update the DialogItems collection to reflect that change
			if(e.Item != null && DialogItems.Any(i => i.Item.Name == e.Item.Name))
			{
				WrapDialogItems(Dialog.Items);
			}

			await AfterComponentCollectionChangedAsync(e);
		}

		private void ComponentCreated(ComponentCreatedEventArg obj)
		{
			_nameOfCreatedComponent = obj.Component?.Name;
		}
		
		public override async Task UpdateComponentAsync()
		{
			if (Dialog != null)
			{
				Dialog.Items.CollectionChanged -= Items_CollectionChanged;
			}

			Dialog.Items.CollectionChanged += Items_CollectionChanged;
			WrapDialogItems(Dialog.Items);

            // The repeat title and add iteration button text are not part of the package editor

            RepeatTitle?.UpdateComponent(Component);
            AddIterationButtonText?.UpdateComponent(Component);

			await base.UpdateComponentAsync();
		}

		protected override void OnThrottledComponentDataRequested()
		{
			base.OnThrottledComponentDataRequested();

            RepeatTitle?.SynchronizeToProperty();
            AddIterationButtonText?.SynchronizeToProperty();
		}
		
		public override async Task SetComponent(Component value)
		{
			if (value != Component)
			{
				if (Dialog != null)
					Dialog.Items.CollectionChanged -= Items_CollectionChanged;

				await base.SetComponent(value);
			}
		}

		#region Public properties

		private Dialog Dialog => Component as Dialog;

		public ObservableCollection<DialogItemViewModel> DialogItems
		{
			get { return _dialogItems; }
			private set
			{
				if (_dialogItems != value)
				{
					_dialogItems = value;
					RaisePropertyChanged("DialogItems");
					RaisePropertyChanged("HasAnyDialogItems");
				}
			}
		}

		public bool HasAnyDialogItems => DialogItems != null && DialogItems.Any();

		public DialogItemViewModel SelectedValue
		{
			get
			{
				return _selectedValue;
			}
			set
			{
				if (value != _selectedValue)
				{
					_selectedValue = value;
					DeleteItemsCommand?.RaiseCanExecuteChanged();
					EditItemsCommand?.RaiseCanExecuteChanged();
					RaisePropertyChanged(nameof(SelectedValue));
				}
			}
		}

		private int _selectedIndex = -1;
		public int SelectedIndex 
		{ 
			get{ return _selectedIndex;  }
			set
			{
				if (_selectedIndex != value)
				{
					_selectedIndex = value;
					RaisePropertyChanged(nameof(SelectedIndex));
				}
			}
		}

		internal static string ClipboardFormat => typeof(Clipboard).FullName;

		#endregion

		#region Commands

		/// <summary>
		/// Command fired by the dialog option selector to change the repeat type.
		/// </summary>
		public DelegateCommand<RepeatType?> RepeatTypeCommand { get; private set; }

		/// <summary>
		/// Command fired when one of the components in the dialog palette is clicked.
		/// This should create a new component e.g multiple choice question.
		/// </summary>
		public DelegateCommand<DialogItemType?> AddNewComponentCommand { get; private set; }

		/// <summary>
		/// Command fired when the edit button is clicked allowing the currently selected
		/// dialog item to be edited.
		/// </summary>
		public DelegateCommand EditItemsCommand { get; private set; }

		/// <summary>
		/// Command fired when the delete button is clicked allowing the currently selected
		/// dialog item(s) to be deleted.
		/// </summary>
		public DelegateCommand DeleteItemsCommand { get; private set; }

		/// <summary>
		/// Command fired when the link/unlink button is clicked, allowing variables in
		/// this dialog to be linked to the same variables in other dialogs.
		/// </summary>
		public DelegateCommand LinkVariablesCommand { get; private set; }

		public DelegateCommand ToggleIsKeyCommand { get; }

		private void ToggleIsKey()
		{
			if (SelectedValue != null)
				SelectedValue.IsKey = !SelectedValue.IsKey;
		}
		#endregion

		#region Undoable interface

		/// <summary>
		/// Indicates whether this dialog is being repeated or not.
		/// </summary>
		public bool IsRepeated
		{
			get { return Dialog.RepeatType != RepeatType.None; }
		}

		/// <summary>
		/// Indicates whether or not this dialog allows the user to select alignment
		/// of prompts to the right.
		/// </summary>
		public bool IsRightAlignable => Dialog.PromptPosition != PromptPosition.Top;

		/// <summary>
		/// Indicates whether or not this dialog is grouped.
		/// </summary>
		public bool IsGrouped
		{
			get { return Dialog.GroupType != TrueFalseGroupType.None; }
			set { GroupType = GroupType == TrueFalseGroupType.None ? _defaultGroupType : TrueFalseGroupType.None; }
		}

		/// <summary>
		/// Indicates whether or not this dialog should include a none of the above
		///  option when grouped.
		/// </summary>
		public bool IncludeNoneOfTheAbove
		{
			get { return Dialog.NoneOfTheAbove; }
			set
			{
				if (Dialog.NoneOfTheAbove != value)
				{
					Dialog.NoneOfTheAbove = value;
					RaisePropertyChanged("IncludeNoneOfTheAbove");
				}
			}
		}

		/// <summary>
		/// The type of group currently specified for this dialog.
		/// </summary>
		public TrueFalseGroupType GroupType
		{
			get { return Dialog.GroupType; }
			set
			{
				if (Dialog.GroupType != value)
				{
					Dialog.GroupType = value;

					if (value != TrueFalseGroupType.None)
						_defaultGroupType = value;

					RaisePropertyChanged("IsGrouped");
					RaisePropertyChanged("GroupTypeHelpText");
				}
			}
		}

		/// <summary>
		/// The group type help text.
		/// </summary>
		public string GroupTypeHelpText
		{
			get
			{
				string groupTypeString = GroupType == TrueFalseGroupType.MultipleSelect ?
					ComponentManagerViewResources.CheckBoxes :
					ComponentManagerViewResources.GroupedRadioButtons;

				return string.Format(ComponentManagerViewResources.GroupTypeHelpText, groupTypeString);
			}
		}

		/// <summary>
		/// Indicates whether this dialog has linked variables.
		/// </summary>
		public bool HasLinkedVariables
		{
			get { return Dialog.LinkVariables; }
		}

		/// <summary>
		/// The link variables help text based on the current state.
		/// </summary>
		public string LinkVariablesHelpText
		{
			get { return HasLinkedVariables ? ComponentManagerViewResources.LinkVariablesOn : ComponentManagerViewResources.LinkVariablesOff; }
		}

		/// <summary>
		/// Indicates whether this dialog should be suppressed when irrelevant.
		/// </summary>
		public bool SuppressWhenIrrelevant
		{
			get { return Dialog.HideIfVarsUnused; }
			set
			{
				if (Dialog.HideIfVarsUnused != value)
				{
					Dialog.HideIfVarsUnused = value;
					RaisePropertyChanged("SuppressWhenIrrelevant");
					RaisePropertyChanged("SuppressWhenIrrelevantHelpText");
				}
			}
		}

		public bool AlwaysStop
		{
			get { return Dialog.AlwaysStop; }
			set
			{
				if (Dialog.AlwaysStop != value)
				{
					Dialog.AlwaysStop = value;
					RaisePropertyChanged("AlwaysStop");
					RaisePropertyChanged("AlwaysStopHelpText");
				}
			}
		}

		/// <summary>
		/// The suppress when irrelevant help text based on the current state.
		/// </summary>
		public string SuppressWhenIrrelevantHelpText
		{
			get { return SuppressWhenIrrelevant ? ComponentManagerViewResources.SuppressIrrelevantOn : ComponentManagerViewResources.SuppressIrrelevantOff; }
		}

		public string AlwaysStopHelpText
		{
			get { return AlwaysStop ? ComponentManagerViewResources.AlwaysStopOn : ComponentManagerViewResources.AlwaysStopOff; }
		}

		public override string AskAutomaticallyHelpText
		{
			get
			{
				return Dialog.AskAutomatically ?
					s_resourceAccessor.GetLocalizedString("AskAutomatically_DialogAsked") :
					s_resourceAccessor.GetLocalizedString("AskAutomatically_DialogNotAsked");
			}
		}

		/// <summary>
		/// Indicates whether this dialog is aligned so prompts are top-aligned.
		/// </summary>
		public bool IsPromptPositionTop
		{
			get { return GetIsPromptPositionTop(); }
			set
			{
				if (value && !GetIsPromptPositionTop())
				{
					Dialog.PromptPosition = PromptPosition.Top;
				}
			}
		}

		private bool GetIsPromptPositionTop()
		{
			return Dialog.PromptPosition == PromptPosition.Top;
		}

		/// <summary>
		/// Indicates whether this dialog is aligned so prompts are left-aligned.
		/// </summary>
		public bool IsPromptPositionLeft
		{
			get { return GetIsPromptPositionLeft(); }
			set
			{
				if (value && !GetIsPromptPositionLeft())
				{
					Dialog.PromptPosition = PromptPosition.Left;
				}
			}
		}

		public bool GetIsPromptPositionLeft()
		{
			return Dialog.PromptPosition == PromptPosition.Left;
		}

		/// <summary>
		/// Indicates whether this dialog positions prompts automatically.
		/// </summary>
		public bool IsPromptPositionAutomatic
		{
			get { return GetIsPromptPositionAutomatic(); }
			set
			{
				if (value && !GetIsPromptPositionAutomatic())
				{
					Dialog.PromptPosition = PromptPosition.Automatic;
				}
			}
		}

		public bool GetIsPromptPositionAutomatic()
		{
			return Dialog.PromptPosition == PromptPosition.Automatic;
		}

		/// <summary>
		/// Repeat type of this dialog. Values are None, Repeated and Spreadsheet.
		/// </summary>
		public RepeatType RepeatType
		{
			get { return Dialog.RepeatType; }
			set
			{
				if (Dialog.RepeatType != value)
				{
					// prohibit images in spreadsheets
					if (value == RepeatType.Spreadsheet)
					{
						if (!ValidateNoImageVariables())
						{
							_errorMessageBoxService.Show("Image variables cannot be rendered in a spreadsheet");
							return; // fail
						}
					}
					Dialog.RepeatType = value;
					RaisePropertyChanged("IsRepeated");
				}
			}
		}

		private bool ValidateNoImageVariables()
		{
			var items = Dialog.GetDialogItems(Context);
			if (items.Any(x => x.Type == DialogItemType.ImageVariable))
            {
				return false;
            }
			return true;
		}

		/// <summary>
		/// Add iteration button text.
		/// </summary>
		public TemplatableTextPropertyViewModel AddIterationButtonText { get; private set; }

        public TemplatableTextPropertyViewModel RepeatTitle { get; private set; }

		#endregion

		#region UI wrapper

		public bool CanInsertItem(string itemName, CompType compType)
		{
			try
			{
				if (compType == CompType.dataBaseType)
				{
					return true;
				}
				else
				{
					return CanInsertItem(itemName, Dialog.CompTypeToDialogItemType(compType));
				}
			}
			catch(Exception ex)
			{
				Logger.Log.Exception(ex);
				return false;
			}
		}

		public bool CanInsertItem(string itemName, DialogItemType itemType)
		{
			if (itemName == null)
				throw new ArgumentNullException("itemName");

			itemName = itemName.Trim();

			// Don't allow component to add itself as question
			if (itemName == Dialog.Name)
				return false;

			switch (itemType)
			{
				case DialogItemType.TextDialogElement:
				case DialogItemType.WebLinkDialogElement:
				case DialogItemType.HorizontalDividerDialogElement:
				case DialogItemType.ScriptLinkDialogElement:
				case DialogItemType.VerticalSpacingDialogElement:
					return true;

				case DialogItemType.TrueFalseVariable:
				case DialogItemType.DateVariable:
				case DialogItemType.NumberVariable:
				case DialogItemType.TextVariable:
				case DialogItemType.MultipleChoiceVariable:
				case DialogItemType.ComputedVariable:
					if (Dialog.HasVariable(itemName))
					{
						return false;
					}
					else
					{
						return !IsComponentRelativeOfDialog(itemName);
					}
				
				case DialogItemType.ImageVariable:
					if (RepeatType == RepeatType.Spreadsheet ||  Dialog.HasVariable(itemName))
					{
						return false;
					}
					else
					{
						return !IsComponentRelativeOfDialog(itemName);
					}

				default:
					return false;
			}
		}

		private bool IsComponentRelativeOfDialog(string itemName)
		{
			var compDescriptors = Context.QueryComponents(CompMask.M_ALL_COMPONENTS).Items;
			var componentService = new ComponentRelativesService(Context);
			return componentService.IsComponentRelativeOfDialog(itemName, Dialog, compDescriptors);
		}

		private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			WrapDialogItems(Dialog.Items);
			if (e == null || e.Action != NotifyCollectionChangedAction.Move)
			{
				_eventAggregator.PublishEvent<DialogContentsChangedEvent, string>(Dialog.Name);
			}

			if (e != null && e.NewStartingIndex >= 0 && e.NewStartingIndex < DialogItems.Count)
			{
				SelectedValue = DialogItems[e.NewStartingIndex];
			}
		}

		#endregion

		#region Event handlers

		private bool CanAddNewComponent(DialogItemType? t)
		{
			return (!Component.IsReadOnly);
		}

		/// <summary>
		/// Makes a request to create a new component and append it to the
		/// bottom of the dialog.
		/// </summary>
		private void AddNewComponent(DialogItemType? t)
		{
			if (!t.HasValue)
			{
				throw new ArgumentOutOfRangeException();
			}

			InsertDialogItem(string.Empty, t.Value, -1, VariablePlacement.Default, true);
		}

		public void MoveDialogItem(int oldIndex, int newIndex, bool startNewRow, bool nextOnSameLine)
		{
			using (Context.Repository.UndoGroup())
			{
				// adjust index if dragging to the end of the dialog
				if (newIndex >= Dialog.Items.Count)
				{
					newIndex = Dialog.Items.Count - 1;
				}

				Dialog.Items.Move(oldIndex, newIndex);

				if (startNewRow)
				{
					// newIndex is the index of the item starting the new row
					// so we need to remove NewRow flag from that item
					Dialog.Items[newIndex].Placement &= ~VariablePlacement.OnPreviousLine;
				}
				else
				{
					// ensure that this item is on the same line as previous
					Dialog.Items[newIndex].Placement |= VariablePlacement.OnPreviousLine;
				}
				
				if (Dialog.Items.Count > newIndex+1)
				{
					if(nextOnSameLine)
					{
						Dialog.Items[newIndex + 1].Placement |= VariablePlacement.OnPreviousLine;
					}
					else
					{
						Dialog.Items[newIndex + 1].Placement &= ~VariablePlacement.OnPreviousLine;
					}
				}
			}
		}

		public void RemoveDialogItem(int index)
		{
			using (Context.Repository.UndoGroup())
			{
				Dialog.Items.Remove(Dialog.Items[index]);
			}
		}

		/// <summary>
		/// Gets the dialog component linked to the specified variable, or null if none
		/// Finds the process query that has the linked variable and fetches its component
		/// </summary>
		private async Task<Dialog> GetLinkedDialog(string componentName)
		{
			if (!string.IsNullOrEmpty(componentName))
			{
				var queryDescriptor = await Context.Repository.GetVariableLinkedDialogAsync(componentName);
				if (queryDescriptor != null)
					return queryDescriptor.GetComponent(true) as Dialog;
			}
			return null;
		}

		/// <summary>
		/// Makes a request to create a new component at the specified index.
		/// </summary>
		/// <param name="index">Index into the dialog item or -1 to append to end of dialog.</param>
		public async void InsertDialogItem(string itemName, DialogItemType itemType, int index, VariablePlacement placement,  bool nextOnSameLine)
		{
			using (Context.Repository.UndoGroup())
			{
				if (string.IsNullOrWhiteSpace(itemName))
				{
					// if no name specified, request the creation of a new component
					_nameOfCreatedComponent = null;
					_eventAggregator.PublishEvent<AddComponentEvent, AddComponentEventArg>(new AddComponentEventArg() { Type = itemType, AutoOpen = false });
					itemName = _nameOfCreatedComponent;
					if (itemName == null)
					{
						// user canceled, don't change dialog
						return;
					}
				}

				if (CanInsertItem(itemName, itemType))
				{					
					itemName = itemName.Trim();

					var newComponent = Context.FindComponent(itemName);
					Dialog linkedDialogComponent = null;
					
					if (newComponent != null && newComponent.CompType != CompType.dataBaseType)
					{
						bool proceed = true;

                        var linkedDialog = Dialog.LinkVariables ? await GetLinkedDialog(newComponent.Name) : null;
						linkedDialogComponent = linkedDialog;


						if (linkedDialog != null)
						{
							proceed = false;
							var requestContext = new ConfirmLinkedDialogChangeInteractionRequest(s_resourceAccessor.GetLocalizedString("ComponentStudio"))
							{
								CurrentOwnerDialogName = linkedDialog.Name,
								VariableName = newComponent.Name,
							};
							_dialogService.ShowNotification(nameof(ConfirmLinkedDialogChangeView), requestContext, r =>
							{
								proceed = requestContext.Confirmed;
							});
						}

						if (!proceed)
							return;
					}
					if (newComponent != null)
					{
						if (linkedDialogComponent != null)
						{
							// remove the item from the linkedDialog
							DialogItemInfo dialogItem = linkedDialogComponent.Items.First(i => i.Name == newComponent.Name);
							linkedDialogComponent.Items.Remove(dialogItem);
						}
						var newItem = new DialogItemInfo(itemName, placement, null);
						if (index >= 0 && Dialog.Items.Count > index)
						{
							Dialog.Items.Insert(index, newItem);

							if (nextOnSameLine && Dialog.Items.Count > index + 1)
							{
								Dialog.Items[index + 1].Placement |= VariablePlacement.OnPreviousLine;
							}
						}
						else
						{
							Dialog.Items.Add(newItem);
						}
					}
				}
			}
		}

		#endregion

		public override FocusedProperty SetFocusedProperty(string propertyName, object focusData,
			ExpanderTag tag)
		{
			switch (propertyName)
			{
				case "AddIterationButtonText":
					tag = ExpanderTag.DisplayTab;
					break;
				case "RepeatTitle":
					tag = ExpanderTag.DisplayTab;
					break;
				case "MaxSpreadsheetRows":
					propertyName = "Component.MaxSpreadsheetRows";
					break;
				case "GroupType":
				case "NoneOfTheAbove":
				case "LinkVariables":
				case "HideIfVarsUnused":
				case "AlwaysStop":
					tag = ExpanderTag.BehaviorTab;
					break;
				case "PromptAlignLeft":
					propertyName = "Component.PromptAlignLeft";
					tag = ExpanderTag.DisplayTab;
					break;
				case "MaxPromptWidth":
					propertyName = "Component.MaxPromptWidth";
					tag = ExpanderTag.DisplayTab;
					break;
				case "HideSpreadsheetButtons":
					propertyName = "Component.HideSpreadsheetButtons";
					tag = ExpanderTag.DisplayTab;
					break;
				case "TrimEndmostIterations":
					propertyName = "Component.TrimEndmostIterations";
					tag = ExpanderTag.DisplayTab;
					break;
				case "IsOnParent":
					propertyName = "Component.IsOnParent";
					tag = ExpanderTag.DisplayTab;
					break;
				case "HideChildButtons":
					propertyName = "Component.HideChildButtons";
					tag = ExpanderTag.DisplayTab;
					break;
				case "PromptPosition":
					tag = ExpanderTag.DisplayTab;
					break;
				case "ChildPrompt":
					propertyName = "Prompt";
					tag = ExpanderTag.DisplayTab;
					break;
				case "IsKey":
					tag = ExpanderTag.ContentsTab;
					break;
			}

			var undoneArgs = focusData as ComponentUndoneEventArgs;
			if (undoneArgs != null)
			{
				if (undoneArgs.PropName == "Items")
				{
					if (undoneArgs.Index >= 0 && undoneArgs.Index < DialogItems.Count)
					{
						SelectedValue = DialogItems[undoneArgs.Index];
					}
					tag = ExpanderTag.ContentsTab;
				}
			}
			// if the undone argument was not a Items changed argument then we dont want to change the 
			// selected value.

			return base.SetFocusedProperty(propertyName, focusData, tag);
		}

		protected override void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "RepeatType":
					RaisePropertyChanged("RepeatType");
					RaisePropertyChanged("IsRepeated");
					break;
				case "GroupType":
					RaisePropertyChanged("IsGrouped");
					RaisePropertyChanged("GroupType");
					break;
				case "NoneOfTheAbove":
					RaisePropertyChanged("IncludeNoneOfTheAbove");
					break;
				case "LinkVariables":
					RaisePropertyChanged("HasLinkedVariables");
					RaisePropertyChanged("LinkVariablesHelpText");
					break;
				case "HideIfVarsUnused":
					RaisePropertyChanged("SuppressWhenIrrelevant");
					break;
				case "AlwaysStop":
					RaisePropertyChanged("AlwaysStop");
					break;
				case "PromptPosition":
					RaisePropertyChanged("PromptPosition");
					RaisePropertyChanged("IsRightAlignable");
					RaisePropertyChanged("IsPromptPositionTop");
					RaisePropertyChanged("IsPromptPositionLeft");
					RaisePropertyChanged("IsPromptPositionAutomatic");
					break;
			}

			base.component_PropertyChanged(sender, e);
		}

		protected override string GetVMPropertyFromComponentProperty(string propertyName)
		{
			switch (propertyName)
			{
				case "RepeatType":
					return "RepeatType";
				case "RepeatTitle":
					return "RepeatTitle";
				case "AddIterationButtonText":
					return "AddIterationButtonText";
				case "GroupType":
					return "IsGrouped";
				case "NoneOfTheAbove":
					return "IncludeNoneOfTheAbove";
				case "LinkVariables":
					return "HasLinkedVariables";
				case "HideIfVarsUnused":
					return "SuppressWhenIrrelevant";
				case "AlwaysStop":
					return "AlwaysStop";
				case "PromptPosition":
					switch (Dialog.PromptPosition)
					{
						case PromptPosition.Automatic:
							return "IsPromptPositionAutomatic";
						case PromptPosition.Left:
							return "IsPromptPositionLeft";
						case PromptPosition.Top:
							return "IsPromptPositionTop";
						default:
							return "PromptPosition";
					}
				default:
					return base.GetVMPropertyFromComponentProperty(propertyName);
			}
		}

		private void SetRepeatType(RepeatType? j)
		{
			RepeatType = j.HasValue ? j.Value : RepeatType.None;
			RaisePropertyChanged("RepeatType");
		}

		#region Private methods

		private void SetColumnIndexesAndSpans(ObservableCollection<DialogItemViewModel> collection, int rowCount)
		{
			if(rowCount == 0)
				return;

			int unit = 2;
			int columnCount = LayoutColumnCount * unit;
			// not a wide
			if(rowCount == 1 || rowCount == LayoutColumnCount)
			{
				for (int i = 1; i <= rowCount; ++i)
				{
					DialogItemViewModel item = collection[collection.Count - i];

					// Normal components start fresh on a new row, so they need to use full column span
					item.ColumnSpan = columnCount / rowCount;
					item.ColumnIndex = (rowCount == 1) ? 0: columnCount - unit * i;
				}
			}
			// components on the same line
			else
			{
				DialogItemViewModel last = collection[collection.Count - 2];
				DialogItemViewModel current = collection[collection.Count - 1];

				if (last.IsWide)
					last.ColumnSpan = columnCount - unit;
				// current component is wide
				else if (current.IsWide)
					last.ColumnSpan = columnCount - unit * rowCount;
				//no wide components is on the row
				else
					last.ColumnSpan = LayoutColumnCount;

				current.ColumnIndex = last.ColumnSpan;
				current.ColumnSpan = columnCount - last.ColumnSpan;
			}
		}

		private void WrapDialogItems(DialogItemsInfo info)
		{
			if (DialogItems != null)
			{
				foreach (var item in DialogItems)
				{
					item.Item.PropertyChanged -= o_PropertyChanged;
				}
			}
			var collection = new ObservableCollection<DialogItemViewModel>();

			int row = 0;				// index of the row the item is in
			int columnCount = 0;				// Index of item position on row
			int itemIndex = 0;
			DialogItemViewModel itemViewModel = null;

			foreach (DialogItemInfo itemInfo in info)
			{
				itemInfo.PropertyChanged -= o_PropertyChanged;
				itemInfo.PropertyChanged += o_PropertyChanged;

				Component itemComponent = Context.FindComponent(itemInfo.Name);
				itemViewModel = new DialogItemViewModel(info, itemComponent, itemIndex++, Context, Dialog);
				
				// if current item is not the first item on the row
				if(columnCount > 0)
				{
					// if current column count of components is more or equal to full row
					// or isOnPreviousLine flag equals false
					if(columnCount >= LayoutColumnCount || !itemViewModel.IsOnPreviousLine)
					{
						SetColumnIndexesAndSpans(collection, columnCount);
						columnCount = 0;
						row++;
					}
				}
				
				itemViewModel.RowIndex = row;
				itemViewModel.ColumnIndex = columnCount * 2;
				itemViewModel.ColumnSpan = 2;
				
				collection.Add(itemViewModel);

				columnCount++;
			}

			SetColumnIndexesAndSpans(collection, columnCount);

			if (SelectedValue == null && collection.Count > 0)
			{
				SelectedValue = collection[0];
			}

			DialogItems = collection;
		}

		private void o_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "IsKey")
			{
				Items_CollectionChanged(sender, null);
			}
		}

		public static int LayoutColumnCount
		{
			get { return 3; }
		}

		/// <summary>
		/// Indicates whether the selected item can be deleted from this container.
		/// </summary>
		private bool CanDeleteItems()
		{
			return (Component?.IsReadOnly == false 
				&& SelectedValue != null);
		}

		private void DeleteItems()
		{
			if (SelectedIndex != -1)
			{
				int index = SelectedIndex;
				Dialog.Items.RemoveAt(index);

				index = (Dialog.Items.Count == 0) ? -1 : Math.Max(0, (index - 1));
				this.SelectedIndex = index;
			}
		}

		private async void LinkVariables()
		{
			bool link = !Dialog.LinkVariables;

			using (Dialog.UndoGroup())
			{
				if (link)
				{
					// stash orignal value of LinkVariables, so if we end up reversing link a
					// after setting it to true and removing items from other dialogs we can set it
					// back to false.
					Dialog.LinkVariables = false;
					foreach (var dialogItem in Dialog.Items)
					{
						// We only want to check variables, which excludes data components.
						if (Context.FindComponent(dialogItem.Name).CompType != CompType.dataBaseType)
						{
							var linkedDialog = await GetLinkedDialog(dialogItem.Name);

							if (linkedDialog != null)
							{
								var requestContext = new ConfirmLinkedDialogChangeInteractionRequest(s_resourceAccessor.GetLocalizedString("ComponentStudio"))
								{
									CurrentOwnerDialogName = linkedDialog.Name,
									VariableName = dialogItem.Name,
								};
								_dialogService.ShowNotification(nameof(ConfirmLinkedDialogChangeView), requestContext, r =>
								{
									link = requestContext.Confirmed;
								});

								if (!link)
								{
									break;
								}

								DialogItemInfo itemToRemove = linkedDialog.Items.First(i => i.Name == dialogItem.Name);
								linkedDialog.Items.Remove(itemToRemove);
							}
						}
					}
				}

				Dialog.LinkVariables = link;
			}

			_eventAggregator.PublishEvent<DialogContentsChangedEvent, string>(Dialog.Name);
			RaisePropertyChanged("HasLinkedVariables");
		}

		private bool CanEditItems()
		{
			return (SelectedValue != null);
		}

		private void EditItems()
		{
			// if there is no selected item, do nothing
			if (SelectedValue != null)
			{
				var componentQueryDescriptor = Context.QueryComponents(SelectedValue.Item.Name).Items.SingleOrDefault(d => d.Name == SelectedValue.Item.Name);
				if (componentQueryDescriptor != null)
					_eventAggregator.PublishEvent<OpenComponentsEvent, IEnumerable<IComponentDescriptor>>(new List<IComponentDescriptor>() { componentQueryDescriptor });
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					if (Dialog != null)
					{
						Dialog.Items.CollectionChanged -= Items_CollectionChanged;

						foreach (var item in Dialog.Items)
						{
							item.PropertyChanged -= o_PropertyChanged;
						}
					}

					RepeatTitle?.Dispose();
					RepeatTitle = null;

					AddIterationButtonText?.Dispose();
					AddIterationButtonText = null;
					
					DialogItems = null;
				}
			}
			base.Dispose(disposing);
		}

        public override void SelectedPropertyTabChanged(ExpanderTag tag)
        {
            switch (tag)
            {
                case ExpanderTag.ContentsTab:
                    ActivePanel = DialogContentView.List;
                    break;
                case ExpanderTag.LayoutTab:
                    ActivePanel = DialogContentView.Layout;
                    break;
                case ExpanderTag.ScriptTab:
                    ActivePanel = DialogContentView.Script;
                    break;
                default:
                    return;
            }
        }

		#region Clipboard

		internal enum ClipboardOperation
		{
			None,
			Cut,
			Copy
		}

		internal class Clipboard
		{
			internal Clipboard(ClipboardOperation clipboardOperation, IEnumerable<DialogItemViewModel> selectedItems)
			{
				Operation = clipboardOperation;
				Items = selectedItems.ToList(); // snapshot
			}

			internal ClipboardOperation Operation { get; private set; }

			internal List<DialogItemViewModel> Items { get; private set; }
		}

		#endregion
	}
}

/*
 * Backs the editor for an interview event dialog element, where the user chooses a target variable
 * by type and name and then opens or creates it. The chosen name lives in the element's
 * VariableName, and "NONE" there stands for no choice. SelectedType filters VariableList and
 * decides which kind a new target is created as. Each change of name reruns the validator, whose
 * result sets InvalidComponentTargetError, which in turn refreshes the Edit command. After
 * SubscribeToEvents, changes to the component collection refresh the list, revalidate the name and
 * refresh the Create command.
 */
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Services;
using MvvmValidation;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Logging;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	class InterviewEventDialogElementViewModel : BaseLinkDialogElementViewModel
	{
		/// <summary>
		/// Maps the type chosen in the picker to the masks of selectable targets; lastType (no type
		/// chosen) means any of the listed kinds. Its keys also supply VarTypes.
		/// </summary>
		private static Dictionary<CompType, CompMask> s_typesToMasks = new Dictionary<CompType, CompMask>()
			{
				{CompType.lastType, CompMask.M_NUMBER_VAR | CompMask.M_TEXT_VAR | CompMask.M_DATE_VAR
					| CompMask.M_TRUE_FALSE_VAR | CompMask.M_MULT_CHOICE_VAR | CompMask.M_VARIABLE_LIST},
				{CompType.numberVarType, CompMask.M_NUMBER_VAR},
				{CompType.textVarType,    CompMask.M_TEXT_VAR},
				{CompType.dateVarType,    CompMask.M_DATE_VAR},
				{CompType.trueFalseVarType, CompMask.M_TRUE_FALSE_VAR},
				{CompType.multChoiceVarType, CompMask.M_MULT_CHOICE_VAR},
				{CompType.variableListType, CompMask.M_VARIABLE_LIST},
			};

		/// <summary>
		/// Types a new target can be created as; with no entry for the chosen type (multiple
		/// choice, any), Create and creating through Edit are not offered.
		/// </summary>
		private static Dictionary<CompType, DialogItemType> s_typesToDITypes = new Dictionary<CompType, DialogItemType>()
			{
				{CompType.numberVarType, DialogItemType.NumberVariable},
				{CompType.textVarType,    DialogItemType.TextVariable},
				{CompType.dateVarType,    DialogItemType.DateVariable},
				{CompType.trueFalseVarType, DialogItemType.TrueFalseVariable},
				{CompType.variableListType, DialogItemType.Dialog},
			};

		private string _invalidComponentTargetError;
		private InterviewEventDialogElement EventDialogElement
		{
			get { return (InterviewEventDialogElement)Component; }
		}

		public InterviewEventDialogElementViewModel(Component component,
			IDialogService dialogService,
			IMergeTextService mergeTextService,
			IAdvancedMergeFieldService advancedMergeFieldService,
			IComponentManagementService componentManagementService,
			IEventAggregator eventAggregator,
			IComponentRepositoryContext context,
			IComponentTranslationService componentTranslationService,
			ITestBrowserService testBrowserService,
			ISchedulerProvider schedulerProvider,
			bool isNewComponent, bool isModal)
			: base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal)
		{
			IsNewComponent = isNewComponent;
			// The commands must exist before the first Validate, because the validator's result
			// handler refreshes EditComponentCommand.
			EditComponentCommand = new DelegateCommand(EditComponent, CanEditComponent);
			CreateComponentCommand = new DelegateCommand(CreateComponent, CanCreateComponent);

			ComponentValidator = new ValidationHelper();
			ComponentValidator.ResultChanged += ComponentValidator_ResultChanged;
			ComponentValidator.AddRule(() => SelectedVariable, () =>
			{
				return ValidateComponentTarget();
			});
			// Validating during construction shows an error for a target already stored on the
			// element.
			ComponentValidator.Validate(() => SelectedVariable);
		}

		private void _componentCollection_ComponentCollectionChanged(ComponentCollectionChangedEventArgs obj)
		{
			RaisePropertyChanged(nameof(VariableList));
			ComponentValidator.Validate(() => SelectedVariable);
			CreateComponentCommand.RaiseCanExecuteChanged();
		}

		public string SelectedVariable
		{
			get
			{
				// A missing element and the stored "NONE" both read as empty.
				if(EventDialogElement == null || EventDialogElement.VariableName == "NONE")
				{
					return string.Empty;
				}
				return EventDialogElement.VariableName;
			}
			set
			{
				// Null or empty becomes "NONE"; other input is trimmed, so a whitespace-only name
				// is stored as an empty string.
				string trimmed = string.IsNullOrEmpty(value) ? "NONE" : value.Trim();
				if (EventDialogElement.VariableName != trimmed)
				{
					using (Context.Repository.UndoGroup())
					{
						// The type is set before the name because the SelectedType setter clears
						// the name. Example: picking an existing number variable "Age" sets
						// SelectedType to numberVarType, whose setter clears the name, and the
						// next line then stores "Age"; both writes happen inside this undo group.
						if(TryGetVariableType(value, out CompType type))
						{
							SelectedType = type;
						}
						EventDialogElement.VariableName = trimmed;
					}
					EditComponentCommand.RaiseCanExecuteChanged();
					CreateComponentCommand.RaiseCanExecuteChanged();
					RaisePropertyChanged(nameof(SelectedVariable));
					ComponentValidator.Validate(() => SelectedVariable);
				}
			}
		}

		private bool TryGetVariableType(string variableName, out CompType type)
		{
			// Searches all six supported variable kinds, not just the selected type; with no match
			// the type comes back as lastType and the result is false.
			var target = Context.QueryComponents(s_typesToMasks[CompType.lastType])
				.Items.Where(x => x.Name == variableName).FirstOrDefault();

			if (target != null)
			{
				type = target.Type;
				return true;
			}
			type = CompType.lastType;
			return false;
		}

		/// <summary>
		/// Includes lastType, which stands for any supported kind.
		/// </summary>
		public IEnumerable<CompType> VarTypes => s_typesToMasks.Keys;

		private CompType _selectedType;

		public CompType SelectedType
		{
			get
			{
				return _selectedType;
			}
			set
			{
				_selectedType = value;
				// Changing the type always clears the chosen variable, since the new list may not
				// contain it.
				SelectedVariable = string.Empty;
				RaisePropertyChanged(nameof(SelectedType));
				RaisePropertyChanged(nameof(VariableList));
			}
		}

		public List<string> VariableList
        {
			get
			{
				// Queried afresh on every read; lastType yields the names of every supported kind.
				return Context.QueryComponents(s_typesToMasks[SelectedType])
					.Items.Select(x => x.Name).ToList();
			}
		}

		public bool HasComponentTargetError => !string.IsNullOrEmpty(InvalidComponentTargetError);

		public string InvalidComponentTargetError
		{
			get
			{
				return _invalidComponentTargetError;
			}
			set
			{
				// Only a real change raises notifications and refreshes the Edit command.
				if (_invalidComponentTargetError != value)
				{
					_invalidComponentTargetError = value;
					RaisePropertyChanged(nameof(InvalidComponentTargetError));
					RaisePropertyChanged(nameof(HasComponentTargetError));
					EditComponentCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public DelegateCommand EditComponentCommand { get; }
		public DelegateCommand CreateComponentCommand { get; }
		private ValidationHelper ComponentValidator { get; set; }

		public bool IsNewComponent { get; }

		public override sealed void SubscribeToEvents()
		{
			_eventAggregator.SubscribeToEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(_componentCollection_ComponentCollectionChanged, ref _refCount);
		}

		public override void UnSubscribeFromEvents()
		{
			_eventAggregator.UnSubscribeFromEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(_componentCollection_ComponentCollectionChanged, ref _refCount);
		}

		private bool CanEditComponent()
		{
			// Edit is allowed for a non-blank name that either passes validation or fails only
			// because it does not exist yet, while being a valid name of a creatable type.
			// Example: with textVarType, a new name "Total" passes; with lastType or
			// multChoiceVarType there is no creatable type, so the button stays disabled.
			return !string.IsNullOrWhiteSpace(SelectedVariable) &&
						(string.IsNullOrWhiteSpace(InvalidComponentTargetError) || (
							NameChecker.IsValidName(SelectedVariable, out _, NameKind.Component, false)
							&& (Context.FindComponent(SelectedVariable) == null) && s_typesToDITypes.ContainsKey(SelectedType)
						)
					);
		}

		private bool CanCreateComponent()
		{
			// Unlike Edit, this does not look at the validation result.
			return NameChecker.IsValidName(SelectedVariable, out _, NameKind.Component, false)
						&& (Context.FindComponent(SelectedVariable) == null) && s_typesToDITypes.ContainsKey(SelectedType);
		}

		private RuleResult ValidateComponentTarget()
		{
			if (!string.IsNullOrEmpty(SelectedVariable))
			{
				if (!NameChecker.IsValidName(SelectedVariable, out string error, NameKind.Component, false))
				{
					return RuleResult.Invalid(error);
				}
				Component target = Context.FindComponent(SelectedVariable);
				if (target == null)
				{
					if (IsNewComponent)
					{
						return RuleResult.Invalid($"'{SelectedVariable}' does not exist. Click the New Component button to create it.");
					}
					else
					{
						return RuleResult.Invalid($"'{SelectedVariable}' does not exist. Click the Edit Component button to create it.");
					}
				}
				// A component outside the supported variable masks is an existing component
				// of an unsuitable kind.
				if (!Component.Match(target, s_typesToMasks[CompType.lastType]))
				{
					return RuleResult.Invalid(
						string.Format(
							ComponentManagerViewResources.InvalidName_AlreadyExists,
							ComponentDisplayInfo.CompTypeDataMap[target.CompType].ItemName,
							ComponentDisplayInfo.CompTypeDataMap[SelectedType].ItemName));
				}
			}
			return RuleResult.Valid();
		}

		private void EditComponent()
		{
			// A name missing from the current list and from the repository is first created as the
			// mapped kind for SelectedType, in its own undo group; any failure is logged and
			// nothing is opened.
			if (VariableList.IndexOf(SelectedVariable) < 0 && Context.FindComponent(SelectedVariable) == null)
			{
				try
				{
					using (Context.Repository.UndoGroup())
					{
						Context.Repository.Create(SelectedVariable, s_typesToDITypes[SelectedType]);
					}
				}
				catch (Exception ex)
				{
					Logger.Log.Exception(ex);
					return;
				}
			}
			// Opens every variable descriptor whose name matches exactly, whether it was just
			// created or already existed.
			var descriptors = Context.QueryComponents(SelectedVariable, CompMask.M_ALL_VARIABLES).Items.Where(d => d.Name == SelectedVariable);
			_eventAggregator.PublishEvent<OpenComponentsEvent, IEnumerable<IComponentDescriptor>>(descriptors);
		}

		private void CreateComponent()
		{
			if (Context.FindComponent(SelectedVariable) == null)
			{
				try
				{
					Variable newVariable = null;
					using (Context.Repository.UndoGroup())
					{
						newVariable = Context.Repository.Create(SelectedVariable, s_typesToDITypes[SelectedType]) as Variable;
					}
					// Only a created Variable is published for background editing; exceptions are
					// logged and swallowed.
					if (newVariable != null)
					{
						_eventAggregator.PublishEvent<EditComponentInBackgroundEvent, Component>(newVariable);
					}
				}
				catch (Exception ex)
				{
					Logger.Log.Exception(ex);
				}
			}
		}

		protected override void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A VariableName change made on the model from elsewhere is re-raised, so anything
			// bound to SelectedVariable refreshes.
			if (e.PropertyName == nameof(EventDialogElement.VariableName))
			{
				RaisePropertyChanged(nameof(SelectedVariable));
			}
			base.component_PropertyChanged(sender, e);
		}

		private void ComponentValidator_ResultChanged(object sender, ValidationResultChangedEventArgs e)
		{
			// A valid result clears the error; otherwise every error is joined with CRLF into one
			// string.
			InvalidComponentTargetError = ComponentValidator.GetResult().IsValid ? string.Empty : string.Join("\r\n", ComponentValidator.GetResult().ErrorList);
		}

		public override Task UpdateComponentAsync()
		{
			// Sets the backing field directly, because the SelectedType setter would clear the
			// stored variable name.
			if(TryGetVariableType(EventDialogElement.VariableName, out CompType type))
            {
				_selectedType = type;
				RaisePropertyChanged(nameof(SelectedType));
			}
			return base.UpdateComponentAsync();
		}

		/// <summary>
		/// Both accessors throw NotSupportedException; the target is held in VariableName through
		/// SelectedVariable.
		/// </summary>
		public override string LinkTarget { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
	}
}

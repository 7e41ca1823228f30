/*
 * Builds and runs the editor for a variable merge field, adding an optional linked-dialog selector
 * on top of the base variable editor. Create wires a find-replace model, one scheduler provider,
 * the variable selector, the linked-dialog selector and the common advanced properties into the
 * constructor, which passes most of them to the base class and keeps only the linked-dialog
 * selector. That selector takes part in every insert check here: its validation event refreshes
 * insert state, its errors block insertion, and its pending actions take priority over the
 * variable selector's when a field is inserted. Variables are also limited to four component
 * types.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.WorkspaceServices;
using EvmeDex.Platform.WorkspaceServices.Client;
using Prism.Commands;
using Prism.Events;
using System;
using System.Threading.Tasks;
using eventArgs = EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Edits variable merge fields. A field may also link to a dialog through an optional
	/// linked-dialog selector.
	/// </summary>
	public class VariableFieldEditorVM : VariableFieldEditorBaseVM
	{

		/// <summary>
		/// Backing field for LinkedDialogComponentNameSelector. Assign it only through that
		/// property, so the validation handler stays attached to whichever selector is current.
		/// </summary>
		private ILinkedDialogComponentNameSelector _linkedDialogComponentNameSelector;
		

		/// <summary>
		/// The variable selector must be built first, because the linked-dialog selector takes it
		/// as input. fieldSpec and fieldEditorViewModel are each passed more than once because they
		/// fill several roles.
		/// </summary>
		public static VariableFieldEditorVM Create(IVariableFieldRepositoryHelper variableRepositoryHelper,
																																							 IFieldEditorTemplateModel fieldEditorTemplateModel,
																																							 IEventAggregator eventAggregator,
																																							 FieldSpecification fieldSpec,
																																							 FieldEditorViewModel fieldEditorViewModel,
																																							 FieldProperty<CompType> variableType,
																																							 ILinkableDialogsCache linkableDialogsCache,
																																							 AdvancedMergeFieldPropsVM advancedMergeFieldPropsVM)
		{
			// fieldEditorViewModel fills two of this model's three arguments. The model later
			// reaches the constructor as its modelHelper parameter.
			IFindReplaceModel findReplaceModel = new FindReplaceModel(fieldEditorTemplateModel, fieldEditorViewModel, fieldEditorViewModel);


			// Both selectors share this one scheduler provider.
			ISchedulerProvider scheduleProvider = new SchedulerProvider();



				VariableComponentNameSelectorVM variableComponentNameSelector = new VariableComponentNameSelectorVM(
									fieldSpec.VariableFieldSpec.VariableName,

									variableType,
									variableRepositoryHelper,
									fieldEditorViewModel,
									eventAggregator,
									fieldEditorViewModel,
									scheduleProvider);

				// It receives the variable selector built just above, so it must be created after
				// that selector.
				LinkedDialogComponentNameSelectorVM linkedDialogComponentNameSelector = new LinkedDialogComponentNameSelectorVM(
									  fieldSpec.VariableFieldSpec.LinkedDialogName,
									  variableComponentNameSelector,
									  variableRepositoryHelper,
									  linkableDialogsCache,
									  fieldEditorViewModel,
									  eventAggregator,
									  fieldEditorViewModel,
									  scheduleProvider);

				// Only the comment and the empty-paragraph setting are taken from the nested field
				// spec. Merge-specific advanced properties arrive ready-made as
				// advancedMergeFieldPropsVM.
				AdvancedCommonFieldPropsVM advancedCommonFieldPropsVM = new AdvancedCommonFieldPropsVM(
									  fieldSpec.VariableFieldSpec.FieldSpec.Comment,
									  fieldSpec.VariableFieldSpec.FieldSpec.PreserveEmptyParagraph);
			



			{

				// fieldSpec is passed as both autoChoose and fieldCreator. fieldEditorViewModel is
				// passed as both selectionMonitor and exceptionNotification.
				return new VariableFieldEditorVM(fieldSpec,
																					 variableType,
																					 fieldSpec.VariableFieldSpec.VariableFormat,
																					 variableComponentNameSelector,
																					 linkedDialogComponentNameSelector,
																					 advancedMergeFieldPropsVM,
																					 advancedCommonFieldPropsVM,
																					 fieldEditorTemplateModel,
																					 findReplaceModel,
																					 variableRepositoryHelper,
																					 fieldSpec,
																					 fieldEditorViewModel,
																					 eventAggregator,
																					 fieldEditorViewModel);
			}
		}

		

		#region Constructors

		public VariableFieldEditorVM(IAutoChoose autoChoose,
																 IFieldProperty<CompType> variableType,
																 IFieldProperty<string> variableFormat,
																 IVariableComponentNameSelector variableSelector,
																 ILinkedDialogComponentNameSelector linkedDialogSelector,
																 IAdvancedMergeFieldPropsVM advancedMergeFieldPropsVM,
																 IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM,
																 IFieldEditorTemplateModel fieldEditorTemplateModel,
																 IFindReplaceModel modelHelper,
																 IVariableFieldRepositoryHelper repositoryHelper,
																 IFieldCreator fieldCreator,
																 ISelectionMonitor selectionMonitor,
																 IEventAggregator eventAggregator,
																 IUserNotification exceptionNotification)
			: base(autoChoose, variableType, variableFormat, variableSelector, advancedMergeFieldPropsVM, advancedCommonFieldPropsVM, fieldEditorTemplateModel, modelHelper, repositoryHelper, fieldCreator, selectionMonitor, eventAggregator, exceptionNotification)
		{
			// This uses the property rather than the field, so the setter hooks
			// OnComponentSelectionValidated. A null selector is allowed, and every check in this
			// class treats null as having no linked dialog.
			LinkedDialogComponentNameSelector = linkedDialogSelector;
		}

		#endregion Constructors

		#region Event Handlers

		/// <summary>
		/// Runs each time the linked selector validates a name. It refreshes the command state,
		/// because CanExecuteInsert here reads that selector's HasNoErrors.
		/// </summary>
		private void _linkedDialogComponentNameSelector_OnComponentSelectionValidated(object e, ComponentSelectionValidationEventArgs args)
		{
			RaiseCanExecuteInsert();
			UpdateIsNewFieldAllowed();
		}

		#endregion Event Handlers

		/// <summary>
		/// Insertion stops if either selector has errors. Only one set of pending actions is
		/// performed: the linked dialog's actions take priority over the variable's.
		/// </summary>
		protected override async Task<bool> PreprocessFieldInsertion()
		{
			// The variable selector is checked before the linked one. If either has errors, false
			// is returned before any pending action runs.
			if (!VariableComponentNameSelector.HasNoErrors)
			{
				return false;
			}
			if (LinkedDialogComponentNameSelector != null && !LinkedDialogComponentNameSelector.HasNoErrors)
			{
				return false;
			}

			// Example: when both selectors have pending actions, only the linked dialog's actions
			// run. The variable selector's pending actions are left as they are.
			if (LinkedDialogComponentNameSelector != null && LinkedDialogComponentNameSelector.HasPendingActions)
			{
				await LinkedDialogComponentNameSelector.PerformComponentActionsAsync();
			}
			else if (VariableComponentNameSelector.HasPendingActions)
			{
				await VariableComponentNameSelector.PerformComponentActionsAsync();
			}

			// true is returned only when both selectors passed the error checks and any awaited
			// actions have completed.
			return true;
		}
		public ILinkedDialogComponentNameSelector LinkedDialogComponentNameSelector
		{
			get
			{
				return _linkedDialogComponentNameSelector;
			}
			// Unhooks the old selector before hooking the new one. This prevents duplicate
			// handlers, and prevents a replaced selector from still affecting insert state.
			private set
			{
				// A null old value is skipped, so the first assignment from the constructor only
				// subscribes.
				if (_linkedDialogComponentNameSelector != null)
				{
					_linkedDialogComponentNameSelector.OnComponentSelectionValidated -= _linkedDialogComponentNameSelector_OnComponentSelectionValidated;
				}
				_linkedDialogComponentNameSelector = value;
				if (_linkedDialogComponentNameSelector != null)
				{
					_linkedDialogComponentNameSelector.OnComponentSelectionValidated += _linkedDialogComponentNameSelector_OnComponentSelectionValidated;
				}
			}
		}
		/// <summary>
		/// Insertion also requires a linked-dialog selector with no errors, if one is present. A
		/// null selector does not block insertion.
		/// </summary>
		protected override bool CanExecuteInsert()
		{
			// Both parts are computed before they are combined, so the base check always runs.
			bool isSuperClassClickable = base.CanExecuteInsert();
			// Example: if the base allows insertion but the linked selector reports errors, this
			// is false and the result is false. With no linked selector, the result equals the
			// base result.
			bool isSubClassClickable = (LinkedDialogComponentNameSelector == null || LinkedDialogComponentNameSelector.HasNoErrors);
			return isSubClassClickable && isSuperClassClickable;
		}

		/// <summary>
		/// Only these component types can be used as merge-field variables. Every other type is
		/// rejected.
		/// </summary>
		protected override bool IsRecognisedVariableTypeforMergeField(CompType compType)
		{
			// Example: numberVarType returns true. Any CompType value not listed in a case falls
			// through to false.
			switch (compType)
			{
				case CompType.textVarType:
				case CompType.numberVarType:
				case CompType.dateVarType:
				case CompType.trueFalseVarType:
					return true;
				default:
					return false;
			}
		}
	}
}

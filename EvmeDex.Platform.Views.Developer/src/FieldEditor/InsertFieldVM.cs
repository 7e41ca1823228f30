/*
 * View model for inserting an insert-template field into the edited template, or updating an
 * existing one. It keeps the keep-header and keep-footer properties and a template selector, and
 * when the selector or the template selection changes it refreshes the insert command's enabled
 * state and the flags that depend on them. An insert may first create a template from the current
 * selection, then builds a new InsertTemplateField from the decision tree inside an undo group.
 * Edits to an existing field go through PersistField, not Update.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Prism.Events;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using CL = EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources.FieldEditorLocResources;

// ReSharper disable once CheckNamespace
namespace EvmeDex.Platform.Views.Developer.FieldEditor
{
	public class InsertFieldVM : InsertFieldVMBase
	{
		static InsertFieldVM()
		{
			// A getter-only static property can only be assigned here in the static constructor.
			ParentFieldType = TopFieldType.SharedContent;
		}

		private ITemplateSelectorVM _templateSelector;

		private IFieldProperty<bool> _keepHeader;
		private IFieldProperty<bool> _keepFooter;
		
		public InsertFieldVM(IFieldProperty<bool> keepHeader, IFieldProperty<bool> keepFooter, ITemplateSelectorVM templateSelector,
		                     IInstructionInserter instructionInserter, IFieldEditorTemplateModel tplModel, IFieldCreator fieldCreator,
		                     IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM, ISelectionMonitor selectionMonitor, IUserNotification exceptionNotification, IEventAggregator eventAggregator)
			: base(instructionInserter, tplModel, fieldCreator, advancedCommonFieldPropsVM, selectionMonitor, exceptionNotification, eventAggregator)
		{
			if (keepFooter == null)
				throw new ArgumentNullException("keepFooter");
			if (keepHeader == null)
				throw new ArgumentNullException("keepHeader");
			if (templateSelector == null)
				throw new ArgumentNullException("templateSelector");

			_keepHeader = keepHeader;
			_keepFooter = keepFooter;
			
			_templateSelector = templateSelector;
			// Changes to the selector's validity or creatability drive the insert command and the
			// replace warning.
			_templateSelector.PropertyChanged += TemplateSelectorPropertyChanged;

			_tplModel.SelectionChanged += _tplModel_SelectionChanged;

			// Either flag changing its resolved value re-evaluates the advanced-mode lock,
			// matching AdvancedPropertiesAreDefault below.
			KeepHeader.AddResolvedChoiceChangedHandler((o, e) => UpdateAdvancedModeLockedOn());
			KeepFooter.AddResolvedChoiceChangedHandler((o, e) => UpdateAdvancedModeLockedOn());
		}

		public IFieldProperty<bool> KeepHeader
		{ get { return _keepHeader; } }

		public IFieldProperty<bool> KeepFooter
		{ get { return _keepFooter; } }

		public static TopFieldType ParentFieldType { get; }

		public ITemplateSelectorVM TemplateSelector
		{
			get { return _templateSelector; }
		}

		public override bool IsNewFieldAllowed
		{
			// Inserting is allowed if an existing valid template is chosen or one can be created
			// from the selection.
			get { return _templateSelector.IsValidTemplate || _templateSelector.CanCreateTemplate; }
		}

		public bool IsKeepHeaderFooterAllowed
		{
			get { return _tplModel.IsSelectionInMainStory; }
		}

		public bool IsReplaceWarningVisible
		{
			get
			{
				// Shows only for a non-empty selection outside any field when an existing template
				// would be inserted rather than created. For example, with text selected and a
				// valid template chosen, it is true; if CanCreateTemplate is also true, it is
				// false.
				return !_selectionMonitor.IsSelectionInField && !_selectionMonitor.IsSelectionEmpty &&
						_templateSelector.IsValidTemplate && !_templateSelector.CanCreateTemplate;
			}
		}

		protected override async Task ExecuteInsert()
		{
			if (TemplateSelector.CanCreateTemplate)
			{
				// Template creation runs before the undo group opens, so it is not part of that
				// group.
				await TemplateSelector.CreateTemplateAsync(_selectionMonitor.SelectionStart, _selectionMonitor.SelectionEnd);
			}
			_tplModel.BeginUndoGroup("Insert INSERT block.");
			try
			{
				Field field = new InsertTemplateField(_tplModel.NewFieldId());
				// The decision tree is written into the field before the field is inserted.
				_fieldCreator.SaveDecisionTreeToField(field);
				// Make the inserted field the new selection (puts the field selection in a field)
				_tplModel.BeginProgSelChange();
				try
				{
					_instructionInserter.InsertMergeTemplateField(field);
				}
				finally
				{
					// The finally blocks close the selection change and the undo group even if
					// saving or inserting throws.
					_tplModel.EndProgSelChange();
				}
			}
			finally
			{
				_tplModel.EndUndoGroup();
			}
		}

		protected override bool AdvancedPropertiesAreDefault()
		{
			if (!base.AdvancedPropertiesAreDefault())
				return false;

			// Defaults only when the base defaults hold and both flags resolve to false.
			return !KeepHeader.ResolvedChoice && !KeepFooter.ResolvedChoice;
		}

		public override void Update()
		{
			// Don't do anything. We don't want to overwrite saved data which is done by PersistField below. 
		}

		public override void PersistField(Field field)
		{
			try
			{
				_tplModel.BeginUndoGroup("Update EvmeDex Insert field.");
				// A field that is not an insert field is swapped for a new one built from the
				// decision tree; an insert field is updated in place and its text refreshed.
				if (!(field is InsertTemplateField))
				{
					var newInsert = _fieldCreator.CreateEmptyField(_tplModel.NewFieldId());
					_fieldCreator.SaveDecisionTreeToField(newInsert);
					_tplModel.ReplaceField(field, newInsert);
				}
				else
				{
					_fieldCreator.SaveDecisionTreeToField(field);
					_tplModel.UpdateFieldText(field);
				}
			}
			catch(Exception ex)
			{
				// Errors are reported to the user instead of being propagated, and the finally
				// block still closes the undo group.
				_userNotification.RaiseNotificationRequestOfException(ex);
			}
			finally
			{
				_tplModel.EndUndoGroup();
			}
		}

		private void TemplateSelectorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these two names affect IsNewFieldAllowed and IsReplaceWarningVisible;
			// InsertCommand may still be null, hence the check.
			if (e.PropertyName == "IsValidTemplate" || e.PropertyName == "CanCreateTemplate")
			{
				if (InsertCommand != null)
				{
					InsertCommand.RaiseCanExecuteChanged();
				}
				// Raise changed for dependent properties
				RaisePropertyChanged("IsReplaceWarningVisible");
			}
		}

		private void _tplModel_SelectionChanged(object sender, EventArgs e)
		{
			// Both flags read selection state, so every selection change must re-notify them.
			RaisePropertyChanged("IsKeepHeaderFooterAllowed");
			RaisePropertyChanged("IsReplaceWarningVisible");
		}
	}
}

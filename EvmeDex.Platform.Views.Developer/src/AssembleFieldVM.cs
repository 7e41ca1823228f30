/*
 * Drives the Assemble field editor: a template selector picks or creates the template to assemble,
 * and the view model inserts a new Assemble field or saves edits to an existing one. Create builds
 * the TemplateSelectorVM over a TemplateSelectorModel for the workspace folder and the allowed
 * file types. The constructor listens to the selector's PropertyChanged so the insert command
 * follows IsValidTemplate and CanCreateTemplate, and to selection changes for insert visibility.
 * An insert may first create the template, then adds the field inside an undo group and a
 * programmatic selection change.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Prism.Events;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// ViewModel for Assemble field editor.
	/// </summary>
    public class AssembleFieldVM : AdvancedFieldEditorLeafVM
    {
        private IFieldCreator _fieldCreator;
    	private readonly IInstructionInserter _instructionInserter;

        private IFieldEditorTemplateModel _tplModel;

        public static TopFieldType ParentFieldType { get; } = TopFieldType.Assemble;

        #region Factory

        /// <summary>
        /// Builds the editor with a template selector over the templates of the workspace folder
        /// that may be assembled from this template.
        /// </summary>
        public static AssembleFieldVM Create(string workspaceFolderPath, IFieldProperty<bool> suppressInterview, IFieldProperty<string> fileName,
            IFieldEditorTemplateModel tplModel, ITemplateTranslationService templateTranslationService, FileType[] allowedTemplateTypes,
            IInstructionInserter instructionInserter, IFieldCreator fieldCreator, IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM,
            IEventAggregator eventAggregator, ISelectionMonitor selectionMonitor, IUserNotification exceptionNotification, IFieldProperty<bool> keepRepeatContext)
        {
            // The selector is bound to the fileName property and the selection monitor, while
            // suppressInterview and keepRepeatContext pass straight to the constructor and are
            // exposed unchanged.
            var templateSelector = new TemplateSelectorVM(new TemplateSelectorModel(templateTranslationService, workspaceFolderPath, allowedTemplateTypes),
                eventAggregator, fileName, selectionMonitor);
            return new AssembleFieldVM(suppressInterview, templateSelector, instructionInserter, tplModel, fieldCreator, advancedCommonFieldPropsVM,
                selectionMonitor, exceptionNotification, keepRepeatContext, eventAggregator);
        }

        #endregion

        #region Constructors

        public AssembleFieldVM(IFieldProperty<bool> suppressInterview, ITemplateSelectorVM templateSelector,
			IInstructionInserter instructionInserter, IFieldEditorTemplateModel tplModel,
			IFieldCreator fieldCreator, IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM, 
			ISelectionMonitor selectionMonitor, IUserNotification exceptionNotification, IFieldProperty<bool> keepRepeatContext, IEventAggregator eventAggregator) : 
			base(advancedCommonFieldPropsVM, exceptionNotification, eventAggregator)
        {
            // Check inputs.
			if (suppressInterview == null)
            {
                throw new ArgumentNullException("suppressInterview");
            }

			if (templateSelector == null)
            {
				throw new ArgumentNullException("templateSelector");
            }

			if (instructionInserter == null)
			{
				throw new ArgumentNullException("instructionInserter");
			}

			if (tplModel == null)
			{
				throw new ArgumentNullException("tplModel");
			}

			if(fieldCreator == null)
			{
				throw new ArgumentNullException("fieldCreator");
			}

			if(selectionMonitor == null)
			{
				throw new ArgumentNullException("selectionMonitor");
			}

			if (keepRepeatContext == null)
            {
                throw new ArgumentNullException("keepRepeatContext");
            }

			SuppressInterview = suppressInterview;
			KeepRepeatContext = keepRepeatContext;
            TemplateSelector = templateSelector;
			// Subscribed so the insert command's state can follow the selector's validity.
			TemplateSelector.PropertyChanged += TemplateSelectorPropertyChanged;
			_instructionInserter = instructionInserter;
            _tplModel = tplModel;
			SelectionMonitor = selectionMonitor;
			_fieldCreator = fieldCreator;

			// A named handler re-announces IsInsertVisible whenever the selection moves into or
			// out of a field.
			SelectionMonitor.IsSelectionInFieldChanged += selectionMonitor_IsSelectionInFieldChanged;
		}
		#endregion Constructors.

		#region Private methods

		private void TemplateSelectorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these two properties feed IsNewFieldAllowed, so other changes leave the command
			// alone.
			if (e.PropertyName == "IsValidTemplate" || e.PropertyName == "CanCreateTemplate")
			{
				if (InsertCommand != null)
				{
					InsertCommand.RaiseCanExecuteChanged();
				}
			}
		}

		private void selectionMonitor_IsSelectionInFieldChanged(object sender, EventArgs e)
		{
			RaisePropertyChanged("IsInsertVisible");
		}
		#endregion Private methods.

		#region IComponentlessFieldTypeVM implementation

		public ITemplateSelectorVM TemplateSelector { get; }

		public ISelectionMonitor SelectionMonitor { get; }
		
		public bool IsNewFieldAllowed
		{
			get
			{
				// Allowed when the chosen template is valid or can still be created, since
				// ExecuteInsert creates it first.
				return TemplateSelector.IsValidTemplate || TemplateSelector.CanCreateTemplate;
			}
		}

		/// <summary>
		/// Insert the Assemble field into the template, creating the template first when it can be created.
		/// </summary>
		protected override async Task ExecuteInsert()
		{
			// The template is created before the undo group opens, so its creation is not part of
			// the insert's undo; it receives the current selection start and end.
			if (TemplateSelector.CanCreateTemplate)
			{
				await TemplateSelector.CreateTemplateAsync(SelectionMonitor.SelectionStart, SelectionMonitor.SelectionEnd);
			}

			// Same sequence as the ASK insert: new field id, decision tree saved, then insertion
			// inside a programmatic selection change, with each pair closed in a finally.
			_tplModel.BeginUndoGroup("Insert Assemble Instruction.");
			try
			{
				Field field = _fieldCreator.CreateEmptyField(_tplModel.NewFieldId());
				_fieldCreator.SaveDecisionTreeToField(field);

				_tplModel.BeginProgSelChange();

				try
				{
                    _instructionInserter.InsertField(field);
				}
				finally
				{
					_tplModel.EndProgSelChange();
				}
			}
			finally
			{
				_tplModel.EndUndoGroup();
			}
		}
        #endregion IComponentlessFieldTypeVM implementation.

        #region IFieldPropIntf implementation
       
        public IFieldProperty<bool> SuppressInterview { get; }

		public IFieldProperty<bool> KeepRepeatContext { get; }

        public bool IsInsertVisible
        {
            get { return !SelectionMonitor.IsSelectionInField; }
        }

        public override void Update()
        {
        }

        #endregion IFieldPropIntf.

        protected override bool CanExecuteInsert()
        {
            // No pending-validation check here; the enabled state comes only from the template
            // selector.
            return IsNewFieldAllowed;
        }

        #region IFieldVM implementation
       
		public override void PersistField(Field field)
        {
            try
            {
                // Opened inside the try, so a failure anywhere here, including starting the group,
                // is reported to the user and the group is still ended.
                _tplModel.BeginUndoGroup("Update EvmeDex Assemble field.");

                _fieldCreator.SaveDecisionTreeToField(field);

                // Saves the decision tree first, then refreshes the field's text in the template
                // from it.
                _tplModel.UpdateFieldText(field);
            }
            catch (Exception exc)
            {
                _userNotification.RaiseNotificationRequestOfException(exc);
            }
            finally
            {
                _tplModel.EndUndoGroup();
            }
        }
       #endregion IFieldVM.
	}
}

/*
 * Base view model for editors that insert a field, holding the services its subclasses use and
 * tying insert availability to the selection. Subclasses supply ExecuteInsert and
 * IsNewFieldAllowed. The insert command's can-execute reads IsNewFieldAllowed, while two
 * visibility properties follow the selection monitor, whose change event re-raises both of them.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Events;
using System;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    public abstract class InsertFieldVMBase : AdvancedFieldEditorLeafVM
    {
        protected IFieldCreator _fieldCreator;
        protected ISelectionMonitor _selectionMonitor;
        protected IInstructionInserter _instructionInserter;
        protected IFieldEditorTemplateModel _tplModel;

        /// <summary>
        /// Redeclared abstract so each concrete insert editor must supply its own insert action.
        /// </summary>
        protected abstract override Task ExecuteInsert();

        public InsertFieldVMBase(IInstructionInserter instructionInserter, IFieldEditorTemplateModel tplModel, IFieldCreator fieldCreator, IAdvancedCommonFieldPropsVM advancedCommonFieldPropsVM, ISelectionMonitor selectionMonitor, IUserNotification exceptionNotification, IEventAggregator eventAggregator)
            : base(advancedCommonFieldPropsVM, exceptionNotification, eventAggregator)
        {
            // These four services are checked here and stored below; the remaining arguments go to
            // the base constructor without checks in this class.
            if (instructionInserter == null)
                throw new ArgumentNullException("instructionInserter");

            if (tplModel == null)
                throw new ArgumentNullException("tplModel");

            if (fieldCreator == null)
                throw new ArgumentNullException("fieldCreator");

            if (selectionMonitor == null)
                throw new ArgumentNullException("selectionMonitor");

            _instructionInserter = instructionInserter;
            _tplModel = tplModel;
            _selectionMonitor = selectionMonitor;
            _fieldCreator = fieldCreator;

            _selectionMonitor.IsSelectionInFieldChanged += selectionMonitor_IsSelectionInFieldChanged;
        }

        public abstract bool IsNewFieldAllowed { get; }

        protected override bool CanExecuteInsert()
        {
            return IsNewFieldAllowed;
        }

        /// <summary>
        /// Insert shows only outside a field and the field type indicator only inside one, so
        /// exactly one of the two is visible at any time.
        /// </summary>
        public bool IsInsertVisible
        {
            get
            {
                return !_selectionMonitor.IsSelectionInField;
            }

        }

        public bool IsFieldTypeIndicatorVisible
        {
            get
            {
                return _selectionMonitor.IsSelectionInField;
            }
        }

        private void selectionMonitor_IsSelectionInFieldChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsInsertVisible));
            RaisePropertyChanged(nameof(IsFieldTypeIndicatorVisible));
        }
    }
}

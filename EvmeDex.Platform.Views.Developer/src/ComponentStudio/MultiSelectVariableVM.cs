/*
 * Adapts a multi-select variable for the component editor on top of the shared selection-variable
 * view model. It exposes the variable's none-of-the-above flag and display style, plus three
 * boolean views of the style, each true only for its matching style. Style writes go through
 * MSStyle inside an undo group. When the component reports a change to Style,
 * component_PropertyChanged re-raises MSStyle and all three booleans so bound views stay in step.
 * Option source key types are widened to list forms, and focus requests for the flag or the style
 * are routed to the options tab.
 */
using System.ComponentModel;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class MultiSelectVariableVM : SelectionVariableVM
    {
        public MultiSelectVariableVM(MultiSelectVariable component, IDialogService dialogService, IMergeTextService mergeTextService,
            IAdvancedMergeFieldService advancedMergeFieldService, IComponentManagementService componentManagementService,
            IEventAggregator eventAggregator, IComponentRepositoryContext context, IComponentTranslationService componentTranslationService,
            ITestBrowserService testBrowserService, ISchedulerProvider schedulerProvider, bool isNewComponent, bool isModal)
            : base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator,
                context, componentTranslationService, testBrowserService, schedulerProvider, isNewComponent, isModal)
        {
        }
        /// <summary>
        /// Reads and writes straight through to the component; this property raises no change
        /// notification of its own.
        /// </summary>
        public bool NoneOfTheAboveAllowed
        {
            get
            {
                return ((MultiSelectVariable) Component).NoneOfTheAboveAllowed;
            }
            set
            {
                ((MultiSelectVariable) Component).NoneOfTheAboveAllowed = value;
            }
        }

        protected override CompMask GetVariableFormatCompMask()
        {
            return CompMask.M_TEXT_FORMAT;
        }

        /// <summary>
        /// Widens the base key type to its list form, e.g. Number becomes NumberList and Text
        /// becomes TextList; any type other than TrueFalse, Date, Number or Text is returned
        /// unchanged.
        /// </summary>
        public override ValType OptionSourceKeyType
        {
            get
            {
                ValType keyVT = base.OptionSourceKeyType;
                switch (keyVT)
                {
                    case ValType.TrueFalse:
                        return ValType.TrueFalseList;
                    case ValType.Date:
                        return ValType.DateList;
                    case ValType.Number:
                        return ValType.NumberList;
                    case ValType.Text:
                        return ValType.TextList;
                    default:
                        return keyVT;
                }
            }
        }

        public override string DefaultFormatLabel
        {
            get
            {
                return s_resourceAccessor.GetLocalizedString("DefaultListFormat");
            }
        }

        public MultiSelectStyle MSStyle
        {
            get
            {
                return (SelectionVariable as MultiSelectVariable).Style;
            }
            set
            {
                // The undo group records the style assignment as one undoable step.
                using (SelectionVariable.UndoGroup(null))
                {
                    (SelectionVariable as MultiSelectVariable).Style = value;
                    RaisePropertyChanged(nameof(SelectionVariable));
                }
            }
        }

        public bool IsMSStyleCheckboxes
        {
            get
            {
                return GetIsMSStyleCheckboxes;
            }
            set
            {
                // Only a true write that picks a different style has an effect; writing false, or
                // true for the style already in use, leaves the variable unchanged, so a style is
                // changed only by selecting another one.
                if (value == true && GetIsMSStyleCheckboxes == false)
                {
                    MSStyle = MultiSelectStyle.Checkboxes;
                }
            }
        }
        private bool GetIsMSStyleCheckboxes
        {
            get
            {
                // The type test runs first because MSStyle casts with 'as' and would dereference
                // null for a variable that is not a MultiSelectVariable; such a variable reads
                // false for all three style flags.
                return SelectionVariable is MultiSelectVariable && MSStyle == MultiSelectStyle.Checkboxes;
            }
        }

        public bool IsMSStyleCheckboxGrid
        {
            get
            {
                return GetIsMSStyleCheckboxGrid();
            }
            set
            {
                if (value == true && GetIsMSStyleCheckboxGrid() == false)
                {
                    MSStyle = MultiSelectStyle.CheckboxGrid;
                }
            }
        }
        private bool GetIsMSStyleCheckboxGrid()
        {
            return SelectionVariable is MultiSelectVariable && MSStyle == MultiSelectStyle.CheckboxGrid;
        }

        public bool IsMSStyleMultipleSelList
        {
            get
            {
                return GetIsMSStyleMultipleSelList;
            }
            set
            {
                if (value == true && GetIsMSStyleMultipleSelList == false)
                {
                    MSStyle = MultiSelectStyle.MultipleSelList;
                }
            }
        }
        private bool GetIsMSStyleMultipleSelList
        {
            get
            {
                return SelectionVariable is MultiSelectVariable && MSStyle == MultiSelectStyle.MultipleSelList;
            }
        }

        /// <summary>
        /// All three style flags depend only on Style, so a Style change re-announces them with
        /// MSStyle before the base handling runs.
        /// </summary>
        protected override void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Style")
            {
                RaisePropertyChanged("MSStyle");
                RaisePropertyChanged("IsMSStyleCheckboxes");
                RaisePropertyChanged("IsMSStyleCheckboxGrid");
                RaisePropertyChanged("IsMSStyleMultipleSelList");
            }
            base.component_PropertyChanged(sender, e);
        }

        /// <summary>
        /// Both NoneOfTheAboveAllowed and Style open the options tab. Style is further redirected
        /// to the flag of the current style, e.g. a CheckboxGrid variable focuses
        /// IsMSStyleCheckboxGrid. Other names pass through with the caller's tag.
        /// </summary>
        public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
        {
            switch (propertyName)
            {
                case "NoneOfTheAboveAllowed":
                    tag = ExpanderTag.OptionsTab;
                    break;

                case "Style":
                    tag = ExpanderTag.OptionsTab;
                    // For a variable that is not a MultiSelectVariable, or a style outside the
                    // three listed, the name stays "Style".
                    if (SelectionVariable is MultiSelectVariable)
                    {
                        switch (MSStyle)
                        {
                            case MultiSelectStyle.Checkboxes:
                                propertyName = "IsMSStyleCheckboxes";
                                break;

                            case MultiSelectStyle.CheckboxGrid:
                                propertyName = "IsMSStyleCheckboxGrid";
                                break;

                            case MultiSelectStyle.MultipleSelList:
                                propertyName = "IsMSStyleMultipleSelList";
                                break;
                        }
                    }
                    break;
            }

            return base.SetFocusedProperty(propertyName, focusData, tag);
        }
    }
}

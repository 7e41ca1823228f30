/*
 * Edits a single-select variable and presents its Style as four boolean flags. Each flag compares
 * SSStyle with a different value, so at most one is true, which suits radio-button bindings. A
 * flag's setter writes SSStyle inside an undo group, and only when set true to a style that is not
 * already current. When the component reports a Style change, SSStyle and all four flags are
 * re-raised. Focus requests for Style are moved to the Display tab and to the flag for the current
 * style. The format mask is chosen by ComponentHelper from the variable.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer.Common;
using System.ComponentModel;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class SingleSelectVariableVM : SelectionVariableVM
    {
        public SingleSelectVariableVM(SingleSelectVariable component, IDialogService dialogService, IMergeTextService mergeTextService,
            IAdvancedMergeFieldService advancedMergeFieldService, IComponentManagementService componentManagementService,
            IEventAggregator eventAggregator, IComponentRepositoryContext context, IComponentTranslationService componentTranslationService,
            ITestBrowserService testBrowserService, ISchedulerProvider schedulerProvider, bool isNewComponent, bool isModal)
            : base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator,
                context, componentTranslationService, testBrowserService, schedulerProvider, isNewComponent, isModal)
        {
        }
        /// <summary>
        /// Picks the format component mask from the answer value type (see
        /// ComponentHelper.GetSingleSelectFormatCompMask).
        /// </summary>
        protected override CompMask GetVariableFormatCompMask()
        {
            return ComponentHelper.GetSingleSelectFormatCompMask(Variable as SingleSelectVariable);
        }

        public SingleSelectStyle SSStyle
        {
            // The as-cast yields null, and this getter throws, if SelectionVariable is not a
            // SingleSelectVariable. The Is* getters test the type before reading it.
            get { return (SelectionVariable as SingleSelectVariable).Style; }

            set
            {
                // The assignment happens inside the UndoGroup scope, which is disposed when the
                // block exits, even if the assignment throws.
                using (SelectionVariable.UndoGroup())
                {
                    (SelectionVariable as SingleSelectVariable).Style = value;
                    // Only SelectionVariable is raised here. Notifications for SSStyle and the
                    // flags come from component_PropertyChanged when the component reports a Style
                    // change.
                    RaisePropertyChanged(nameof(SelectionVariable));
                }
            }
        }

        public bool IsSSStyleRadioButtons
        {
            get { return GetIsSSStyleRadioButtons(); }

            set
            {
                // False is ignored, because turning one flag off cannot say which style to pick;
                // the style switches only when a flag is set true. A true that matches the current
                // style does nothing, so no undo group is opened.
                if (value && !GetIsSSStyleRadioButtons())
                    SSStyle = SingleSelectStyle.RadioButtons;
            }
        }

        private bool GetIsSSStyleRadioButtons()
        {
            // The type test comes first, so a variable of another type gives false instead of
            // throwing inside SSStyle.
            return SelectionVariable is SingleSelectVariable && SSStyle == SingleSelectStyle.RadioButtons;
        }

        public bool IsSSStyleRadioButtonGrid
        {
            get { return GetIsSSStyleRadioButtonGrid(); }

            set
            {
                if (value && !GetIsSSStyleRadioButtonGrid())
                    SSStyle = SingleSelectStyle.RadioButtonGrid;
            }
        }

        private bool GetIsSSStyleRadioButtonGrid()
        {
            return SelectionVariable is SingleSelectVariable && SSStyle == SingleSelectStyle.RadioButtonGrid;
        }

        public bool IsSSStyleSingleSelList
        {
            get { return GetIsSSStyleSingleSelList(); }

            set
            {
                if (value && !GetIsSSStyleSingleSelList())
                    SSStyle = SingleSelectStyle.SingleSelList;
            }
        }

        private bool GetIsSSStyleSingleSelList()
        {
            return SelectionVariable is SingleSelectVariable && SSStyle == SingleSelectStyle.SingleSelList;
        }

        public bool IsSSStyleCombobox
        {
            get { return GetIsSSStyleCombobox(); }

            set
            {
                if (value && !GetIsSSStyleCombobox())
                    SSStyle = SingleSelectStyle.Combobox;
            }
        }

        private bool GetIsSSStyleCombobox()
        {
            return SelectionVariable is SingleSelectVariable && SSStyle == SingleSelectStyle.Combobox;
        }

        protected override void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Style change re-raises the five style-dependent properties, so every flag
            // binding re-reads. Other property names go straight to the base handler.
            if (e.PropertyName == nameof(SingleSelectVariable.Style))
            {
                RaisePropertyChanged(nameof(SSStyle));
                RaisePropertyChanged(nameof(IsSSStyleRadioButtons));
                RaisePropertyChanged(nameof(IsSSStyleRadioButtonGrid));
                RaisePropertyChanged(nameof(IsSSStyleSingleSelList));
                RaisePropertyChanged(nameof(IsSSStyleCombobox));
            }

            // The base handler runs for every change, Style included.
            base.component_PropertyChanged(sender, e);
        }

        /// <summary>
        /// Focus on Style is sent to the Display panel and retargeted to the flag for the current
        /// style; an unlisted style keeps the name "Style".
        /// </summary>
        public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
        {
            if (propertyName == nameof(SingleSelectVariable.Style))
            {
                // The caller's tag is replaced even when the variable is not a
                // SingleSelectVariable and the name therefore stays unchanged.
                tag = ExpanderTag.DisplayTab;
                if ((SelectionVariable is SingleSelectVariable) == true)
                {
                    // Example: with SSStyle set to RadioButtonGrid, focus on Style reaches the
                    // base as IsSSStyleRadioButtonGrid with the DisplayTab tag.
                    switch (SSStyle)
                    {
                        case SingleSelectStyle.RadioButtons:
                            propertyName = nameof(IsSSStyleRadioButtons);
                            break;

                        case SingleSelectStyle.SingleSelList:
                            propertyName = nameof(IsSSStyleSingleSelList);
                            break;

                        case SingleSelectStyle.Combobox:
                            propertyName = nameof(IsSSStyleCombobox);
                            break;

                        case SingleSelectStyle.RadioButtonGrid:
                            propertyName = nameof(IsSSStyleRadioButtonGrid);
                            break;
                    }
                }
            }

            // Any other property name reaches the base unchanged, with the caller's tag.
            return base.SetFocusedProperty(propertyName, focusData, tag);
        }
    }
}

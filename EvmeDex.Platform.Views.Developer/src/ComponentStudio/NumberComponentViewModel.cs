/*
 * Edits a numeric variable component by wrapping the NumberVariable's Min, Max and DecimalPlaces.
 * Bounds are rounded to the configured number of decimals whenever they or the decimal count
 * change. Model property names are mapped to view model names, both for change notifications and
 * for focusing a field on the display tab. The width options write FieldWidth and FieldWidthValue
 * together inside one undo group. Both the constructor and UpdateComponentAsync reject a component
 * that is not a NumberVariable.
 */
using System;
using System.Threading.Tasks;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.Views.Developer.Common;
using Prism.Events;
using MvvmValidation;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class NumberComponentViewModel : VariableComponentViewModel
    {
        public NumberComponentViewModel(Component component,
            IDialogService dialogService,
            IMergeTextService mergeTextService,
            IAdvancedMergeFieldService advancedMergeFieldService,
            IComponentManagementService componentManagementService,
            IEventAggregator eventAggregator,
            IComponentRepositoryContext context,
            IComponentTranslationService componentTranslationService,
            ITestBrowserService testBrowserService,
            ISchedulerProvider schedulerProvider,
            bool isModal) : base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal)
        {
            // Rejecting other types here means the NumberVariable cast below does not yield null
            // for the constructed component.
            if (!(component is NumberVariable))
            {
                throw new ArgumentOutOfRangeException("component");
            }
        }

        public NumberVariable NumberVariable
        {
            get
            {
                return (this.Component as NumberVariable);
            }
        }

        public ValType VariableAnswerType
        {
            get
            {
                return this.NumberVariable.ValType;
            }
        }

        public double Minimum
        {
            get { return NumberVariable.Min; }
            set
            {
                // For example, with DecimalPlaces 2, entering 3.14159 stores 3.14. If the rounded
                // value equals the current Min, nothing is written and no change is raised.
                // Math.Round throws if DecimalPlaces is below 0 or above 15.
                double fixedValue = Math.Round(value, NumberVariable.DecimalPlaces);
                if (fixedValue != NumberVariable.Min)
                {
                    NumberVariable.Min = fixedValue;
                }
            }
        }

        public double Maximum
        {
            get { return NumberVariable.Max; }
            set
            {
                // Rounded the same way as Minimum. Note that Min and Max are not compared against
                // each other here.
                double fixedValue = Math.Round(value, NumberVariable.DecimalPlaces);
                if (fixedValue != NumberVariable.Max)
                {
                    NumberVariable.Max = fixedValue;
                }
            }
        }

        public int DecimalPlaces
        {
            get { return NumberVariable.DecimalPlaces; }
            set
            {
                if (value != NumberVariable.DecimalPlaces)
                {
                    // DecimalPlaces must be stored first, because the two lines below read it to
                    // re-round the bounds. For example, Min 1.257 becomes 1.26 at two places.
                    // Reducing the places loses digits that a later increase does not restore.
                    NumberVariable.DecimalPlaces = value;
                    // adjust min and max
                    NumberVariable.Min = Math.Round(NumberVariable.Min, NumberVariable.DecimalPlaces);
                    NumberVariable.Max = Math.Round(NumberVariable.Max, NumberVariable.DecimalPlaces);
                }
            }
        }

        public override bool IsRegDialogWidthAutomatic
        {
            get => base.IsRegDialogWidthAutomatic;

            set
            {
                // Only a true value acts on the model; setting false leaves the width unchanged.
                // The width kind and its value share one undo group, so a single undo restores
                // both.
                if (value && Variable.FieldWidth != FieldWidth.Calculated)
                {
                    using (Variable.UndoGroup())
                    {
                        Variable.FieldWidth = FieldWidth.Calculated;
                        Variable.FieldWidthValue = 0;
                    }
                }
            }
        }

        public override bool IsRegDialogWidthFull
        {
            get => base.IsRegDialogWidthFull;

            set
            {
                if (value && Variable.FieldWidth != FieldWidth.Full)
                {
                    using (Variable.UndoGroup())
                    {
                        Variable.FieldWidth = FieldWidth.Full;
                        // Full width is stored with a FieldWidthValue of -1, whereas calculated
                        // width uses 0.
                        Variable.FieldWidthValue = -1;
                    }
                }
            }
        }

        public override async Task UpdateComponentAsync()
        {
            if (!(Component is NumberVariable))
            {
                throw new ArgumentOutOfRangeException();
            }

            // The base update runs only after the type check has passed.
            await base.UpdateComponentAsync();
        }

        /// <summary>
        /// Translates component property names into the view model paths bound on the display tab.
        /// For example, "Min" becomes "Minimum" and CurrencySymbol is bound through Component.
        /// Names that are not listed pass through with the caller's tag unchanged.
        /// </summary>
        public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
        {
            switch (propertyName)
            {
                case "DecimalPlaces":
                    tag = ExpanderTag.DisplayTab;
                    propertyName = "DecimalPlaces";
                    break;
                case "CurrencySymbol":
                    tag = ExpanderTag.DisplayTab;
                    propertyName = "Component.CurrencySymbol";
                    break;
                case "Min":
                    tag = ExpanderTag.DisplayTab;
                    propertyName = "Minimum";
                    break;
                case "Max":
                    tag = ExpanderTag.DisplayTab;
                    propertyName = "Maximum";
                    break;
            }
            return base.SetFocusedProperty(propertyName, focusData, tag);
        }

        protected override bool GetIsRegDialogWidthAutomatic()
        {
            // For number components, the Default width counts as automatic.
            return Variable.FieldWidth == FieldWidth.Calculated || Variable.FieldWidth == FieldWidth.Default;
        }

        protected override void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Model changes to Min and Max are re-raised under the wrapper names Minimum and
            // Maximum. Every change, including these, still reaches the base handler.
            switch (e.PropertyName)
            {
                case "Min":
                    RaisePropertyChanged("Minimum");
                    break;
                case "Max":
                    RaisePropertyChanged("Maximum");
                    break;
                case "DecimalPlaces":
                    RaisePropertyChanged("DecimalPlaces");
                    break;
            }
            base.component_PropertyChanged(sender, e);
        }

        protected override CompMask GetVariableFormatCompMask()
        {
            // Selects the number format mask used when the variable's format choices are looked
            // up.
            return CompMask.M_NUMBER_FORMAT;
        }
    }
}

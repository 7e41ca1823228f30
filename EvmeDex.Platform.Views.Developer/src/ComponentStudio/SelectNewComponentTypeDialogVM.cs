/*
 * Collects a name and a type for a new component from an allowed set. The request object holds the
 * inputs and results, and ComponentName and ComponentType read and write straight through to it.
 * While Context is unset, the getters return empty or null and the setters do nothing. Validation
 * rules check the type against the allowed set, and the name against NameChecker and the request's
 * callback. Any change in their results refreshes the error properties and the OK command.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using MvvmValidation;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// Title is fixed at construction. The caller fills the other properties, and the view model
    /// writes the chosen ComponentName and ComponentType back into them.
    /// </summary>
    public class SelectNewComponentTypeInteractionRequest : RequestContextBase
    {
        public SelectNewComponentTypeInteractionRequest(string title)
        {
            Title = title;
        }

        public override string Title { get; }
        public ISet<CompType> AvailableComponentTypes { get; set; }
        public string ComponentName { get; set; }
        public CompType? ComponentType { get; set; }
        /// <summary>
        /// Returns an error message for a proposed name; a null or empty result means the name is
        /// accepted.
        /// </summary>
        public Func<string, string> IsNameValidAsComponentName { get; set; }
    }

    public class SelectNewComponentTypeViewModel : DialogViewModelBase<SelectNewComponentTypeInteractionRequest>
    {
        /// <summary>
        /// Static, so every instance shares one accessor for the localized error strings.
        /// </summary>
        protected static ResourceAccessor s_resourceAccessor = new ResourceAccessor(@"ComponentManagerViewResources");

        public SelectNewComponentTypeViewModel()
            : base()
        {
            // An unset type passes this rule, because a missing type is blocked by CanProceed
            // instead. Example: with A and B allowed and C chosen, the message is the localized
            // template filled with the display names of A and B joined by ", ".
            Validator.AddRule("ComponentType", () =>
            {
                if (ComponentType.HasValue)
                {
                    if (Context != null && !Context.AvailableComponentTypes.Contains(ComponentType.Value))
                    {
                        return RuleResult.Invalid(String.Format(s_resourceAccessor.GetLocalizedString("InvalidType_WrongType"), String.Join(", ", AvailableComponentTypes.Select(ct => ComponentDisplayInfo.CompTypeDataMap[ct].ItemName))));
                    }
                }
                return RuleResult.Valid();
            });

            // We don't let them enter invalid component names, but leave this here just in case.
            Validator.AddRule("ComponentName", () => !(String.IsNullOrEmpty(ComponentName) ||
                (NameChecker.IsValidName(ComponentName, out string errorMsg, NameKind.Component, false)))
                ? RuleResult.Invalid(errorMsg)
                : RuleResult.Valid()
            );
            
            // Second rule on the same property: an empty name passes, a missing callback passes,
            // and only a non-empty string from the callback fails.
            Validator.AddRule("ComponentName", () =>
            {
                if (!String.IsNullOrEmpty(ComponentName))
                {
                    if (Context?.IsNameValidAsComponentName != null)
                    {
                        var errorMsg = Context.IsNameValidAsComponentName(ComponentName);
                        if (!String.IsNullOrEmpty(errorMsg))
                        {
                            return RuleResult.Invalid(errorMsg);
                        }
                    }
                }
                return RuleResult.Valid();
            });

            // Any change in validation results re-announces the error properties and makes the OK
            // command re-evaluate whether it can run.
            Validator.ResultChanged += (sender, e) =>
            {
                RaisePropertyChanged("ErrorMessages");
                RaisePropertyChanged("HasErrors");

                OkCommand.RaiseCanExecuteChanged();
            };
        }

        public IEnumerable<CompType> AvailableComponentTypes => Context?.AvailableComponentTypes;

        public string ComponentName
        {
            get => Context?.ComponentName ?? string.Empty;
            set
            {
                // The value is sanitized before the comparison, so text that sanitizes to the
                // stored name changes nothing and raises no notification.
                var sanitizedComponentName = CmpUtil.GetSanitizedComponentName(value, false);
                if (Context != null && Context.ComponentName != sanitizedComponentName)
                {
                    Context.ComponentName = sanitizedComponentName;
                    RaisePropertyChanged("ComponentName");
                    Validator.Validate("ComponentName");
                    OkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool IsNameReadOnly => false;

        public CompType? ComponentType
        {
            get => Context?.ComponentType;
            set
            {
                if (Context != null && Context.ComponentType != value)
                {
                    Context.ComponentType = value;
                    RaisePropertyChanged("ComponentType");
                    Validator.Validate("ComponentType");
                    OkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public IEnumerable ErrorMessages => GetErrors(String.Empty);

        protected override bool CanProceed()
        {
            // Requires a non-empty name, a chosen type and no validation errors. For example, a
            // valid name with no type still blocks proceeding.
            return !(string.IsNullOrEmpty(ComponentName) || !ComponentType.HasValue || HasErrors);
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            // Validation is reset first so that results from an earlier opening do not linger;
            // then every bound property is re-announced for the new context.
            Validator.Reset();
            RaisePropertyChanged("AvailableComponentTypes");
            RaisePropertyChanged("ComponentName");
            RaisePropertyChanged("ComponentType");
            RaisePropertyChanged("IsNameReadOnly");
            OkCommand.RaiseCanExecuteChanged();
        }
    }
}

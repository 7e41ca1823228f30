/*
 * Holds one component's pending rename for binding and validates it against the repository. The
 * constructor requires a component and a query service and starts the new name at the current
 * name. Every assigned name is sanitized first. A change re-announces the name along with the
 * clash, validity and error-message properties derived from it, and validity is simply an empty
 * error message.
 */
using System;
using System.Linq;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.LocalResources;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public sealed class RenameData : BindableBase
    {
        private IComponentQuery _componentQuery;
        private string _newName;

        public RenameData(IComponentDescriptor component, IComponentQuery componentQuery)
        {
            Component = component ?? throw new ArgumentNullException(nameof(component));
            NewName = component.Name;
            _componentQuery = componentQuery ?? throw new ArgumentNullException(nameof(componentQuery));
        }

        public IComponentDescriptor Component { get; }

        public string NewName
        {
            get
            {
                return _newName;
            }
            set
            {
                var newName = CmpUtil.GetSanitizedComponentName(value, false);
                if (!newName.Equals(_newName, StringComparison.Ordinal))
                {
                    _newName = newName;
                    RaisePropertyChanged(nameof(NewName));
                    RaisePropertyChanged(nameof(HasNameClash));
                    RaisePropertyChanged(nameof(IsNewNameValid));
                    RaisePropertyChanged(nameof(NewNameErrorMessage));
                }
            }
        }

        public bool IsNewNameValid => string.IsNullOrEmpty(NewNameErrorMessage);

        public string NewNameErrorMessage
        {
            get
            {
                // Checks run in order and the first failure wins: empty after trimming, unchanged
                // from the current name, clash with an existing component, then the component
                // type's naming rules. Because the unchanged check comes first, keeping the
                // current name is reported as unchanged even if the query would also find it.
                var name = NewName?.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    return ComponentManagerViewResources.ComponentNameRequired;
                }
                else if (Component.Name == name)
                {
                    return string.Format(ComponentManagerViewResources.ComponentNameSameAsExisting, name);
                }
                else if (HasNameClash)
                {
                    return string.Format(ComponentManagerViewResources.ComponentNameClash, name);
                }
                else if (!EvmeDex.Platform.Components.Component.IsValidName(name, Component.Type, out var errorMessage))
                {
                    return errorMessage;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool HasNameClash
        {
            get
            {
                var pendingName = NewName.Trim();
                // Queries the repository on every read and counts only an exact, case-sensitive
                // name match, so a result that merely contains the name is not a clash.
                var first = _componentQuery.QueryComponents(pendingName, null).Items.FirstOrDefault(dd => dd.Name == pendingName);
                return first != null;
            }
        }
    }
}

/*
 * Extends the name picker into a field editor's component selector. It validates the chosen name,
 * raises validation and pending-state events, queues component actions that
 * PerformComponentActionsAsync carries out, and returns the Component through
 * CreateOrGetComponentAsync. INotifyPropertyChanged lets bound views follow its state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IFieldComponentNameSelector : IComponentNameSelector, INotifyPropertyChanged, IDisposable
	{
		Task<Component> CreateOrGetComponentAsync();
		bool HasPendingActions { get; }
		IEnumerable<ComponentActionItem> ComponentActions { get; }
		Task PerformComponentActionsAsync();
		bool HasValidName { get; }
		bool HasNoErrors { get; }
		/// <summary>
		/// The change arguments are optional; the default null allows validation with no collection
		/// change to report.
		/// </summary>
		bool Validate(ComponentCollectionChangedEventArgs args = null);
		void SetSuggestedName(string suggestedName);
		event ComponentSelectionValidationEvent OnComponentSelectionValidated;
		event System.EventHandler IsValidationPendingChanged;
		bool IsValidationPending { get; }
		ValType SelectedValueType { get; }
	}
}

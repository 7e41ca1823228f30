/*
 * Specialises the field component selector for linked dialogs. It adds events around component
 * modification and a method that takes another selector as its component-action antecedent.
 */
using System;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface ILinkedDialogComponentNameSelector : IFieldComponentNameSelector
	{
		void GetCurrentLinkedDialog();
		void OverrideComponentActionAntecedent(IFieldComponentNameSelector selector);
		event EventHandler ComponentModificationStarted;
		event EventHandler ComponentModificationCompleted;
	}
}

/*
 * Extends a component descriptor with the checkbox state of ICheckableListItem, sharing and
 * dialog-link flags, a dialog item type and an image URI; the linked status has its own awaitable
 * initializer.
 */
using System;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IComponentDescriptorEx : IComponentDescriptor, ICheckableListItem
	{
		bool IsLinkedToAnotherDialog { get; }
		bool IsShared { get; }
		DialogItemType DialogItemType { get; }
		Uri Image { get; }
		Task InitializeLinkedStatusAsync(bool scriptPanel);
	}
}

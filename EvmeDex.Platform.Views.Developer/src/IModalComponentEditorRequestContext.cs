#region

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common.Interfaces;
using Prism.Events;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// An interface for providing information to the <see cref="ModalVariableEditor"/> for the component
	/// editor to use in order to edit a component.
	/// </summary>
	public interface IModalComponentEditorRequestContext : IRequestContext
	{
		#region Properties
		/// <summary>
		/// The component the modal editor works on. The members below supply its repository,
		/// events, translation and test browsing services.
		/// </summary>
		Component Component { get; }
		IComponentRepositoryContext ComponentRepositoryContext { get; }
		IEventAggregator EventAggregator { get; }
		IComponentTranslationService ComponentTranslationService { get; }
		ITestBrowserService TestBrowserService { get; }

		#endregion
	}
}

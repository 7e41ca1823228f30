/*
 * Describes a component by name and type and finds it in the repository only when asked, instead
 * of holding the component. Access mode, collection mode and file path are read from that
 * repository on each get, so they follow its current state. The synchronous and async getters both
 * make the same FindComponent call.
 */
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class ComponentDescriptor : IComponentDescriptor
	{
		private IComponentRepository _componentRepository;

		/// <summary>
		/// ValueType defaults to UNKNOWN when not given.
		/// </summary>
		public ComponentDescriptor(IComponentRepository componentRepository, string name, CompType type, ValType valueType = ValType.Undefined)
		{
			_componentRepository = componentRepository;
			Name = name;
			Type = type;
			ValueType = valueType;
			// IsOverride starts false and changes only when a caller sets it.
			IsOverride = false;
		}

		public AccessMode AccessMode => _componentRepository.AccessMode;

		public ComponentCollectionMode ComponentCollectionMode => _componentRepository.ComponentCollectionMode;

		public string FilePath => _componentRepository.FilePath;

		public bool IsOverride { get; set; }

		public string Name { get; }

		public CompType Type { get; }

		public ValType ValueType { get; }

		/// <summary>
		/// Runs synchronously and wraps the result in a completed task.
		/// </summary>
		public Task<Component> GetComponentAsync(bool attachToCollection = true)
		{
			// attachToCollection is not used.
			return System.Threading.Tasks.Task.FromResult(_componentRepository.FindComponent(Name, Type));
		}

		public Component GetComponent(bool attachToCollection = true)
		{
			// Name and Type cannot change after construction, so every call repeats the same
			// lookup.
			return _componentRepository.FindComponent(Name, Type);
		}
	}
}

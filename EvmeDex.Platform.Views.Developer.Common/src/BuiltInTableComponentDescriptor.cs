/*
 * Describes a selection variable's built-in option table as a true/false table variable with an
 * empty name. Access mode, collection mode and file path come from the repository given at
 * construction. It never yields a component: both the plain and the async lookup give null.
 */
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class BuiltInTableComponentDescriptor : IComponentDescriptor
	{
		private SelectionVariable _variable;

		private IComponentRepository _repository;

		public BuiltInTableComponentDescriptor(IComponentRepository componentRepository, SelectionVariable parentComponent)
		{
			_variable = parentComponent;
			_repository = componentRepository;
		}

		/// <summary>
		/// ComponentHelper matches a variable's OptionSource against this name, and on a match uses
		/// the variable's BuiltIn source instead of looking up a component.
		/// </summary>
		public static string InternalName => "BUILTIN";

		public string Name => string.Empty;

		public CompType Type => CompType.tableVarType;

		public ValType ValueType => ValType.TrueFalse;

		public AccessMode AccessMode => _repository.AccessMode;

		public ComponentCollectionMode ComponentCollectionMode => _repository.ComponentCollectionMode;

		public bool IsOverride { get; set; }

		public string FilePath => _repository.FilePath;

		public Component GetComponent(bool attachToCollection = true)
		{
			return null;
		}

		/// <summary>
		/// Returns a completed task whose result is null.
		/// </summary>
		public Task<Component> GetComponentAsync(bool attachToCollection = true)
		{
			return Task.FromResult<Component>(null);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}

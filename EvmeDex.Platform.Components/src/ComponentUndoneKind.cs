/*
 * Names the kinds of undone component change: property edits, item list operations, component
 * property changes, and component additions and removals.
 */
namespace EvmeDex.Platform.Components
{
	public enum ComponentUndoneKind
	{
		Property = 0,
		ItemAdd = 1,
		ItemRemove = 2,
		ItemReplace = 3,
		ItemMove = 4,
		ItemReset = 5,
		ComponentSetProperty = 6,
		ComponentRemoveProperty = 7,
		AddComponent = 8,
		RemoveComponent = 9
	}
}

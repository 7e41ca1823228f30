using System;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// A component collection bound to files; FilePath is whichever of the primary or pointed-to
	/// path actually holds the definitions.
	/// </summary>
	public interface IComponentContext : IComponentCollection
	{
		/// <summary>
		/// Gets the path to the component collection file.
		/// </summary>
		string PrimaryFilePath { get; }
		/// <summary>
		/// Gets the path to the file where a 'component file pointer' was set.
		/// </summary>
		string PointedToFilePath { get; }
		/// <summary>
		/// Gets the *effective* path to the component collection file - the one selected to actually contain the component definitions.
		/// </summary>
		string FilePath { get; }
		/// <summary>
		/// Gets the timestamp of the component collection file, used for caching.
		/// </summary>
		DateTime? TimeStamp { get; }

		/// <summary>
		/// Gets the path of the component collection file that contains a given component.
		/// </summary>
		/// <param name="component">The component to query.</param>
		/// <returns>The file path.</returns>
		/// <remarks>
		/// <para><b>Note:</b> Shared Components, which were deprecated as of EvmeDex 11 are not supported and are ignored here.</para>
		/// </remarks>
		string GetFilePath(Component component);

		/// <summary>
		/// Gets the collection mode (primary, shared, or pointed-to) for the collection to which given component belongs.
		/// </summary>
		/// <param name="component">The component.</param>
		/// <returns>The collection mode.</returns>
		/// <remarks>
		/// <para><b>Note:</b> This method is not supported for <see cref="ComponentContext"/> , as Shared Components are not supported there.
		/// Instead, we only have Primary and PointedTo collection modes, neither of which have any special requirement of the Component
		/// that would necessitate calculating the collection mode.
		/// The method is thus provided only for possible future expansion of the supported collection modes.</para>
		/// </remarks>
		ComponentCollectionMode GetCollectionMode(Component component);

		/// <summary>
		/// If this object is a Pointed To collection, this method will return the object to which it was pointed, otherwise,
		/// it will return 'this'.
		/// </summary>
		/// <returns>The effective collection.</returns>
		ComponentCollection GetEffectiveCollection();
	}
}

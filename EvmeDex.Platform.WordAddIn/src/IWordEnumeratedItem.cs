namespace EvmeDex.Platform.WordAddIn {
	/// <summary>
	/// Provides a consistent interface for our Word wrapper classes that contain a reference to some core item
	/// </summary>
	/// <typeparam name="CoreItemT">The type of the core item contained by the Word wrapper class. CoreItemT must be a reference type.</typeparam>
	public interface IWordEnumeratedItem<CoreItemT>
		where CoreItemT : class {
			/// <summary>
			/// Settable, so the wrapped item can be swapped or set to null after construction.
			/// </summary>
			CoreItemT CoreItem { get; set; }
	}
}

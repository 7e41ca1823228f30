namespace EvmeDex.Core {
	/// <summary>
	/// Defines the supported product versions.
	/// </summary>
	public enum ProductVersion {
		/// <summary>
		/// Indicates EvmeDex Author.
		/// </summary>
		Author,

		/// <summary>
		/// Indicates EvmeDex Developer, but can also be for other EvmeDex products that use Developer (e.g. Server, Cloud, etc.).
		/// </summary>
		Developer,

		/// <summary>
		/// Not tied to one product: a package any product's runtime can serve.
		/// </summary>
		Any
	}
} // namespace EvmeDex.Core

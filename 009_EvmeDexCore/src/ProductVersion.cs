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
		/// Any product: the runtime of test interviews, which every product uses.
		/// </summary>
		Any
	}
} // namespace EvmeDex.Core

using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// This enumeration is used to configure the source of repeated sections and tables.
	/// Data Source determines where the options are coming from.
	/// </summary>
	public enum DataSourceType : int
	{
		/// <summary>
		/// Legacy type - handled as if None
		/// </summary>
		None = 0,
		/// <summary>
		/// Uses the answers associated with the current answer file.
		/// </summary>
		CurrentAnswerFile = 1,
		/// <summary>
		/// Uses another answer file in the EvmeDex information store.
		/// </summary>
		AnswerFile = 2,
		/// <summary>
		/// Uses a database component.
		/// </summary>
		DatabaseComponent = 3,
		/// <summary>
		/// Uses a runtime provided custom data source.
		/// </summary>
		Custom = 4
	}
}

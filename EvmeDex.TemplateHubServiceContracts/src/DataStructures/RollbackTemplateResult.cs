namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	/// <summary>
	/// Rollback template result
	/// </summary>
	public class RollbackTemplateResult
	{
		/// <summary>
		/// A boolean indicating if the rollback was successful
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Gets or sets the new version identifier.
		/// </summary>
		/// <value>The new version identifier.</value>
		public int NewVersionId { get; set; }
	}
}

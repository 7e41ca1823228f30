/*
 * Package-store outcome: a success flag and an upload session id string.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	public class StorePackageResult
	{
		public bool WasSuccessful { get; set; }

		public string UploadSessionId { get; set; }
	}
}

/*
 * Outcome of updating a template, with error text, the template id and its version number.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;

	public class UpdateTemplateResponse
	{
		public UpdateTemplateResponse()
		{
			ErrorMessage = string.Empty;
		}

		public bool WasSuccessful { get; set; }

		public string ErrorMessage { get; set; }

		public Guid TemplateId { get; set; }

		public int Version { get; set; }
	}
}

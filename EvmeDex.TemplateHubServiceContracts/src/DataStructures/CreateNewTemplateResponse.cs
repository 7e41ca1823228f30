/*
 * Outcome of creating a template, with error text and identifiers.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;

	public class CreateNewTemplateResponse
	{
		public CreateNewTemplateResponse()
		{
			// Empty rather than null, so reading it needs no null check.
			ErrorMessage = string.Empty;
		}
		public bool WasSuccessful { get; set; }

		public string ErrorMessage { get; set; }

		public Guid TemplateId { get; set; }

		public Guid TempUploadId { get; set; }
	}
}

/*
 * Upload input pairing a template package's bytes with its session, main template, version and
 * title.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.ComponentModel.DataAnnotations;

	public class TempFileUploadModel
	{
		[Required]
		public Guid UploadSessionId { get; set; }

		[Required]
		public Guid MainTemplateId { get; set; }

		[Required]
		public string EvmeDexVersion { get; set; }

		[Required]
		public string Title { get; set; }

		/// <summary>
		/// Description and Comment carry no Required attribute, so validation accepts them missing.
		/// </summary>
		public string Description { get; set; }

		public string Comment { get; set; }

		[Required]
		public byte[] PackageContent { get; set; }
	}
}

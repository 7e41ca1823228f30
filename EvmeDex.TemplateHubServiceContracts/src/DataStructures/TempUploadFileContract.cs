/*
 * Serializable record of a temporary template upload: identifiers, target repository and groups,
 * text, live window and replacement choice.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using System.Runtime.Serialization;

	[DataContract]
	public class TempUploadFileContract
	{
		[Required]
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public Guid RepositoryId { get; set; }

		/// <summary>
		/// No constructor creates GroupIds, so it stays null unless assigned or deserialized.
		/// </summary>
		[DataMember]
		public List<Guid> GroupIds { get; set; }

		[Required]
		[DataMember]
		public Guid UploadSessionId { get; set; }

		[Required]
		[DataMember]
		public Guid MainTemplateId { get; set; }

		[Required]
		[DataMember]
		public string Name { get; set; }

		[Required]
		[DataMember]
		public string EvmeDexVersion { get; set; }

		[DataMember]
		public string Description { get; set; }

		[Required]
		[DataMember]
		public string Comment { get; set; }

		[Required]
		[DataMember]
		public DateTimeOffset LiveFromDate { get; set; }

		/// <summary>
		/// Nullable, so an absent end date can be represented, whereas LiveFromDate always holds a
		/// value.
		/// </summary>
		[DataMember]
		public DateTimeOffset? LiveUntilDate { get; set; }

		[Required]
		[DataMember]
		public bool ReplaceExisting { get; set; }

		/// <summary>
		/// Paired with ReplaceExisting; unlike it, this identifier carries no Required attribute.
		/// </summary>
		[DataMember]
		public Guid ReplaceTemplateId { get; set; }

		[DataMember]
		public DateTimeOffset DateCreated { get; set; }

		[DataMember]
		public DateTimeOffset DateModified { get; set; }
	}
}

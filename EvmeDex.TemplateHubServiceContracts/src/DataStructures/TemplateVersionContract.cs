namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Generic Interface for a template version.
	/// </summary>
	[DataContract]
	public class TemplateVersionContract : ITemplateVersion
	{
		/// <summary>
		/// Gets or sets the unique identifier for this instance.
		/// </summary>
		/// <value>
		/// The unique identifier for this instance.
		/// </value>
		[DataMember]
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the unique identifier for the template this version belongs to.
		/// </summary>
		/// <value>
		/// The unique identifier for the template this version belongs to.
		/// </value>
		[DataMember]
		public Guid TemplateId { get; set; }

		/// <summary>
		/// Gets or sets the the version number. A template that is: newly uploaded defaults to version 0. Each new version increments by 1 beginning at 0.
		/// </summary>
		/// <value>
		/// The version.
		/// </value>
		[DataMember]
		public int Version { get; set; }

		/// <summary>
		/// Gets or sets the comment of the template version.
		/// </summary>
		/// <value>
		/// The comment.
		/// </value>
		[DataMember]
		public string Comment { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this entity is going to be deleted.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
		/// </value>
		[DataMember]
		public bool IsDeleted { get; set; }

		/// <summary>
		/// Gets or sets the date at which point the instance will be live.
		/// </summary>
		/// <value>
		/// The live from date.
		/// </value>
		[DataMember]
		public DateTimeOffset LiveFromDate { get; set; }

		/// <summary>
		/// Gets or sets the date at which point this template instance was created.
		/// </summary>
		/// <value>
		/// The date created.
		/// </value>
		[DataMember]
		public DateTimeOffset DateCreated { get; set; }

		/// <summary>
		/// Gets or sets the main template unique identifier.
		/// </summary>
		/// <value>
		/// The main template unique identifier.
		/// </value>
		[DataMember]
		public Guid MainTemplateId { get; set; }

		/// <summary>
		/// Gets or sets the evmedex version.
		/// </summary>
		/// <value>
		/// The evmedex version.
		/// </value>
		[DataMember]
		public string EvmeDexVersion { get; set; }

		/// <summary>
		/// Gets or sets the date of the last update that was made to this template.
		/// </summary>
		/// <value>
		/// The date modified.
		/// </value>
		[DataMember]
		public DateTimeOffset DateModified { get; set; }

		/// <summary>
		/// Gets or sets the groups.
		/// </summary>
		/// <value>
		/// The groups.
		/// </value>
		[DataMember]
		public IEnumerable<Guid> Groups { get; set; }

		/// <summary>
		/// Gets or sets the name of the repository.
		/// </summary>
		/// <value>
		/// The name of the repository.
		/// </value>
		[DataMember]
		public string RepositoryName { get; set; }

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>
		/// The status.
		/// </value>
		[DataMember]
		public VersionStatus Status { get; set; }

		/// <summary>
		/// The parent template is carried in full alongside TemplateId and MainTemplateId. It has
		/// no default and is null unless set. Status and IsDeleted are separate fields and nothing
		/// here keeps them in step, so a Deleted status does not set IsDeleted. An unset Status is
		/// Deleted, because that member is 0.
		/// </summary>
		[DataMember]
		public TemplateContract TemplateContract { get; set; }
	}
}

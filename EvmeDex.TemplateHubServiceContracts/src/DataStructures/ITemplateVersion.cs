namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Generic Interface for a template version.
	/// </summary>
	public interface ITemplateVersion
	{
		/// <summary>
		/// Gets or sets the unique identifier for this instance.
		/// </summary>
		/// <value>
		/// The unique identifier for this instance.
		/// </value>
		Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the unique identifier for the template this version belongs to.
		/// </summary>
		/// <value>
		/// The unique identifier for the template this version belongs to.
		/// </value>
		Guid TemplateId { get; set; }

		/// <summary>
		/// Gets or sets the the version number. All newly uploaded templates start at 0.
		/// </summary>
		/// <value>
		/// The version.
		/// </value>
		int Version { get; set; }

		/// <summary>
		/// Gets or sets the comment of the template version.
		/// </summary>
		/// <value>
		/// The comment.
		/// </value>
		string Comment { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this isdeleted.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
		/// </value>
		bool IsDeleted { get; set; }

		/// <summary>
		/// Gets or sets the date at which point the instance will be live.
		/// </summary>
		/// <value>
		/// The live from date.
		/// </value>
		DateTimeOffset LiveFromDate { get; set; }

		/// <summary>
		/// Gets or sets the date at which point this template instance was created.
		/// </summary>
		/// <value>
		/// The date created.
		/// </value>
		DateTimeOffset DateCreated { get; set; }

		/// <summary>
		/// Gets or sets the main template unique identifier.
		/// </summary>
		/// <value>
		/// The main template unique identifier.
		/// </value>
		Guid MainTemplateId { get; set; }

		/// <summary>
		/// Gets or sets the evmedex version.
		/// </summary>
		/// <value>
		/// The evmedex version.
		/// </value>
		string EvmeDexVersion { get; set; }

		/// <summary>
		/// Gets or sets the date of the last update that was made to this template.
		/// </summary>
		/// <value>
		/// The date modified.
		/// </value>
		DateTimeOffset DateModified { get; set; }

		/// <summary>
		/// Gets or sets the groups.
		/// </summary>
		/// <value>
		/// The groups.
		/// </value>
		IEnumerable<Guid> Groups { get; set; }

		/// <summary>
		/// Gets or sets the name of the repository.
		/// </summary>
		/// <value>
		/// The name of the repository.
		/// </value>
		string RepositoryName { get; set; }

		/// <summary>
		/// Gets or sets the status. This is updated when an upload is started.
		/// </summary>
		/// <value>
		/// The status.
		/// </value>
		VersionStatus Status { get; set; }

		/// <summary>
		/// Gets or sets the main template.
		/// </summary>
		/// <value>
		/// The main template.
		/// </value>
		TemplateContract TemplateContract { get; set; }
	}
}

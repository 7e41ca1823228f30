namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Generic Interface for a Template Hub contract 
	/// </summary>
	[DataContract]
	public class TemplateContract : ITemplate
	{
		/// <summary>
		/// Gets or sets the unique identifier.
		/// </summary>
		/// <value>
		/// The unique identifier.
		/// </value>
		[DataMember]
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the template version identifiers.
		/// </summary>
		/// <value>
		/// The template version identifiers.
		/// </value>
		[DataMember]
		public virtual IEnumerable<Guid> TemplateVersionIds { get; set; }

		/// <summary>
		/// Gets or sets the group identifiers.
		/// </summary>
		/// <value>
		/// The group identifiers.
		/// </value>
		[DataMember]
		public virtual IEnumerable<Guid> GroupIds { get; set; }

		/// <summary>
		/// Gets or sets the name of the template.
		/// </summary>
		/// <value>
		/// The name of the template.
		/// </value>
		[DataMember]
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the live version.
		/// </summary>
		/// <value>
		/// The live version.
		/// </value>
		[DataMember]
		public int LiveVersion { get; set; }


		/// <summary>
		/// Gets or sets the name of the repository.
		/// </summary>
		/// <value>
		/// The name of the repository.
		/// </value>
		[DataMember]
		public string RepositoryName { get; set; }

		/// <summary>
		/// Gets or sets the date at which point this template instance was created.
		/// </summary>
		/// <value>
		/// The date created.
		/// </value>
		[DataMember]
		public DateTimeOffset DateCreated { get; set; }

		/// <summary>
		/// Gets or sets the date of the last update that was made to this template.
		/// </summary>
		/// <value>
		/// The date modified.
		/// </value>
		[DataMember]
		public DateTimeOffset DateModified { get; set; }
	}
}

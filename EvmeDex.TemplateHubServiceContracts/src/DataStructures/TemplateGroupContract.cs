namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Generic Interface for the Template Group contract. 
	/// </summary>
	[DataContract]
	public class TemplateGroupContract : ITemplateGroup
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
		/// Gets or sets the parent groups.
		/// </summary>
		/// <value>
		/// The parent groups.
		/// </value>
		[DataMember]
		public virtual ICollection<TemplateGroupContract> ParentGroups { get; set; }

		/// <summary>
		/// Gets or sets the child groups.
		/// </summary>
		/// <value>
		/// The child groups.
		/// </value>
		[DataMember]
		public virtual ICollection<TemplateGroupContract> ChildGroups { get; set; }

		/// <summary>
		/// Gets or sets the name of the template.
		/// </summary>
		/// <value>
		/// The name of the template.
		/// </value>
		[DataMember]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the date of the last update that was made to this template.
		/// </summary>
		/// <value>
		/// The date modified.
		/// </value>
		[DataMember]
		public DateTimeOffset DateModified { get; set; }

		/// <summary>
		/// Gets or sets the templates.
		/// </summary>
		/// <value>
		/// The templates.
		/// </value>
		[DataMember]
		public virtual ICollection<TemplateContract> Templates { get; set; }

		/// <summary>
		/// Gets or sets the user groups.
		/// </summary>
		/// <value>
		/// The user groups.
		/// </value>
		[DataMember]
		public virtual ICollection<Guid> UserGroups { get; set; }
	}
}

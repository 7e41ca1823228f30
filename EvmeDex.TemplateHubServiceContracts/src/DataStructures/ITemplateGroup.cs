namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Generic Interface for the Template Group contract. 
	/// </summary>
	public interface ITemplateGroup
	{
		/// <summary>
		/// Gets or sets the unique identifier.
		/// </summary>
		/// <value>
		/// The unique identifier.
		/// </value>
		Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the parent groups.
		/// </summary>
		/// <value>
		/// The parent groups.
		/// </value>
		ICollection<TemplateGroupContract> ParentGroups { get; set; }

		/// <summary>
		/// Gets or sets the child groups.
		/// </summary>
		/// <value>
		/// The child groups.
		/// </value>
		ICollection<TemplateGroupContract> ChildGroups { get; set; }

		/// <summary>
		/// Gets or sets the name of the template.
		/// </summary>
		/// <value>
		/// The name of the template.
		/// </value>
		string Name { get; set; }

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		string Description { get; set; }

		/// <summary>
		/// Gets or sets the date of the last update that was made to this template.
		/// </summary>
		/// <value>
		/// The date modified.
		/// </value>
		DateTimeOffset DateModified { get; set; }

		/// <summary>
		/// Gets or sets the templates.
		/// </summary>
		/// <value>
		/// The templates.
		/// </value>
		ICollection<TemplateContract> Templates { get; set; }
	}
}

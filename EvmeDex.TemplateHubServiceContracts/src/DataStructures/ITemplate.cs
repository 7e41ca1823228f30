namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Generic Interface for template.
	/// </summary>
	public interface ITemplate
	{
		/// <summary>
		/// Gets or sets the unique identifier.
		/// </summary>
		/// <value>
		/// The unique identifier.
		/// </value>
		Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the template version identifiers.
		/// </summary>
		/// <value>
		/// The template version identifiers.
		/// </value>
		IEnumerable<Guid> TemplateVersionIds { get; set; }

		/// <summary>
		/// Gets or sets the group identifiers.
		/// </summary>
		/// <value>
		/// The group identifiers.
		/// </value>
		IEnumerable<Guid> GroupIds { get; set; }

		/// <summary>
		/// Gets or sets the name of the template.
		/// </summary>
		/// <value>
		/// The name of the template.
		/// </value>
		string DisplayName { get; set; }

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
		/// Gets or sets the date at which point this template instance was created.
		/// </summary>
		/// <value>
		/// The date created.
		/// </value>
		DateTimeOffset DateCreated { get; set; }
	}
}

namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Responsible for containing the data when creating a new Template Group.
	/// </summary>
	public class TemplateGroupCreationContract
	{
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the selected group ids.
		/// </summary>
		/// <value>
		/// The selected group ids.
		/// </value>
		public IEnumerable<Guid> SelectedGroupIds { get; set; }

		/// <summary>
		/// Gets or sets the selected template ids.
		/// </summary>
		/// <value>
		/// The selected template ids.
		/// </value>
		public IEnumerable<Guid> SelectedTemplateIds { get; set; }

		/// <summary>
		/// Gets or sets the selected user group ids.
		/// </summary>
		/// <value>
		/// The selected user group ids.
		/// </value>
		public IEnumerable<Guid> SelectedUserGroupIds { get; set; }
	}
}

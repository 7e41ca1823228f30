/*
 * Serializable description of a repository by id, name, type name and creation date, with its
 * folders as structure entries that list their templates.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class RepositoryInfoContract
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string TypeName { get; set; }

		[DataMember]
		public DateTimeOffset DateCreated { get; set; }

		[DataMember]
		public List<RepositoryStructureInfoContract> Folders { get; set; }
	}
}

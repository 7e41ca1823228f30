/*
 * A repository folder entry that links back to its repository, with a long id, Guid parent ids, a
 * display name and the template versions it holds.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	public class RepositoryStructureInfoContract
	{
		[DataMember]
		public Guid RepositoryId { get; set; }

		[DataMember]
		public long Id { get; set; }

		[DataMember]
		public List<Guid> ParentIds { get; set; }

		[DataMember]
		public string DisplayName { get; set; }

		[DataMember]
		public IEnumerable<TemplateVersionContract> Templates { get; set; }

	}
}

/*
 * Describes a template's name, description, variables and dialogs as data-contract types for
 * serialization, with each dialog holding its own variable list.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class DiscoveryTemplate
	{
		public DiscoveryTemplate()
		{
			Variables = new List<Variable>();
			// Dialogs has a private setter, so outside code fills this list rather than replacing
			// it.
			Dialogs = new List<Dialog>();
		}

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public List<Variable> Variables { get; set; }

		[DataMember]
		public List<Dialog> Dialogs { get; private set; }
	}

	[DataContract]
	public class Dialog
	{
		public Dialog() => Variables = new List<Variable>();

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public List<Variable> Variables { get; set; }
	}
}

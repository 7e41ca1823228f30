/*
 * A serializable log entry holding an action, the acting user, a metadata string and when it was
 * created, keyed by a long.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class LogModel
	{
		[DataMember]
		public long Id { get; set; }
		[DataMember]
		public string Action { get; set; }
		[DataMember]
		public string User { get; set; }
		[DataMember]
		public string MetaData { get; set; }
		[DataMember]
		public DateTimeOffset DateCreated { get; set; }
	}
}

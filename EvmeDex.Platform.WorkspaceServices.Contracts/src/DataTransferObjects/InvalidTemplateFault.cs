/*
 * Serializable fault payload that names the offending file and carries a message for
 * invalid-template faults.
 */
using System.Runtime.Serialization;

namespace EvmeDex.Platform.WorkspaceServices.DataTransferObjects
{
	[DataContract]
	public class InvalidTemplateFault
	{
		[DataMember]
		public string FileName { get; set; }
		[DataMember]
		public string Message { get; set; }
	}
}

/*
 * Describes a request to start a session from a template as a data contract whose properties are
 * all serialized members; only TemplateId carries a Required attribute.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace EvmeDex.InterviewServiceContracts.DataStructures
{
	[DataContract]
	public class CreateSessionRequest
	{
		[Required]
		[DataMember]
		public Guid TemplateId { get; set; }

		[DataMember]
		public int Version { get; set; }

		[DataMember]
		public string OutputFormat { get; set; }

		[DataMember]
		public string MarkedVariables { get; set; }

		[DataMember]
		public string ShowDownloadLinks { get; set; }

		[DataMember]
		public Dictionary<string, string> Settings { get; set; }

		/// <summary>
		/// Typed as object, so a value of any type may be assigned.
		/// </summary>
		[DataMember]
		public object Theme { get; set; }

		[DataMember]
		public string InterviewFormat { get; set; }
	}
}

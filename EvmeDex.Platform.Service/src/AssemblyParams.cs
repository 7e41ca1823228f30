/*
 * Holds the inputs for one document assembly request as settable properties; nothing here
 * validates or uses them.
 */
using EvmeDex.Platform.Utility;
using Newtonsoft.Json.Linq;

namespace EvmeDex.Platform.Service
{
	public class AssemblyParams
	{
		public string TmplPath { get; set; }
		public string Answers { get; set; }
		public HDStringTable InsertPaths { get; set; }
		public bool IncludeSwitches { get; set; }
		public HDStringTable AssemblePaths { get; set; }
		public string DocFileName { get; set; }
		/// <summary>
		/// Kept as raw JSON, so its shape is not checked when set.
		/// </summary>
		public JObject Options { get; set; }
	}
}

/*
 * Change logs pairing a template or template version with a list of item edits, each holding an
 * item name and its previous and new values.
 */
namespace EvmeDex.TemplateHubServiceContracts.DataStructures
{
	using System.Collections.Generic;

	public class TemplateLogEdit
	{
		public TemplateContract Template { get; set; }
		public List<LogEdit> Changes { get; set; }
	}

	public class TemplateVersionLogEdit
	{
		public TemplateVersionContract Template { get; set; }
		public List<LogEdit> Changes { get; set; }
	}

	public class LogEdit
	{
		public string ItemName { get; set; }
		public string PreviousValue { get; set; }
		public string NewValue { get; set; }
	}
}

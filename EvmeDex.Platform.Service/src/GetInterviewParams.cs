/*
 * Carries the values that describe one interview request; the class only stores them.
 */
namespace EvmeDex.Platform.Service
{
	public class GetInterviewParams
	{
		public string State { get; set; }
		public string Loc { get; set; }
		public bool HDMain { get; set; }
		public string Prefix { get; set; }
		public string Postfix { get; set; }
		public string SessionID { get; set; }
	}
}

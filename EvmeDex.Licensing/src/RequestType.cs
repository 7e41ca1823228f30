/*
 * Pairs a RequestTypeEnum value with its display name.
 */
namespace EvmeDex.Licensing
{
	public class RequestType
	{
		public RequestTypeEnum RequestTypeId { get; set; }
		public string Name { get; set; }
	}
}

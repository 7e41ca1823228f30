/*
 * Plain pair of a numeric product id and its name.
 */
namespace EvmeDex.Licensing
{
	public class Product
	{
		public int ProductId { get; set; }
		public string Name { get; set; }
	}
}

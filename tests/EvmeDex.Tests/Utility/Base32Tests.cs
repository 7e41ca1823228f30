/*
 * Checks that bytes encoded with Base32.ToZBase32String decode back unchanged with
 * FromZBase32String.
 */
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.Utility
{
	public class Base32Tests
	{
		[Fact]
		public void ZBase32_RoundTripsBytes()
		{
			byte[] data = { 0x00, 0xF0, 0x0F, 0xAA, 0x55, 0xFF, 0x10 };
			string text = Base32.ToZBase32String(data);
			Assert.Equal(data, Base32.FromZBase32String(text));
		}
	}
}

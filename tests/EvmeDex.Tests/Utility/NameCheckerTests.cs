/*
 * Tests NameChecker. FindValidName replaces an operator with an underscore but keeps the spaces
 * around it ("Price + Tax" gives "Price _ Tax"), and joins a keyword to its neighbours with
 * underscores. IsValidName rejects a double quote and names the bad input in its message.
 */
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.Utility
{
	public class NameCheckerTests
	{
		[Fact]
		public void FindValidName_ReplacesOperatorsAndJoinsKeywordsIntoTheName()
		{
			Assert.Equal("Price _ Tax", NameChecker.FindValidName("Price + Tax"));
			Assert.Equal("Total_AND_Count", NameChecker.FindValidName("Total AND Count"));
		}

		[Fact]
		public void IsValidName_RejectsAReservedCharacterWithAMessage()
		{
			Assert.True(NameChecker.IsValidName("Client Name", out _));
			Assert.False(NameChecker.IsValidName("Client\"Name", out string errMsg));
			Assert.Contains("Client\"Name", errMsg);
		}
	}
}

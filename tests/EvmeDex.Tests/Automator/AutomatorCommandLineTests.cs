/*
 * Checks the Automator switch table on a print command line. The quoted first argument becomes the
 * command target with its quotes removed, each flag given reads true, valued switches give the
 * text after '=' unquoted, and print flags not given read false.
 */
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.Automator
{
	/// <summary>
	/// Automator parses its command line with the Automator switch table (App.ParseCommandLine);
	/// HotFormsWindow.ProcessAutomatorCommandLine reads the print settings from it.
	/// </summary>
	public class AutomatorCommandLineTests
	{
		[Fact]
		public void PrintSwitches_GiveThePrintSettings()
		{
			// The path and the tray name both contain spaces, so only their quotes keep each one a
			// single argument.
			var parser = new CommandSwitchParser(CommandSwitchParserType.AutomatorSwitchParser,
				"\"/tmp/ws/Lease Form.hpt\" /prc /dup /cpy=3 /psz=Letter /pso=\"Tray 2\" /pdr");

			Assert.Equal("/tmp/ws/Lease Form.hpt", parser.CommandTarget);
			Assert.True(parser.GetBooleanValue(AutomatorSwitchEnum.IsPrintBoth));
			Assert.True(parser.GetBooleanValue(AutomatorSwitchEnum.IsPrintDuplex));
			Assert.True(parser.GetBooleanValue(AutomatorSwitchEnum.IsPrintWithoutDialogs));
			Assert.Equal("3", parser.GetStringValue(AutomatorSwitchEnum.PrintCopies));
			Assert.Equal("Letter", parser.GetStringValue(AutomatorSwitchEnum.PageSize));
			Assert.Equal("Tray 2", parser.GetStringValue(AutomatorSwitchEnum.PaperTray));
			Assert.False(parser.GetBooleanValue(AutomatorSwitchEnum.IsPrintFormOnly));
			Assert.False(parser.GetBooleanValue(AutomatorSwitchEnum.IsPrintAnswersOnly));
			Assert.False(parser.GetBooleanValue(AutomatorSwitchEnum.IsPrint));
		}
	}
}

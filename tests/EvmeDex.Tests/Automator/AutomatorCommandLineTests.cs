using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.Automator
{
	public class AutomatorCommandLineTests
	{
		// Automator's App parses its arguments with the Automator parser; the form window reads
		// the print settings from it (HotFormsWindow.ProcessAutomatorCommandLine).
		[Fact]
		public void PrintSwitches_GiveTheFormWindowsPrintSettings()
		{
			var commandLine = new CommandSwitchParser(CommandSwitchParserType.AutomatorSwitchParser,
				Util.InQuotes("/tmp/forms/Lease Form.hpt") + " /prt /cpy=3 /psz=Legal /pdr");

			Assert.Equal("/tmp/forms/Lease Form.hpt", commandLine.CommandTarget);
			Assert.True(commandLine.GetBooleanValue(AutomatorSwitchEnum.IsPrintFormOnly));
			Assert.False(commandLine.GetBooleanValue(AutomatorSwitchEnum.IsPrintBoth));
			Assert.Equal("3", commandLine.GetStringValue(AutomatorSwitchEnum.PrintCopies));
			Assert.Equal("Legal", commandLine.GetStringValue(AutomatorSwitchEnum.PageSize));
			Assert.Equal(string.Empty, commandLine.GetStringValue(AutomatorSwitchEnum.PaperTray));
			Assert.True(commandLine.GetBooleanValue(AutomatorSwitchEnum.IsPrintWithoutDialogs));
			Assert.False(commandLine.GetBooleanValue(AutomatorSwitchEnum.IsPrint));
		}
	}
}

/*
 * Checks CommandSwitchParser on template and author command lines. It covers the leading target,
 * quoted values with spaces, switch aliases, unknown switches, and ToString writing switches back
 * so that they parse to equal switches. Values are read through the switch enum of each parser
 * type.
 */
using System;
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.Utility
{
	public class CommandSwitchParserTests
	{
		[Fact]
		public void TemplateCommandLine_GivesTargetFlagsAndQuotedValues()
		{
			var parser = new CommandSwitchParser(CommandSwitchParserType.TemplateSwitchParser,
				"\"C:\\Templates\\My Letter.docx\" /an /af=\"C:\\Answers\\a b.anx\" /unknown");

			Assert.Equal("C:\\Templates\\My Letter.docx", parser.Switches.CommandTarget);
			// "an" is an alias of "ni": both set the same switch.
			Assert.True(parser.Switches.GetBooleanValue(TemplateSwitchEnum.NoInterviewAnswerFilenamePrompt));
			Assert.Equal("C:\\Answers\\a b.anx", parser.Switches.GetStringValue(TemplateSwitchEnum.AnswerFile));
			// The unknown switch is ignored rather than rejected, and a switch that is not given
			// reads false.
			Assert.False(parser.Switches.GetBooleanValue(TemplateSwitchEnum.SaveAllAnswers));
		}

		[Fact]
		public void SwitchesWrittenBack_ParseToEqualSwitches()
		{
			var parser = new CommandSwitchParser(CommandSwitchParserType.AuthorSwitchParser, "/hdrepoconfig=\"/tmp/repo config.xml\" /si");
			var again = new CommandSwitchParser(CommandSwitchParserType.AuthorSwitchParser, parser.Switches.ToString());

			Assert.Equal("/tmp/repo config.xml", again.Switches.GetStringValue(AuthorSwitchEnum.RepoConfigFile));
			Assert.True(again.Switches.GetBooleanValue(AuthorSwitchEnum.SaveIndex));
			// Two separately parsed sets are asserted equal, so switches compare by value.
			Assert.Equal(parser.Switches, again.Switches);
		}

		[Fact]
		public void LeadingSpaces_BeforeAQuotedTarget_ParseLikeWithout()
		{
			var parser = new CommandSwitchParser(CommandSwitchParserType.TemplateSwitchParser, "  \"C:\\Templates\\My Letter.docx\" /ni");

			Assert.Equal("C:\\Templates\\My Letter.docx", parser.Switches.CommandTarget);
			// CommandArgsString holds only what follows the target, without the spaces before or
			// after it.
			Assert.Equal("/ni", parser.Switches.CommandArgsString);
			Assert.True(parser.Switches.GetBooleanValue(TemplateSwitchEnum.NoInterviewAnswerFilenamePrompt));
		}

		[Fact]
		public void SwitchGivenByItsAlias_TurnedOff_IsNotWrittenBack()
		{
			var parser = new CommandSwitchParser(CommandSwitchParserType.TemplateSwitchParser, "Letter.docx /an");

			parser.Switches.SetBooleanValue(TemplateSwitchEnum.NoInterviewAnswerFilenamePrompt, false);

			// Once off, the switch is not written back at all, although it was set through its
			// alias.
			Assert.Equal("", parser.Switches.ToString());
		}

		[Fact]
		public void UnmatchedQuote_IsRejected()
		{
			// A quote opened in a value and never closed makes the constructor throw
			// ArgumentException.
			Assert.Throws<ArgumentException>(() =>
				new CommandSwitchParser(CommandSwitchParserType.TemplateSwitchParser, "Letter.docx /af=\"C:\\a.anx"));
		}
	}
}

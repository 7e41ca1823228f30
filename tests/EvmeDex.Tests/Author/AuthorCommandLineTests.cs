/*
 * Feeds single Author switches to CommandSwitchParser with the Author table and checks what it
 * extracts. A string switch yields its value, with the quotes around a path that holds a space
 * removed, and leaves no command target. A boolean switch reads as set, while the quoted path
 * before it becomes the command target.
 */
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.Author
{
	/// <summary>
	/// Author parses its command line with the Author switch table (App.ParseCommandLine).
	/// </summary>
	public class AuthorCommandLineTests
	{
		[Theory]
		[InlineData("/v=\"/tmp/My Workspace\"", AuthorSwitchEnum.Workspace, "/tmp/My Workspace")]
		[InlineData("/hdrepoconfig=/tmp/repo.xml", AuthorSwitchEnum.RepoConfigFile, "/tmp/repo.xml")]
		[InlineData("/if=/tmp/a.anx", AuthorSwitchEnum.ImportAnswerFile, "/tmp/a.anx")]
		[InlineData("/lf=/tmp/log.txt", AuthorSwitchEnum.LogFile, "/tmp/log.txt")]
		[InlineData("/sto=/tmp/status.xml", AuthorSwitchEnum.StatusOverride, "/tmp/status.xml")]
		[InlineData("/cmp=AuthMode", AuthorSwitchEnum.CompatibilityMode, "AuthMode")]
		public void StringSwitch_GivesItsValue(string commandLine, AuthorSwitchEnum name, string value)
		{
			// Only a switch is given, so CommandTarget is expected to be null or empty.
			var parser = new CommandSwitchParser(CommandSwitchParserType.AuthorSwitchParser, commandLine);

			Assert.Equal(value, parser.GetStringValue(name));
			Assert.True(string.IsNullOrEmpty(parser.CommandTarget));
		}

		[Theory]
		[InlineData("/ex", AuthorSwitchEnum.EnableExternalFileFormats)]
		[InlineData("/ll", AuthorSwitchEnum.LockLibrariesOnSave)]
		[InlineData("/hl", AuthorSwitchEnum.NeverWaitForModifiedLibrary)]
		[InlineData("/nx", AuthorSwitchEnum.NoAutoExecRegisterExecution)]
		[InlineData("/regserver", AuthorSwitchEnum.IsRegister)]
		[InlineData("/unregister", AuthorSwitchEnum.IsUnregister)]
		[InlineData("/sl", AuthorSwitchEnum.SaveLibraryWithWait)]
		[InlineData("/si", AuthorSwitchEnum.SaveIndex)]
		public void BooleanSwitch_IsSetAndTheFileIsTheTarget(string flag, AuthorSwitchEnum name)
		{
			// The quoted workspace path comes first and the flag after it; the target must come
			// back without its quotes, and the flag must not be taken as part of it.
			var parser = new CommandSwitchParser(CommandSwitchParserType.AuthorSwitchParser, "\"/tmp/ws/AuthorWorkspace.hdw\" " + flag);

			Assert.True(parser.GetBooleanValue(name));
			Assert.Equal("/tmp/ws/AuthorWorkspace.hdw", parser.CommandTarget);
		}
	}
}

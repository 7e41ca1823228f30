/*
 * Tests the source-control layer without running any Subversion command. It covers loading and
 * composing the Subversion plug-in, how the resolver handles folders with no plug-ins, and the
 * new-workspace path rule. It also covers the plug-in's checkout view model and resource text, and
 * how file and global commands read status. A temp root created per test and deleted on disposal
 * holds the folders. Plug-in types come by reflection from the assembly at PluginPath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using EvmeDex.Platform;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.SourceControl
{
	/// <summary>
	/// The source-control layer's own rules. Subversion commands themselves need SharpSvn's
	/// Windows-only runtime, so no svn call runs here.
	/// </summary>
	public class SourceControlTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "sc-" + Guid.NewGuid().ToString("N"));

		// Where the programs (and these tests) put the plug-in, and the rule the layer hands it for a folder to retrieve into.
		private static readonly string PluginPath = Path.Combine(Path.GetDirectoryName(Util.GetExecutingAssemblyFilePath()),
			SourceControlResolver.PluginsSubFolder, "Subversion" + SourceControlResolver.PluginSubFolderExtension,
			"EvmeDex.Platform.SourceControl.SubversionPlugin.dll");

		/// <summary>
		/// If LocalPathIsValidNewWorkspace is renamed or no longer matches
		/// ValidateLocalPathCallback, this static initializer throws and every test in the class
		/// fails.
		/// </summary>
		private static readonly ValidateLocalPathCallback NewWorkspaceRule = (ValidateLocalPathCallback)Delegate.CreateDelegate(
			typeof(ValidateLocalPathCallback), typeof(SourceControlModule).GetMethod("LocalPathIsValidNewWorkspace", BindingFlags.NonPublic | BindingFlags.Static));

		public SourceControlTests()
		{
			Directory.CreateDirectory(_root);
		}

		public void Dispose()
		{
			Directory.Delete(_root, true);
		}

		[Fact]
		public void LoadPlugins_FindsTheSubversionPluginWhereTheProgramsPutIt_AndListsItsCommands()
		{
			// The plug-in must already be beside the test assembly; nothing here builds it.
			Assert.True(File.Exists(PluginPath));

			// Under Mono, MEF cannot read the plug-in assembly (its dialogs are WPF windows), which the
			// resolver logs; on Windows this registers the module.
			SourceControlResolver.LoadPlugins();

			// The export the resolver imports, composed from the plug-in's module with the layer's
			// PluginLogger (the ILogger it imports).
			var moduleType = Assembly.LoadFrom(PluginPath).GetType("EvmeDex.Platform.SourceControl.SubversionPlugin.SubversionSourceControl");
			using (var container = new CompositionContainer(new AggregateCatalog(new TypeCatalog(moduleType), new TypeCatalog(typeof(PluginLogger)))))
			{
				// Single demands exactly one ISourceModule export with ISourceControlIdentity
				// metadata from the two catalogs.
				var module = container.GetExports<ISourceModule, ISourceControlIdentity>().Single();
				Assert.Equal("Subversion", module.Metadata.Identifier);
				Assert.Equal("1.9", module.Metadata.Specifier);
				Assert.NotNull(module.Value);
			}

			var commands = SourceControlRepository.Operations.SupportedCommands;
			// Assert.Equal compares the sequences element by element, so the order of the
			// supported commands is checked too.
			Assert.Equal(new[] { "UpdateToLatest", "Checkout", "Revert", "Resolve", "Commit" }, commands.Select(c => c.Command));
			Assert.All(commands, c => Assert.False(string.IsNullOrEmpty(c.DisplayName)));
			// Of the two commands checked, Resolve is global and Checkout acts per file.
			Assert.True(commands.Single(c => c.Command == "Resolve").IsGlobal);
			Assert.False(commands.Single(c => c.Command == "Checkout").IsGlobal);
		}

		[Fact]
		public void LoadModules_FromAFolderWithoutPluginsOrAMissingFolder_AddsNothingAndDoesNotThrow()
		{
			// The resolver's modules are static state, so the count is compared before and after
			// rather than expected to be zero.
			var before = SourceControlResolver.GetModuleIdentities().Count;

			SourceControlResolver.LoadModules(_root);
			SourceControlResolver.LoadModules(Path.Combine(_root, "missing.Plugin"));

			Assert.Equal(before, SourceControlResolver.GetModuleIdentities().Count);
			// A blank path yields no repository rather than an exception.
			Assert.Null(SourceControlResolver.GetCurrentSourceControlRepository(" "));
		}

		[Fact]
		public void NewWorkspacePath_IsRefusedWhenTooLongOrInsideAWorkspace()
		{
			var validate = NewWorkspaceRule;
			string workspace = Path.Combine(_root, "Sales");
			Directory.CreateDirectory(workspace);
			File.WriteAllText(Path.Combine(workspace, AuthorWorkspaceUtilities.WorkspaceConfigFileName), "");

			var free = validate(Path.Combine(_root, "New"));
			Assert.True(free.IsLocalPathValid);
			Assert.Equal("", free.ValidationErrorMessage);

			// A slash and 230 characters make 231 and are refused; a slash and 229 make 230 and
			// pass, the same 230 limit workspace folder paths have.
			var tooLong = validate("/" + new string('a', 230));
			Assert.False(tooLong.IsLocalPathValid);
			Assert.Contains("maximum", tooLong.ValidationErrorMessage);
			Assert.True(validate("/" + new string('a', 229)).IsLocalPathValid);

			Assert.False(validate(workspace).IsLocalPathValid);
			var inside = validate(Path.Combine(workspace, "sub"));
			Assert.False(inside.IsLocalPathValid);
			Assert.Contains("already in a source control workspace", inside.ValidationErrorMessage);
		}

		[Fact]
		public void CheckoutExistingDialog_RefusesARepositoryWhoseFolderIsAlreadyThere_ByItsUnescapedName()
		{
			// "From SVN" checks out https://host/svn/Sales%20Forms into <local path>/Sales Forms; that folder already
			// being there makes the checkout return nothing, so the dialog must not offer it.
			Directory.CreateDirectory(Path.Combine(_root, "Sales Forms"));
			var type = Assembly.LoadFrom(PluginPath).GetType("EvmeDex.Platform.SourceControl.SubversionPlugin.CheckoutExistingViewModel");
			// The view model gets the new-workspace rule and the temp root as its local path.
			object viewModel = Activator.CreateInstance(type, NewWorkspaceRule, _root);
			type.GetProperty("RepositoryURI").SetValue(viewModel, "https://host/svn/Sales%20Forms");
			Assert.False((bool)type.GetProperty("CanCheckout").GetValue(viewModel));
			Assert.Equal("Sales Forms already exists at " + _root + ".", type.GetProperty("ErrorMessage").GetValue(viewModel));

			// CanCheckout is recomputed from the current URI, so a repository with no matching
			// folder is offered again.
			type.GetProperty("RepositoryURI").SetValue(viewModel, "https://host/svn/Sales%20Letters");
			Assert.True((bool)type.GetProperty("CanCheckout").GetValue(viewModel));
		}

		[Fact]
		public void AuthenticationPrompt_NamesTheServerRealmInPlainQuotes()
		{
			// AuthenticationDialog formats this text with the realm SharpSvn asks for credentials about.
			var strings = Assembly.LoadFrom(PluginPath).GetType("EvmeDex.Platform.SubversionPlugin.Controls.Resources.SubversionPluginControlsResources");
			string text = (string)strings.GetProperty("ServerRequiresAuthenticationMessage", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.Equal("The username and password are invalid for '<https://host:443> Sales repository'.", string.Format(text, "<https://host:443> Sales repository"));
		}

		[Fact]
		public void FileCommand_RunsOnlyWhenThePluginReportsEnabled_AndNotifiesVisibilityOnChangeOnly()
		{
			var operation = SourceControlRepository.Operations.SupportedCommands.Single(c => c.Command == "Commit");
			// Each file maps to one of the three statuses, so one command sees all three answers
			// from its status callback.
			var status = new Dictionary<string, CommandStatus> { { "a.docx", CommandStatus.Enabled }, { "b.docx", CommandStatus.Disabled }, { "c.docx", CommandStatus.Unavailable } };
			var executed = new List<string>();
			var command = new SourceControlFileCommand(operation, (name, file) => executed.Add(name + ":" + file), (name, file) => status[file]);
			var changes = new List<string>();
			command.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

			// Starts as Unavailable, so asking about an unavailable file changes nothing.
			Assert.False(command.CanExecuteCommand("c.docx"));
			Assert.Empty(changes);
			Assert.True(command.CanExecuteCommand("a.docx"));
			// The second query for a.docx raises no notification, and b.docx turning disabled
			// raises the second one. Notifications follow a change of status, not each query.
			Assert.True(command.CanExecuteCommand("a.docx"));
			Assert.False(command.CanExecuteCommand("b.docx"));
			Assert.Equal(new[] { "CommandVisibility", "CommandVisibility" }, changes);

			// Execute hands the file to the execute callback together with the operation's command
			// name.
			command.Command.Execute("a.docx");
			Assert.Equal(new[] { "Commit:a.docx" }, executed);
		}

		[Fact]
		public void GlobalCommand_ReadsTheStatusOnceAndAgainOnlyWhenAskedTo()
		{
			var operation = SourceControlRepository.Operations.SupportedCommands.Single(c => c.Command == "UpdateToLatest");
			var status = CommandStatus.Disabled;
			var command = new SourceControlGlobalCommand(operation, name => { }, name => status);

			Assert.False(command.CanExecuteCommand);
			status = CommandStatus.Enabled;
			// The first reading, Disabled, is kept. Changing status has no effect until
			// RaiseCommandStatusChanged makes the command read it again.
			Assert.False(command.CanExecuteCommand);
			command.RaiseCommandStatusChanged();
			Assert.True(command.CanExecuteCommand);
			Assert.True(command.Command.CanExecute());
		}
	}
}

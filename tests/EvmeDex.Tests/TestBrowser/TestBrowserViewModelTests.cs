/*
 * Drives TestBrowserWindowViewModel through its commands, with dialogs and message boxes answered
 * by handlers attached to its request objects. NewViewModel reaches the internal constructor by
 * reflection and passes the options model and the stylesheet folder. NewFolder makes a uniquely
 * named temp folder. Every test uses the options from OptionsModel.GetStaticInstance, which is
 * shared.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.TestBrowser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Triggers;
using Xunit;

namespace EvmeDex.Tests.TestBrowser
{
	public class TestBrowserViewModelTests
	{
		// The view model as its window creates it, with the stylesheet folder given (the constructor is internal).
		private static TestBrowserWindowViewModel NewViewModel(IOptionsModel options, string themeFolder)
		{
			return (TestBrowserWindowViewModel)Activator.CreateInstance(typeof(TestBrowserWindowViewModel),
				BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { options, themeFolder }, null);
		}

		private static string NewFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "EvmeDexTestBrowser" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		[Fact]
		public void OpeningAnAnswerPackage_ExtractsItsImagesAndTakesItsAnswerFile()
		{
			IOptionsModel options = OptionsModel.GetStaticInstance();
			var root = NewFolder();
			// The package's images are expected under the answer files folder, so that location is
			// set to a folder this test owns.
			options.WriteRegString("Locations", "Answer Files", Path.Combine(root, "Answers"));

			var answers = new AnswerCollection { Title = "Package answers" };
			answers.Add(new AnswerKey("Client Name", ValType.Text), new Answer("Client Name", ValType.Text, new TextValue("Ann Smith")));
			var package = Path.Combine(root, "answers.zip");
			using (var zip = new ZipArchive(File.Create(package), ZipArchiveMode.Create))
			{
				using (var a = zip.CreateEntry("Client.anx").Open())
					AnswerXmlSerializer.SerializeAnswerCollection(a, answers, true, true);
				using (var s = zip.CreateEntry("Images/logo.png").Open())
					s.Write(new byte[] { 1, 2, 3 }, 0, 3);
			}

			var vm = NewViewModel(options, root);
			string errors = null;
			vm.MessageBoxRequest.DisplayMessageBox += (s, e) => errors = "error shown";
			OpenFileDialogRequestContext lastDialog = null;
			vm.OpenAnswerFileDialogRequest.FileDialogOpened += (s, e) =>
			{
				lastDialog = e.Context;
				e.Context.FileName = package;
				e.Context.DialogResult = true;
			};

			vm.OpenAnswerFileCommand.Execute();

			Assert.Null(errors);
			// Images/logo.png keeps its folder when extracted under the answer files folder.
			var image = Path.Combine(HdDir.GetDirectory(EvmeDexDirectories.AnswerFiles), "Images", "logo.png");
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(image));

			// The answers taken from the package are now current: the next dialog starts in their folder.
			vm.OpenAnswerFileDialogRequest.FileDialogOpened += (s, e) => { lastDialog = e.Context; };
			// The earlier handler still runs and opens the package again; lastDialog holds the
			// context this call offered.
			vm.OpenAnswerFileCommand.Execute();
			// Both paths are made full and stripped of any trailing separator, so a form ending in
			// a separator still compares equal.
			Assert.Equal(Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(lastDialog.InitialDirectory).TrimEnd(Path.DirectorySeparatorChar));
		}

		[Fact]
		public void Themes_AreTheStylesheetsBesideTheSystemOne_AndAChoiceIsStored()
		{
			IOptionsModel options = OptionsModel.GetStaticInstance();
			var folder = NewFolder();
			File.WriteAllText(Path.Combine(folder, "hdssystem.css"), "");
			File.WriteAllText(Path.Combine(folder, "blue.css"), "");

			var one = NewViewModel(options, folder);
			// hdssystem.css is not offered as a theme, and with one theme left the selection is
			// hidden.
			Assert.Equal(new[] { "blue" }, one.AvailableThemes);
			Assert.False(one.ShowThemeSelection);

			File.WriteAllText(Path.Combine(folder, "green.css"), "");
			var vm = NewViewModel(options, folder);
			Assert.True(vm.ShowThemeSelection);

			vm.SelectThemeCommand.Execute("green");
			// Choosing a theme stores its file name with .css under Interview/Theme, and a new
			// view model reads it back as the selected theme.
			Assert.Equal("green.css", options.GetRegString("Interview", "Theme", null));
			Assert.Equal("green", NewViewModel(options, folder).SelectedTheme);
		}

		[Fact]
		public async Task AnAssemblyError_IsShownAsTheErrorText_AndABlankMessageIsRefused()
		{
			var vm = NewViewModel(OptionsModel.GetStaticInstance(), NewFolder());

			// A blank message throws ArgumentException and a null detail throws
			// ArgumentNullException.
			await Assert.ThrowsAsync<ArgumentException>(() => vm.DisplayAssemblyWindowErrorAsync("  ", "detail"));
			await Assert.ThrowsAsync<ArgumentNullException>(() => vm.DisplayAssemblyWindowErrorAsync("Translation failed", null));

			await vm.DisplayAssemblyWindowErrorAsync("Translation failed", "unknown variable X");
			// The error text is the message and the detail joined by a colon and a space.
			Assert.Equal("Translation failed: unknown variable X", vm.ErrorText);
			Assert.True(vm.InErrorState);
		}
	}
}

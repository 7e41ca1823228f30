/*
 * Checks which editing step EditTemplateService takes for a template path. A subclass overrides
 * each protected edit step to record an editor name instead of starting an editor.
 * InProcessEditableTemplateTypes is overridden to return no types. The file also checks that the
 * base Word step refuses a non-Word path, and that WordAddInSplashViewModel follows splash status
 * events until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer;
using Xunit;

namespace EvmeDex.Tests.ViewsDeveloper
{
	public class EditTemplateServiceTests
	{
		/// <summary>Records which editor the service picks instead of starting the editor process.</summary>
		private sealed class RecordingEditTemplateService : EditTemplateService
		{
			public RecordingEditTemplateService() : base(new FileSystemContentRepository()) { }

			public string Editor { get; private set; }

			/// <summary>
			/// Returns an empty array, so no template type is listed as editable in process.
			/// </summary>
			public override IEnumerable<FileType> InProcessEditableTemplateTypes => new FileType[0];

			protected override Task EditWordTemplateAsync(string templateFilePath) { Editor = "Word"; return Task.CompletedTask; }
			protected override Task EditFormTemplateAsync(string templateFilePath) { Editor = "Automator"; return Task.CompletedTask; }
			protected override Task EditIntakeTemplateAsync(string templateFilePath) { Editor = "Composer"; return Task.CompletedTask; }
			/// <summary>
			/// Intake and plain-text templates both record Composer.
			/// </summary>
			protected override Task EditPlainTextTemplateAsync(string templateFilePath) { Editor = "Composer"; return Task.CompletedTask; }

			/// <summary>The service's own Word step, with any path.</summary>
			public Task BaseEditWordTemplateAsync(string templateFilePath) => base.EditWordTemplateAsync(templateFilePath);
		}

		[Theory]
		[InlineData(@"C:\Templates\Letter.docx", "Word")]
		[InlineData(@"C:\Templates\Notice.ttx", "Composer")]
		[InlineData(@"C:\Templates\Intake.hdint", "Composer")]
		[InlineData(@"C:\Templates\Application.hft", "Automator")]
		public async Task EditTemplate_PicksTheEditorForTheTemplateType(string templateFilePath, string editor)
		{
			var service = new RecordingEditTemplateService();

			// The theory's paths differ only in their extension.
			await service.EditTemplateAsync(templateFilePath);

			Assert.Equal(editor, service.Editor);
		}

		[Fact]
		public async Task EditTemplate_OfAFileThatIsNoTemplate_Throws()
		{
			var service = new RecordingEditTemplateService();

			// An .anx file throws NotImplementedException before any edit step records anything,
			// so Editor stays null.
			await Assert.ThrowsAsync<NotImplementedException>(() => service.EditTemplateAsync(@"C:\Templates\Answers.anx"));
			Assert.Null(service.Editor);
		}

		[Fact]
		public async Task EditWordTemplate_OfAnotherType_NamesTheExpectedExtension()
		{
			// Given a .ttx path, the base Word step throws ArgumentOutOfRangeException whose
			// message names ".docx" in quotes.
			var e = await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => new RecordingEditTemplateService().BaseEditWordTemplateAsync(@"C:\Templates\Notice.ttx"));

			Assert.Contains("\".docx\"", e.Message);
		}

		[Fact]
		public void WordTemplateSplash_ShowsTheStatusSentToIt_UntilDisposed()
		{
			var events = new Prism.Events.EventAggregator();
			var splash = new WordAddInSplashViewModel(events);

			events.GetEvent<EvmeDex.Platform.Views.SplashStatusUpdateMessageEvent>().Publish("Loading");
			events.GetEvent<EvmeDex.Platform.Views.SplashStatusUpdateMessageAppendEvent>().Publish(".");
			// The set event replaces the message and the append event adds to it, so "Loading"
			// then "." gives "Loading.".
			Assert.Equal("Loading.", splash.StatusMessage);

			// After Dispose, a further set event no longer changes the message.
			splash.Dispose();
			events.GetEvent<EvmeDex.Platform.Views.SplashStatusUpdateMessageEvent>().Publish("Ready");
			Assert.Equal("Loading.", splash.StatusMessage);
		}
	}
}

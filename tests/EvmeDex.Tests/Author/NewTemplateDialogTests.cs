/*
 * Drives WorkspaceNewTemplateViewModel through its dialog context, with no window. The first test
 * lists the documents open in Word again and checks that the one chosen from the list survives the
 * refresh. The second changes the template type and checks that the file name takes that type's
 * extension and that OK is refused once a file of that name exists in the workspace folder.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;
using EvmeDex.Platform.Author.Views.Workspace;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Services.Dialogs;
using Xunit;

namespace EvmeDex.Tests.Author
{
	public class NewTemplateDialogTests
	{
		/// <summary>Word's answer to WorkspaceViewModel.GetOpenDocumentsAsync.</summary>
		private sealed class OpenInWord : IGetOpenDocumentsService
		{
			/// <summary>
			/// The same two documents are returned on every call, so listing again yields the same
			/// entries.
			/// </summary>
			public Task<IEnumerable<string>> GetOpenDocumentsAsync(FileType templateType) => Task.FromResult<IEnumerable<string>>(new[] { @"C:\Letters\Offer.docx", @"C:\Letters\Lease.docx" });
		}

		[Fact]
		public void OpenDocuments_ListedAgain_KeepTheDocumentChosenFromThem()
		{
			var viewModel = new WorkspaceNewTemplateViewModel(null);
			using (var content = new FileSystemContentRepository())
			{
				viewModel.OnDialogOpened(new DialogParameters { { "Context", new WorkspaceNewTemplateRequestContext("New Template", content, new TemplateProperties(), new OpenInWord()) } });
				// As NewTemplateView's editable box does: its selected item leaving the list empties its text, bound to ExistingFileName.
				viewModel.CurrentDocuments.CollectionChanged += (s, e) => { if (e.Action == NotifyCollectionChangedAction.Reset) viewModel.ExistingFileName = string.Empty; };

				viewModel.PopulateCurrentDocumentsCommand.Execute();
				// Chooses the second listed document, Lease.docx.
				viewModel.ExistingFileName = viewModel.CurrentDocuments[1];
				// Listing again resets the collection, and the handler above clears
				// ExistingFileName as the box would; the assertion then shows the view model
				// restoring the choice.
				viewModel.PopulateCurrentDocumentsCommand.Execute();

				Assert.Equal(@"C:\Letters\Lease.docx", viewModel.ExistingFileName);
				Assert.True(viewModel.UseExistingFile);
				// Still two entries, not four, so each listing replaces the list instead of adding
				// to it.
				Assert.Equal(2, viewModel.CurrentDocuments.Count);
			}
		}

		[Fact]
		public void TypeChanged_ToOneWhoseFileExists_RefusesOk()
		{
			var viewModel = new WorkspaceNewTemplateViewModel(null);
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			using (var content = new FileSystemContentRepository())
			{
				var context = new WorkspaceNewTemplateRequestContext("New Template", content, new TemplateProperties(), new OpenInWord()) { WorkspaceFolderPath = folder };
				viewModel.OnDialogOpened(new DialogParameters { { "Context", context } });
				// The clashing file is created after the dialog opens and before the type changes,
				// so only the type change can reveal it.
				File.WriteAllText(Path.Combine(folder, "Letter" + Util.GetFileExt(FileType.PlainTextTemplate)), string.Empty);

				viewModel.TemplateFilePath = "Letter";
				// With the type the dialog starts with, "Letter" clashes with no file, so OK is
				// allowed.
				Assert.True(viewModel.OkCommand.CanExecute());
				viewModel.TemplateType = FileType.PlainTextTemplate;

				// The type change adds that type's extension to the name, which now matches the
				// file created above, so OK is refused.
				Assert.Equal("Letter" + Util.GetFileExt(FileType.PlainTextTemplate), viewModel.TemplateFilePath);
				Assert.False(viewModel.OkCommand.CanExecute());
			}
			Directory.Delete(folder, true);
		}
	}
}

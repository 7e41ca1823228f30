using System.Collections.Generic;
using System.Collections.Specialized;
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
				viewModel.ExistingFileName = viewModel.CurrentDocuments[1];
				viewModel.PopulateCurrentDocumentsCommand.Execute();

				Assert.Equal(@"C:\Letters\Lease.docx", viewModel.ExistingFileName);
				Assert.True(viewModel.UseExistingFile);
				Assert.Equal(2, viewModel.CurrentDocuments.Count);
			}
		}
	}
}

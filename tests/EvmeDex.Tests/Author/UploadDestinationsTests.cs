/*
 * Drives the upload destinations view model the way the dialog's buttons would. The commands are
 * bound before OnDialogOpened loads the destinations, so their enabled state can only arrive
 * through CanExecuteChanged. Selecting, clearing and deleting check the edit and delete buttons.
 * Moving the first of two destinations down checks move-down, which turns off once the selection
 * is last.
 */
using EvmeDex.Platform;
using EvmeDex.Platform.Author.Views.Upload;
using EvmeDex.Platform.Utility;
using Prism.Commands;
using Prism.Services.Dialogs;
using Xunit;

namespace EvmeDex.Tests.Author
{
	/// <summary>
	/// The "UploadDestinationsView" dialog as WorkspaceViewModel.ManageUploadDestinations opens it. A button
	/// reads its command's CanExecute when bound and again only on CanExecuteChanged; Button stands for that.
	/// </summary>
	public class UploadDestinationsTests
	{
		private sealed class Button
		{
			private readonly DelegateCommand _command;

			public Button(DelegateCommand command)
			{
				_command = command;
				// Read once here. After that only CanExecuteChanged updates it, so a selection
				// change that raises no event leaves IsEnabled stale and the asserts below fail.
				IsEnabled = command.CanExecute();
				command.CanExecuteChanged += (s, e) => IsEnabled = command.CanExecute();
			}

			public bool IsEnabled { get; private set; }

			public void Click()
			{
				// A disabled button ignores clicks, so clicking with no selection, or after the
				// last delete, must not reach Execute.
				if (IsEnabled)
					_command.Execute();
			}
		}

		[Fact]
		public void EditAndDelete_FollowTheSelection_AndDeleteIsOffOnceTheLastDestinationIsGone()
		{
			var properties = new AuthorWorkspaceProperties();
			properties.UploadDestinations.Add(new UploadDestination { Name = "Office hub", UploadUrl = "http://127.0.0.1:1/" });
			var viewModel = new UploadDestinationsViewModel(null);
			var edit = new Button(viewModel.EditUploadSiteCommand);
			var delete = new Button(viewModel.DeleteUploadSiteCommand);

			// Loads the properties' destinations and selects the first one, which turns edit and
			// delete on.
			viewModel.OnDialogOpened(new DialogParameters { { "Context", new ManageUploadDestinationsRequestContext("Upload Destinations", properties, false) } });
			Assert.Equal("Office hub", viewModel.SelectedUploadSite.Name);
			Assert.True(edit.IsEnabled);
			Assert.True(delete.IsEnabled);

			viewModel.SelectedUploadSite = null;
			Assert.False(edit.IsEnabled);
			Assert.False(delete.IsEnabled);

			viewModel.SelectedUploadSite = properties.UploadDestinations[0];
			delete.Click();
			Assert.Empty(properties.UploadDestinations);
			Assert.Null(viewModel.SelectedUploadSite);
			Assert.False(edit.IsEnabled);
			Assert.False(delete.IsEnabled);
			// Ignored because delete is off, so the unsaved flag checked next still comes from the
			// first delete.
			delete.Click();
			Assert.True(viewModel.HasUnsavedChanges);
		}

		[Fact]
		public void MoveDown_IsOffWithoutASelection_AndMovesTheSelectedDestination()
		{
			var properties = new AuthorWorkspaceProperties();
			properties.UploadDestinations.Add(new UploadDestination { Name = "First", UploadUrl = "http://127.0.0.1:1/" });
			properties.UploadDestinations.Add(new UploadDestination { Name = "Second", UploadUrl = "http://127.0.0.1:2/" });
			var viewModel = new UploadDestinationsViewModel(null);
			var moveDown = new Button(viewModel.MoveDownCommand);
			viewModel.OnDialogOpened(new DialogParameters { { "Context", new ManageUploadDestinationsRequestContext("Upload Destinations", properties, false) } });

			viewModel.SelectedUploadSite = null;
			Assert.False(moveDown.IsEnabled);
			moveDown.Click();

			// After the move the selected destination is the second of two, the last place, so
			// move-down turns off.
			viewModel.SelectedUploadSite = viewModel.UploadSites[0];
			moveDown.Click();
			Assert.Equal("Second", viewModel.UploadSites[0].Name);
			Assert.False(moveDown.IsEnabled);
		}
	}
}

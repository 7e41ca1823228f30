using System.Collections.ObjectModel;
using System.Windows.Input;
using EvmeDex.Platform.Views.Developer;
using Xunit;

namespace EvmeDex.Tests.ViewsDeveloper
{
	public class AdditionalFilesTests
	{
		[Fact]
		public void TemplateProperties_RemoveOfAnAdditionalFile_WaitsForASelection()
		{
			// The template properties dialog's additional templates list, as OnDialogOpened fills it.
			var files = new AdditionalTemplatesViewModel { Files = new ObservableCollection<string> { "Letter.docx" } };
			ICommand remove = files.RemoveFileCommand;

			// The Remove button passes the list's selection (none yet).
			Assert.False(remove.CanExecute(null));

			files.SelectedFile = "Letter.docx";
			Assert.True(remove.CanExecute(null));
			remove.Execute(null);
			Assert.Empty(files.Files);
		}
	}
}

using System.IO;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Options;
using Xunit;

namespace EvmeDex.Tests.Views
{
	public class OptionsPageTests
	{
		private static readonly string Rooted = Path.Combine(Path.GetTempPath(), "EvmeDexWorkspaceOptionsTest");

		[Fact]
		public void WorkspaceOptions_SavesTheLocationAndANewPageLoadsIt()
		{
			IOptionsModel options = OptionsModel.GetStaticInstance();
			var page = new WorkspaceOptionsViewModel(options);
			page.DefaultWorkspaceLocation = Rooted;

			Assert.True(page.CanSaveChanges());
			page.SaveChanges();

			Assert.Equal(Rooted, options.GetRegString("Locations", "Workspace Files"));
			Assert.Equal(Rooted, new WorkspaceOptionsViewModel(options).DefaultWorkspaceLocation);
		}

		[Fact]
		public void WorkspaceOptions_AnInvalidLocationIsReportedAndNotSaved()
		{
			IOptionsModel options = OptionsModel.GetStaticInstance();
			options.WriteRegString("Locations", "Workspace Files", Rooted);

			// Typed in: validated at once.
			var page = new WorkspaceOptionsViewModel(options);
			page.DefaultWorkspaceLocation = "relative" + Path.DirectorySeparatorChar + "folder";
			Assert.True(page.HasErrors);
			Assert.False(string.IsNullOrEmpty(page.DefaultWorkspaceLocationError));
			Assert.False(page.CanSaveChanges());
			page.SaveChanges();
			Assert.Equal(Rooted, options.GetRegString("Locations", "Workspace Files"));

			// Stored: loaded unchecked, caught when the page is about to save.
			options.WriteRegString("Locations", "Workspace Files", "relative");
			var reloaded = new WorkspaceOptionsViewModel(options);
			Assert.False(reloaded.HasErrors);
			Assert.False(reloaded.CanSaveChanges());
			Assert.True(reloaded.HasErrors);
		}
	}
}

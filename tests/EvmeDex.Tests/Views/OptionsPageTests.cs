/*
 * Tests the workspace options page and the Options dialog against the shared static options model.
 * Both store the workspace folder under "Locations"/"Workspace Files". A typed location is
 * validated when set. A stored location is checked only when the page asks whether it can save.
 * The dialog's OK saves no page while any page fails, so one bad folder keeps even the valid
 * General change unsaved.
 */
using System.IO;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Options;
using Xunit;

namespace EvmeDex.Tests.Views
{
	public class OptionsPageTests
	{
		/// <summary>
		/// An absolute temp path, so it passes the page's location check.
		/// </summary>
		private static readonly string Rooted = Path.Combine(Path.GetTempPath(), "EvmeDexWorkspaceOptionsTest");

		[Fact]
		public void WorkspaceOptions_SavesTheLocationAndANewPageLoadsIt()
		{
			IOptionsModel options = OptionsModel.GetStaticInstance();
			var page = new WorkspaceOptionsViewModel(options);
			page.DefaultWorkspaceLocation = Rooted;

			// The page must report it can save before SaveChanges writes the value.
			Assert.True(page.CanSaveChanges());
			page.SaveChanges();

			Assert.Equal(Rooted, options.GetRegString("Locations", "Workspace Files"));
			// A fresh page reads the saved value back, which proves it went to the store rather
			// than staying in the old page.
			Assert.Equal(Rooted, new WorkspaceOptionsViewModel(options).DefaultWorkspaceLocation);
		}

		[Fact]
		public void WorkspaceOptions_AnInvalidLocationIsReportedAndNotSaved()
		{
			IOptionsModel options = OptionsModel.GetStaticInstance();
			// The store is seeded with a valid folder so the next steps can show it stays
			// unchanged.
			options.WriteRegString("Locations", "Workspace Files", Rooted);

			// Typed in: validated at once.
			var page = new WorkspaceOptionsViewModel(options);
			// A relative path fails at once: HasErrors turns true and the error text is filled.
			page.DefaultWorkspaceLocation = "relative" + Path.DirectorySeparatorChar + "folder";
			Assert.True(page.HasErrors);
			Assert.False(string.IsNullOrEmpty(page.DefaultWorkspaceLocationError));
			Assert.False(page.CanSaveChanges());
			// SaveChanges is called despite the error, and the stored value stays Rooted.
			page.SaveChanges();
			Assert.Equal(Rooted, options.GetRegString("Locations", "Workspace Files"));

			// Stored: loaded unchecked, caught when the page is about to save.
			options.WriteRegString("Locations", "Workspace Files", "relative");
			// The page loads a stored "relative" without validating it, so HasErrors starts false.
			var reloaded = new WorkspaceOptionsViewModel(options);
			Assert.False(reloaded.HasErrors);
			// CanSaveChanges runs the check, returns false and sets HasErrors as a side effect.
			Assert.False(reloaded.CanSaveChanges());
			Assert.True(reloaded.HasErrors);
		}

		[Fact]
		public void Options_OkWithAStoredFolderThatFailsSavesNoPage()
		{
			IOptionsModel options = OptionsModel.GetStaticInstance();
			// Both original values are read first so finally can put them back.
			string folder = options.GetRegString("Locations", "Workspace Files");
			string notices = options.GetRegString("Window", "Show Workspace Services Notifications");
			try
			{
				options.WriteRegString("Locations", "Workspace Files", "relative");
				options.WriteRegBool("Window", "Show Workspace Services Notifications", true);
				// OnDialogOpened would also make the Script Editor page, which needs WPF: the two pages are set here.
				var context = new OptionsRequestContext("Options");
				var dialog = new OptionsViewModel(options) { Context = context };
				var general = new GeneralOptionsViewModel(options);
				// Pages[0] is set to the General page and Pages[1] to the Workspace page.
				dialog.Pages[0].Model = general;
				dialog.Pages[1].Model = new WorkspaceOptionsViewModel(options);
				// The General page changes the notices setting from true to false. That change
				// would be written if the dialog saved.
				general.ShowDevSrvTrayNotices = false;

				dialog.OkCommand.Execute();

				// The setting is still true because the Workspace page's stored "relative" fails,
				// and OK saves no page.
				Assert.True(options.GetRegBool("Window", "Show Workspace Services Notifications", false));
				// The request context is left unconfirmed when OK fails.
				Assert.False(context.Confirmed);
			}
			finally
			{
				// An absent value reads as empty: null deletes it again.
				options.WriteRegString("Locations", "Workspace Files", folder == "" ? null : folder);
				// The same restore for the notices value.
				options.WriteRegString("Window", "Show Workspace Services Notifications", notices == "" ? null : notices);
			}
		}
	}
}

using System;
using System.IO;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using Xunit;

namespace EvmeDex.Tests.ViewsDeveloper
{
	public class ComponentStudioTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "evmedex-studio-" + Guid.NewGuid().ToString("N"));

		public ComponentStudioTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		[Fact]
		public async Task VariableAndDialog_CreatedInTheStudiosContext_AreSavedToTheComponentFile()
		{
			string cmpPath = Path.Combine(_folder, "Letter.cmp");
			using (var content = new FileSystemContentRepository())
			{
				await content.CreateComponentRepositoryAsync(cmpPath);
				// The context Component Studio edits (Author opens a .cmp file the same way, for editing).
				IComponentRepositoryContext context = await content.GetComponentRepositoryContextAsync(cmpPath, AccessMode.ReadWrite);
				context.Repository.Add(new TextVariable("Client Name"));
				context.Repository.Add(new Dialog("Client Details") { Title = "About the client" });
				Assert.True(context.IsModified);

				await context.SaveChangesAsync();
				Assert.False(context.IsModified);
			}

			using (var content = new FileSystemContentRepository())
			{
				IComponentRepositoryContext context = await content.GetComponentRepositoryContextAsync(cmpPath, AccessMode.ReadOnly);
				Assert.NotNull(context.FindComponent("Client Name", CompType.textVarType));
				var dialog = (Dialog)context.FindComponent("Client Details", CompType.variableListType);
				Assert.Equal("About the client", dialog.Title);
			}
		}

		[Fact]
		public async Task Rename_ToTheNameOfAnotherComponent_IsRefused()
		{
			string cmpPath = Path.Combine(_folder, "Shared.cmp");
			using (var content = new FileSystemContentRepository())
			{
				await content.CreateComponentRepositoryAsync(cmpPath);
				IComponentRepositoryContext context = await content.GetComponentRepositoryContextAsync(cmpPath, AccessMode.ReadWrite);
				context.Repository.Add(new TextVariable("Client Name"));
				context.Repository.Add(new NumberVariable("Fee"));

				var rename = new RenameData(context.GetDescriptor(context.FindComponent("Fee")), context);
				rename.NewName = "Client Name";
				Assert.True(rename.HasNameClash);
				Assert.False(rename.IsNewNameValid);

				rename.NewName = "Hourly Fee";
				Assert.False(rename.HasNameClash);
				Assert.True(rename.IsNewNameValid);
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform;
using EvmeDex.Platform.Author;
using EvmeDex.Platform.Author.Files;
using EvmeDex.Platform.Author.Models;
using EvmeDex.Platform.Author.Views.Publishing;
using EvmeDex.Platform.Author.Views.Workspace;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Common;
using Xunit;

namespace EvmeDex.Tests.Author
{
	/// <summary>
	/// Author's workspace jobs below its view models: WorkspaceViewModel builds a WPF collection view
	/// (System.Windows.Data) and can't be made under Mono, so the tests take the steps its commands take,
	/// on the model App.CreateWorkspaceWindow makes (WorkspaceModel.CreateModelAsync with the App's
	/// FileSystemContentRepository) and on the classes the view model hands on to. Author's internal
	/// classes are reached by reflection: Author.exe carries a WPF assembly attribute, so Mono can't read
	/// an InternalsVisibleTo from it.
	/// </summary>
	public class AuthorWorkspaceTests : IDisposable
	{
		private sealed class NoWindows : IOpenFileService
		{
			public Task<ITopLevelWindow> OpenFileAsync(CommandSwitchParser commandLine, bool openInNewWindow) => Task.FromResult<ITopLevelWindow>(null);
		}

		private sealed class Reports<T> : IProgress<T>
		{
			public readonly List<T> Items = new List<T>();
			public void Report(T value) { lock (Items) Items.Add(value); }
		}

		private readonly string _root = Path.Combine(Path.GetTempPath(), "author-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(_root))
				Directory.Delete(_root, true);
		}

		/// <summary>What WorkspaceViewModel.NewWorkspace does once "NewWorkspaceView" is confirmed.</summary>
		private async Task<string> NewWorkspaceAsync(string name)
		{
			var folder = Path.Combine(_root, name);
			Directory.CreateDirectory(folder);
			await WorkspacePropertiesFile.CreateWorkspacePropertiesFile(Path.Combine(folder, "AuthorWorkspace.hdw"));
			Directory.CreateDirectory(AuthorWorkspaceUtilities.GetEvmeDexSubFolder(folder)).Attributes |= FileAttributes.Hidden;
			Directory.CreateDirectory(AuthorWorkspaceUtilities.GetGeneratedFilesPath(folder));
			Directory.CreateDirectory(AuthorWorkspaceUtilities.GetDatabasePath(folder));
			Directory.CreateDirectory(AuthorWorkspaceUtilities.GetRemovedTemplatesPath(folder));
			Directory.CreateDirectory(AuthorWorkspaceUtilities.GetLocalTemplatePackagesPath(folder));
			return folder;
		}

		private static readonly Assembly Author = typeof(IWorkspaceModel).Assembly;

		private static async Task<IWorkspaceModel> OpenAsync(string folder)
		{
			var create = Author.GetType("EvmeDex.Platform.Author.Models.WorkspaceModel").GetMethod("CreateModelAsync", BindingFlags.Static | BindingFlags.NonPublic);
			var task = (Task)create.Invoke(null, new object[] { folder, new FileSystemContentRepository(), new NoWindows() });
			await task;
			return (IWorkspaceModel)task.GetType().GetProperty("Result").GetValue(task);
		}

		private static void WriteTemplate(string folder, string fileName, string pointedToCmp, params string[] additionalTemplates)
		{
			File.WriteAllText(Path.Combine(folder, fileName), "«template»");
			var properties = new TemplateProperties { TemplateTitle = fileName, PointedToCmp = pointedToCmp };
			if (additionalTemplates.Length > 0)
				properties.AdditionalTemplates = additionalTemplates;
			TemplatePropertiesXmlSerializer.SerializeTemplateProperties(Path.Combine(folder, fileName) + ".config", properties);
		}

		[Fact]
		public async Task NewWorkspace_IsMadeInTheFolder_AndOpensAsTheAppOpensIt()
		{
			var folder = await NewWorkspaceAsync("Contracts");

			Assert.True(AuthorWorkspaceUtilities.WorkspaceConfigExists(folder));
			Assert.True(AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(folder, out _));
			using (var model = await OpenAsync(folder))
			{
				Assert.Equal("Contracts", model.WorkspaceName);
				Assert.Empty(model.WorkspaceProperties.UploadDestinations);
				Assert.False(string.IsNullOrEmpty(model.WorkspaceProperties.AuthorWorkspaceId));
			}
		}

		[Fact]
		public async Task AFolderWithoutItsWorkspaceFile_DoesNotOpen()
		{
			var folder = Directory.CreateDirectory(Path.Combine(_root, "Empty")).FullName;

			await Assert.ThrowsAsync<FileNotFoundException>(() => OpenAsync(folder));
		}
	}
}

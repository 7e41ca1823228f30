/*
 * Exercises Component Studio's editing pieces against real component files in a per-test temporary
 * folder. It covers saving and reloading components through FileSystemContentRepository, the table
 * editor's column grid, wrapped string rows, rename name-clash checks, and the Rename dialog's
 * choice of templates to rewrite. The constructor creates the folder and Dispose deletes it with
 * its contents. Tests that need a component file create it with CreateComponentRepositoryAsync
 * before opening a context on it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using Prism.Services.Dialogs;
using Xunit;

namespace EvmeDex.Tests.ViewsDeveloper
{
	public class ComponentStudioTests : IDisposable
	{
		/// <summary>
		/// A new GUID per instance. xUnit builds a fresh instance for each test, so no two tests
		/// share a folder.
		/// </summary>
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
			// The first repository writes and is disposed before the second opens the same file
			// read-only, so the second block's assertions read what was saved.
			using (var content = new FileSystemContentRepository())
			{
				await content.CreateComponentRepositoryAsync(cmpPath);
				// The context Component Studio edits (Author opens a .cmp file the same way, for editing).
				IComponentRepositoryContext context = await content.GetComponentRepositoryContextAsync(cmpPath, AccessMode.ReadWrite);
				context.Repository.Add(new TextVariable("Client Name"));
				context.Repository.Add(new Dialog("Client Details") { Title = "About the client" });
				Assert.True(context.IsModified);

				// Saving clears IsModified, which the two additions had set.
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
		public void TableColumns_InTheTableEditor_AreMovedInsertedDeletedAndChecked()
		{
			var table = new TableVariable("Children");
			table.AddField("Name", ValType.Text);
			table.AddField("Age", ValType.Number);
			// As TableVariableVM.UpdateComponentAsync hands its table to the column grid.
			var columns = new RecordDefinitionViewModel(NameKind.RecordField) { RecordComponent = table };
			// There are three rows for two fields: the grid holds one row more than the table has
			// fields.
			Assert.Equal(3, columns.FieldsWithValidation.Count);

			columns.SelectedIndex = 0;
			// Row 0 cannot move up. Moving it down swaps Name and Age in the table itself, not
			// only in the grid.
			Assert.False(columns.MoveItemUpCommand.CanExecute());
			columns.MoveItemDownCommand.Execute();
			Assert.Equal(new[] { "Age", "Name" }, table.Fields.Select(f => f.Name));

			columns.SelectedIndex = 1;
			// Inserting at selected index 1 puts a field with an empty name between Age and Name.
			columns.InsertItemCommand.Execute();
			Assert.Equal(new[] { "Age", "", "Name" }, table.Fields.Select(f => f.Name));
			// One blank column at a time.
			Assert.False(columns.InsertItemCommand.CanExecute());

			// Naming the new column Age duplicates row 0's name. Only the later row, index 1,
			// reports the error.
			table.Fields[1].Name = "Age";
			Assert.True(columns.FieldsWithValidation[1].HasErrors);
			Assert.False(columns.FieldsWithValidation[0].HasErrors);

			// Deleting removes the duplicate Age row, and with it gone row 0 shows no error.
			columns.DeleteItemCommand.Execute();
			Assert.Equal(new[] { "Age", "Name" }, table.Fields.Select(f => f.Name));
			Assert.False(columns.FieldsWithValidation[0].HasErrors);

			// The grid replacing a row hands the new row's column to the table.
			columns.FieldsWithValidation[0] = new RecordDefinitionValidation(NameKind.RecordField) { Value = new RecordFieldDef("Surname", ValType.Text) };
			// Replacing grid row 0 replaces the table's first field, so Age becomes Surname. The
			// grid still keeps one row beyond the two fields.
			Assert.Equal(new[] { "Surname", "Name" }, table.Fields.Select(f => f.Name));
			Assert.Equal(3, columns.FieldsWithValidation.Count);

			// Clearing the table rebuilds the grid; a row the grid then deletes leaves the table once.
			table.ClearFields();
			table.AddField("Name", ValType.Text);
			table.AddField("Age", ValType.Number);
			// After ClearFields and two AddField calls, the grid is built again as Name and Age.
			// Removing grid row 0 takes Name out of the table exactly once, leaving Age alone.
			columns.FieldsWithValidation.RemoveAt(0);
			Assert.Equal(new[] { "Age" }, table.Fields.Select(f => f.Name));
		}

		[Fact]
		public void StringRows_TheBlankRowFilledIn_JoinsTheSourceAndANewBlankRowFollows()
		{
			var source = new ObservableCollection<string> { "Red" };
			var rows = new ValueWrappedObservableCollection<string, StringValueWrapper>(() => new StringValueWrapper());
			// Initialize wraps Red and appends a blank wrapper, so index 1 exists although the
			// source has one item.
			rows.Initialize(source, null);

			// Filling the blank row appends Green to the source.
			rows.WrappedCollection[1].Value = "Green";
			Assert.Equal(new[] { "Red", "Green" }, source);
			source.RemoveAt(0);
			// Removing Red from the source drops its wrapper, Green moves to index 0, and a row
			// with a null value follows it again.
			Assert.Equal(new[] { "Green", null }, rows.WrappedCollection.Select(r => r.Value));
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

				// RenameData starts from Fee's descriptor. Each NewName assignment is followed by
				// reading the clash and validity flags.
				var rename = new RenameData(context.GetDescriptor(context.FindComponent("Fee")), context);
				rename.NewName = "Client Name";
				Assert.True(rename.HasNameClash);
				Assert.False(rename.IsNewNameValid);

				rename.NewName = "Hourly Fee";
				Assert.False(rename.HasNameClash);
				Assert.True(rename.IsNewNameValid);
			}
		}

		[Fact]
		public async Task Rename_TemplateUntickedInTheDialog_IsNotRewritten()
		{
			string cmpPath = Path.Combine(_folder, "Shared.cmp");
			using (var content = new FileSystemContentRepository())
			{
				await content.CreateComponentRepositoryAsync(cmpPath);
				IComponentRepositoryContext context = await content.GetComponentRepositoryContextAsync(cmpPath, AccessMode.ReadWrite);
				context.Repository.Add(new TextVariable("Client Name"));
				string letter = Path.Combine(_folder, "Letter.ttx"), notice = Path.Combine(_folder, "Notice.ttx");
				// As ComponentStudioViewModel.RaiseRenameComponentsRequestAsync opens the Rename dialog.
				var request = new RenameComponentsRequestContext(new[] { context.GetDescriptor(context.FindComponent("Client Name")) }, context.Repository,
					new ComponentReference[] { new TemplateToComponentReference(letter), new TemplateToComponentReference(notice) }, new[] { Util.GetFileType(letter) });
				// The request lists both templates as referencing Client Name and carries the file
				// type of Letter.ttx. OnDialogOpened takes the request from the Context key.
				var dialog = new RenameComponentsViewModel();
				dialog.OnDialogOpened(new DialogParameters { { "Context", request } });
				request.RenameDataList.Single().NewName = "Customer Name";
				// Once a new name is given, every template row can be updated and is ticked.
				Assert.All(dialog.TemplateReferences, t => Assert.True(t.Update && t.CanUpdate));

				dialog.TemplateReferences.Single(t => t.FileName == "Notice.ttx").Update = false;
				// OK confirms the request and keeps only the rows still ticked, so Notice.ttx is
				// left out of the files to update.
				dialog.OkCommand.Execute();

				Assert.True(request.Confirmed);
				Assert.Equal(new[] { letter }, request.TmplFilesNeedingRefsUpdated);
			}
		}
	}
}

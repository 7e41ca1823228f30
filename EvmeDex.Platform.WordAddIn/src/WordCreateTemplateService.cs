using System;
using System.IO;
using System.Linq;
using Prism.Events;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.WordAddIn.Properties;
using Microsoft.Win32;
using Word = Microsoft.Office.Interop.Word;
using System.Runtime.ExceptionServices;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.WordAddIn {
	/// <summary>
	/// Creates templates from a Word range, from an existing file or from a span of the active
	/// document, and saves the active template under a new path, choosing the same-folder,
	/// other-workspace or plain-folder route.
	/// </summary>
	internal sealed class WordCreateTemplateService : CreateTemplateService, IWordCreateTemplateService {
		/// <summary>
		/// A null basedOnRange gives a template with no copied content. makeVisible is passed
		/// through to the add-in's CreateTemplate.
		/// </summary>
		public async Task<Word.Document> CreateTemplateFromRangeAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, Word.Range basedOnRange, bool makeVisible = true) {
			#region Validate inputs

			// Validate the workspaceFolderPath
			if (workspaceFolderPath == null) { throw new ArgumentNullException("workspaceFolderPath"); }
			// A null path gets ArgumentNullException from the check above; an empty or all-space
			// path gets ArgumentException here.
			if (String.IsNullOrWhiteSpace(workspaceFolderPath)) { throw new ArgumentException("Workspace folder path cannot be white space.", "workspaceFolderPath"); }

			// Validate the templateFileName
			if (templateFileName == null) { throw new ArgumentNullException("templateFileName"); }
			if (String.IsNullOrWhiteSpace(templateFileName)) { throw new ArgumentException("Template file name cannot be white space.", "templateFileName"); }

			// Validate the templateProperties
			if (templateProperties == null) { throw new ArgumentNullException("templateProperties"); }

			// We purposefully do not validate the basedOnRange since it is allowed to be null.

			#endregion Validate inputs

			var helper = new TemplateCreationHelper(workspaceFolderPath, templateFileName, templateProperties);

			try {
				// Initialize the synchronization context
				WordTemplateView.InitializeSynchronizationContext();

				// Create the template and associated files
				var document = await CreateTemplateAndAssociatedFiles(helper, templateProperties, null, makeVisible);

				// If this template is being created from a selection, update the files now with the selection.
				if (basedOnRange != null) {
					// Replaces the whole body of the new document with the formatted contents of
					// the given range, so the template starts as a copy of the selection.
					document.Content.FormattedText = basedOnRange;
					var lastPara = document.Paragraphs.Last.Range;
					// A paragraph whose range spans exactly one character holds only its paragraph
					// mark. Copying a range adds such an empty trailing paragraph, so it is
					// removed; a last paragraph with any text is kept.
					if (lastPara.Start + 1 == lastPara.End) {
						lastPara.Delete();
					}
					// Saves only when content was copied in; without a range the document is left
					// as created.
					document.Save();
				}

				// Return the document
				return document;
			} catch {
				// Any failure after the helper exists, including during the await, undoes what the
				// helper set up, and the original exception is rethrown unchanged.
				helper.Rollback();
				throw;
			}
		}
		/// <summary>
		/// Unlike the range variant, the new document is always made visible and is not returned to
		/// the caller.
		/// </summary>
		public async Task CreateTemplateFromFileAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, string basedOnFileName) {
			#region Validate inputs

			// Validate the workspaceFolderPath
			if (workspaceFolderPath == null) { throw new ArgumentNullException("workspaceFolderPath"); }
			if (String.IsNullOrWhiteSpace(workspaceFolderPath)) { throw new ArgumentException("Workspace folder path cannot be white space.", "workspaceFolderPath"); }

			// Validate the templateFileName
			if (templateFileName == null) { throw new ArgumentNullException("templateFileName"); }
			if (String.IsNullOrWhiteSpace(templateFileName)) { throw new ArgumentException("Template file name cannot be white space.", "templateFileName"); }

			// Validate the templateProperties
			if (templateProperties == null) { throw new ArgumentNullException("templateProperties"); }

			// Validate the basedOnFileName
			if (basedOnFileName == null) { throw new ArgumentNullException("basedOnFileName"); }
			if (String.IsNullOrWhiteSpace(basedOnFileName)) { throw new ArgumentException("Based on file name cannot be white space.", "basedOnFileName"); }

			#endregion Validate inputs

			// The helper is built before the try so that Rollback can reach whatever was created
			// before a failure.
			var helper = new TemplateCreationHelper(workspaceFolderPath, templateFileName, templateProperties);

			try {
				// Initialize the synchronization context
				WordTemplateView.InitializeSynchronizationContext();

				// Create the template and associated files
				await CreateTemplateAndAssociatedFiles(helper, templateProperties, basedOnFileName, true);
			} catch {
				helper.Rollback();
				throw;
			}
		}
		/// <summary>
		/// A span with rangeStart equal to rangeEnd is allowed and yields an empty template. For
		/// example, 10 and 10 pass the checks but create no range, while 10 and 25 copy characters
		/// 10 to 24.
		/// </summary>
		public async Task CreateInsertedTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, int rangeStart, int rangeEnd) {
			#region Validate inputs

			// Validate the workspaceFolderPath
			if (workspaceFolderPath == null) { throw new ArgumentNullException("workspaceFolderPath"); }
			if (String.IsNullOrWhiteSpace(workspaceFolderPath)) { throw new ArgumentException("Workspace folder path cannot be white space.", "workspaceFolderPath"); }

			// Validate the templateFileName
			if (templateFileName == null) { throw new ArgumentNullException("templateFileName"); }
			if (String.IsNullOrWhiteSpace(templateFileName)) { throw new ArgumentException("Template file name cannot be white space.", "templateFileName"); }

			// Validate the templateProperties
			if (templateProperties == null) { throw new ArgumentNullException("templateProperties"); }

			// Validate the range start
			if (rangeStart < 0 || rangeStart > rangeEnd) { throw new ArgumentOutOfRangeException("rangeStart"); }

			// Validate the range end
			if (rangeEnd < 0) { throw new ArgumentOutOfRangeException("rangeEnd"); }

			#endregion Validate inputs

			// Get the document that the template is based on
			var document = Globals.ThisAddIn.Application.ActiveDocument;

			// We're going to keep going with only the active document
			try {
				// Get the custom range contents
				Microsoft.Office.Interop.Word.Range customRange = null;
				// An empty span passes a null range on, which skips the copy and the save in
				// CreateTemplateFromRangeAsync.
				if (rangeEnd > rangeStart) {
					customRange = document.Range(rangeStart, rangeEnd);
				}

				// Create the template from the range contents
				var template = await CreateTemplateFromRangeAsync(workspaceFolderPath, templateFileName, templateProperties, customRange, false);

				// Close the created document
				object saveChanges = Word.WdSaveOptions.wdSaveChanges;
				// Type.Missing stands in for the optional interop arguments, so Word uses its own
				// defaults for format and routing.
				object missingValue = Type.Missing;
				// The hidden new document is saved and closed here. The finally block then brings
				// the original document back to the front, whether or not this succeeded.
				template.Close(ref saveChanges, ref missingValue, ref missingValue);
			} finally {
				// We activate the document one last time to make it look like the user didn't lose anything
				document.Activate();
			}
		}

		/// <summary>
		/// Creates the settings and component files first, then, with source control on, an empty
		/// template file so there is something to add, and only then has Word build the document at
		/// that path. The document comes back open; callers own closing it.
		/// </summary>
		private async Task<Word.Document> CreateTemplateAndAssociatedFiles(TemplateCreationHelper helper, TemplateProperties templateProperties, string basedOnFileName, bool makeVisible) {
			// Save the template properties and create the component collection in parallel.
			await Task.WhenAll(new Task[]{
				Globals.ThisAddIn.ContentRepository.CreateTemplatePropertiesAsync(helper.TemplateFilePath, templateProperties),
				Globals.ThisAddIn.ContentRepository.CreateComponentRepositoryAsync(helper.TemplateFilePath, templateProperties)
			});

			// If we're using source control then we need to touch the file so that we have something to add to source control
			if (helper.IsSourceControlEnabled) {
				// The empty file only exists so source control has something to add; Word writes
				// the real content to the same path afterwards.
				using (File.Create(helper.TemplateFilePath)) { }
				helper.AddAllFilesToSourceControl();
			}

			// Create the new template using the Word Add-In
			var template = Globals.ThisAddIn.CreateTemplate(helper.TemplateFilePath, templateProperties.TemplateTitle, templateProperties.TemplateDescription, basedOnFileName, makeVisible);

			// With source control off, no file exists until CreateTemplate writes one.
			return template;
		}
		#region SaveTemplateAs

		/// <summary>
		/// Saves the active <paramref name="templateContext"/> as <paramref name="saveAsFilePath"/>.
		/// </summary>
		/// <param name="templateContext">The template context to save.</param>
		/// <param name="saveAsFilePath">The file path to save as.</param>
		public Task SaveTemplateAsAsync(string saveAsFilePath, ITemplateRepositoryContext templateContext) {
			#region Validate Arguments

			// Validate saveAsTemplatePath
			if (saveAsFilePath == null) { throw new ArgumentNullException("saveAsFilePath"); }
			// Path.GetDirectoryName is called on this value below, so only non-blank paths reach
			// that point.
			if (String.IsNullOrWhiteSpace(saveAsFilePath)) { throw new ArgumentException("Cannot be whitespace.", "saveAsFilePath"); }

			// Validate templateContext
			if (templateContext == null) { throw new ArgumentNullException("templateContext"); }

			#endregion Validate Arguments
			#region Validate Actions

			// Ensure that they are using the active document
			if (!Globals.ThisAddIn.Application.ActiveDocument.FullName.Equals(templateContext.FilePath, StringComparison.OrdinalIgnoreCase)) {
				// Save As always writes the active document, so a context for any other file would
				// store that document's settings and components under the wrong template.
				throw new InvalidOperationException("Cannot 'Save As' a template with a mis-matched template context.");
			}

			#endregion Validate Actions

			// Synchronize the Template View so that we will have all of the updates pulled into the active document
			WordTemplateView.InitializeSynchronizationContext();

			// If it's within the same workspace than that's easy
			if (Path.GetDirectoryName(saveAsFilePath).Equals(Path.GetDirectoryName(templateContext.FilePath), StringComparison.OrdinalIgnoreCase)) {
				// The check compares folders only. Saving to the same full path is turned into a
				// plain save in SaveAsToSameWorkspace.
				return SaveAsToSameWorkspace(templateContext, saveAsFilePath);
			}

			// If it's within another workspace then that's not too bad
			if (AuthorWorkspaceUtilities.WorkspaceConfigExists(Path.GetDirectoryName(saveAsFilePath))) {
				// A target folder that holds a workspace config counts as another workspace, even
				// if the template is not at its root.
				return SaveAsToDifferentWorkspace(templateContext, saveAsFilePath);
			}

			// If it's not within a workspace then that's the hard case
			return SaveAsToNonWorkspace(templateContext, saveAsFilePath);
		}
		#region SaveAs Methods

		/// <summary>
		/// Saves the <paramref name="templateContext"/> to <paramref name="saveAsFilePath"/>
		/// given that <paramref name="saveAsFilePath"/> is in the same workspace as <paramref name="templateContext"/>
		/// </summary>
		private async Task SaveAsToSameWorkspace(ITemplateRepositoryContext templateContext, string saveAsFilePath) {
			// SPECIAL CASE: If the new file path is the same as the old file path than they are effectively doing a 'Save'
			if (saveAsFilePath.Equals(templateContext.FilePath, StringComparison.OrdinalIgnoreCase)) {
				// The easiest thing to do would be to call the save changes
				await templateContext.SaveChangesAsync();
			}
			else {
				// Create a helper
				var helper = new TemplateCreationHelper(Path.GetDirectoryName(saveAsFilePath), Path.GetFileName(saveAsFilePath), templateContext.TemplateProperties);
				// The flag makes sure translation is only allowed again if it was actually
				// blocked, so a failure inside the block call does not lead to an unmatched allow.
				var backgroundTranslationBlocked = false;
				try {
					// Block background translation to avoid an exception while saving
					await BlockBackgroundTranslationAsync(helper.WorkspaceFolderPath, helper.TemplateFileName);
					backgroundTranslationBlocked = true;

					// Only the template itself and the template properties need to be saved, the components are up to date.
					await Task.WhenAll(new Task[]{
						SaveTemplatePropertiesAsync(templateContext, helper),
						templateContext.ComponentRepositoryContext.SaveChangesAsync(),
						SaveTemplateAsync(helper)
					});

					// Move the ViewModel to the new file path.
					await ChangeViewModel(templateContext.FilePath);
				} catch {
					// Rollback runs before the finally block allows translation again.
					helper.Rollback();
					throw;
				} finally {
					if (backgroundTranslationBlocked) await AllowBackgroundTranslationAsync(helper.WorkspaceFolderPath, helper.TemplateFileName);
				}
			}
		}
		/// <summary>
		/// Saves the <paramref name="templateContext"/> to <paramref name="saveAsFilePath"/>
		/// given that <paramref name="saveAsFilePath"/> is in a different workspace than <paramref name="templateContext"/>.
		/// </summary>
		private async Task SaveAsToDifferentWorkspace(ITemplateRepositoryContext templateContext, string saveAsFilePath) {
			// Create a helper
			var helper = new TemplateCreationHelper(Path.GetDirectoryName(saveAsFilePath), Path.GetFileName(saveAsFilePath), templateContext.TemplateProperties);
			// Same pattern as the same-workspace case: the flag guards the finally block against
			// an allow without a matching block.
			var backgroundTranslationBlocked = false;
			try {
				// Make sure the workspace manager is open for the target workspace
				await Globals.ThisAddIn.EnsureWorkspaceManagerOpen(helper.WorkspaceFolderPath);

				// Block background translation to avoid an exception while saving
				await BlockBackgroundTranslationAsync(helper.WorkspaceFolderPath, helper.TemplateFileName);
				backgroundTranslationBlocked = true;

				// Save everything in parallel
				await Task.WhenAll(new Task[]{
					SaveTemplatePropertiesAsync(templateContext, helper),
					SaveComponentsAsync(templateContext, helper),
					SaveTemplateAsync(helper)
				});

				// Move the ViewModel to the new file path.
				await ChangeViewModel(templateContext.FilePath);
			} catch {
				helper.Rollback();
				throw;
			} finally {
				if (backgroundTranslationBlocked) await AllowBackgroundTranslationAsync(helper.WorkspaceFolderPath, helper.TemplateFileName);
			}
		}
		/// <summary>
		/// Saves the <paramref name="templateContext"/> to <paramref name="saveAsFilePath"/>
		/// under the assumption that <paramref name="saveAsFilePath"/> is not within a workspace.
		/// </summary>
		private async Task SaveAsToNonWorkspace(ITemplateRepositoryContext templateContext, string saveAsFilePath) {
			// Create the helper
			var helper = new TemplateCreationHelper(Path.GetDirectoryName(saveAsFilePath), Path.GetFileName(saveAsFilePath), templateContext.TemplateProperties);

			// Save everything in parallel
			await Task.WhenAll(new Task[]{
				SaveTemplatePropertiesAsync(templateContext, helper),
				SaveComponentsAsync(templateContext, helper),
				SaveTemplateAsync(helper),
			});

			// Close the view to the original document as we are moving on to a new file
			WordTemplateView.GetTemplateView(templateContext.FilePath).DetachFromDocument();
		}

		#endregion SaveAs Methods
		#region SaveAs Subroutines

		/// <summary>
		/// Saves the template properties in <paramref name="templateContext"/> to the template's new location specified in <paramref name="helper"/>.
		/// </summary>
		private async Task SaveTemplatePropertiesAsync(ITemplateRepositoryContext templateContext, TemplateCreationHelper helper) {
			// If the config file already exists then we update it
			if (helper.ConfigFileExists) {
				// So we don't need to worry about scenarios with only reading and checking in.
				if (helper.IsSourceControlEnabled) {
					// Checkout the config file
					if (!await Globals.ThisAddIn.ContentRepository.CheckoutForEditAsync(helper.ConfigFilePath)) {
						// If we couldn't checkout the file them throw an exception
						throw new Exception(string.Format(Resources.CannotCheckOutError, helper.ConfigFilePath));
					}
				}
				// Ensure that the file is writable
				Util.MakeFileWritable(helper.ConfigFilePath);

				// Mark the template properties as modified
				templateContext.TemplateProperties.IsModified = true;
				// Save the new configuration
				await Globals.ThisAddIn.ContentRepository.SaveTemplatePropertiesAsync(helper.TemplateFilePath, templateContext.TemplateProperties);
			}
			else // Otherwise we create the file
			{
				// Save the new configuration
				await Globals.ThisAddIn.ContentRepository.CreateTemplatePropertiesAsync(helper.TemplateFilePath, templateContext.TemplateProperties);
				// Add the new configuration file to source control
				if (helper.IsSourceControlEnabled) helper.AddFileToSourceControl(helper.ConfigFileName);
			}
		}
		/// <summary>
		/// Saves the components in the <paramref name="templateContext"/> to the template's new location specified in <paramref name="helper"/>.
		/// </summary>
		private async Task SaveComponentsAsync(ITemplateRepositoryContext templateContext, TemplateCreationHelper helper) {
			// If the component file already exists then we update it
			if (helper.ComponentFileExists) {
				// So we don't need to worry about scenarios with only reading and checking in.
				if (helper.IsSourceControlEnabled) {
					// Checkout the component file
					if (!await Globals.ThisAddIn.ContentRepository.CheckoutForEditAsync(helper.ComponentFilePath)) {
						// If we couldn't checkout the file them throw an exception
						throw new Exception(string.Format(Resources.CannotCheckOutError, helper.ComponentFilePath));
					}
				}
				// Ensure that the file is writable
				Util.MakeFileWritable(helper.ComponentFilePath);

				// Save the new template component file
				await ComponentXmlSerializer.SerializeComponentCollectionAsync(helper.ComponentFilePath, templateContext.ComponentRepositoryContext.GetEffectiveCollection());
			}
			else // Otherwise we create the file
			{
				// Save the new template component file
				await ComponentXmlSerializer.SerializeComponentCollectionAsync(helper.ComponentFilePath, templateContext.ComponentRepositoryContext.GetEffectiveCollection());
				// Add the new template component file to source control
				if (helper.IsSourceControlEnabled) helper.AddFileToSourceControl(helper.ComponentFileName);
			}
		}
		/// <summary>
		/// Saves the active document to the template's new location specified in <paramref name="helper"/>.
		/// </summary>
		private async Task SaveTemplateAsync(TemplateCreationHelper helper) {
			// Make the existing file writeable
			if (helper.TemplateFileExists) {
				// So we don't need to worry about scenarios with only reading and checking in.
				if (helper.IsSourceControlEnabled) {
					// Checkout the template file
					if (!await Globals.ThisAddIn.ContentRepository.CheckoutForEditAsync(helper.TemplateFilePath)) {
						// If we couldn't checkout the file them throw an exception
						throw new Exception(string.Format(Resources.CannotCheckOutError, helper.TemplateFilePath));
					}
				}
				// Ensure that the file is writable
				Util.MakeFileWritable(helper.TemplateFilePath);
			}
			// If we're saving a completely new file that doesn't exist and there is source control enabled we pre-add the file to source control
			else if (helper.IsSourceControlEnabled) {
				// Create the file so that it can be added to source control
				using (File.Create(helper.TemplateFilePath)) { }

				// Add the file to source control
				helper.AddFileToSourceControl(helper.TemplateFileName);
			}

			// Save the file as send it straight to the template path
			var doc = Globals.ThisAddIn.Application.ActiveDocument;
			((dynamic)doc).SaveAs2(helper.TemplateFilePath, FileFormat: Word.WdSaveFormat.wdFormatXMLDocument);
		}
		/// <summary>
		/// Changes the view model for the template view referenced by the <paramref name="originalTemplateFilePath"/>.
		/// </summary>
		/// <param name="originalTemplateFilePath">The original template path referenced by the template view whose view model will be changed.</param>
		private async Task ChangeViewModel(string originalTemplateFilePath) {
			// We need to segment the old data template
			var view = WordTemplateView.GetTemplateView(originalTemplateFilePath);

			// Get the Template View Model
			var model = await WordTemplateView.CreateWordTemplateViewModel(Globals.ThisAddIn.Application.ActiveDocument, Globals.ThisAddIn.ContentRepository, Globals.ThisAddIn.DialogService, Globals.ThisAddIn.MergeTextService, Globals.ThisAddIn.AdvancedMergeFieldService, Globals.ThisAddIn.ComponentManagementService, new EventAggregator(), Globals.ThisAddIn.TemplateTranslationService, Globals.ThisAddIn.TestBrowserService, null);

			// Set the view model
			view.ViewModel = model;
			// The interview update runs only after the view holds the new model. Called first, it
			// would update a model that is not yet attached.
			model.DoInitialInterviewUpdate();
		}

		#endregion SaveAs Subroutines
		#endregion SaveTemplateAs
	}
}

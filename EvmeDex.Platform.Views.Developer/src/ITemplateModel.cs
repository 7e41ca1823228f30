#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// The main template model interface that is exposed to view models which integrate with the
	/// Template Editor.This interface exposes a subset of the functionality of the underlying EvmeDex
	/// Template markup language engine.
	/// </summary>
	public interface ITemplateModel : IDisposable
	{
		#region Events

		/// <summary>
		/// Triggered BEFORE template is closed. This allows subscribers to cancel the close.
		/// </summary>
		event EventHandler<IBeforeCloseEventArgs> BeforeClose;

		/// <summary>
		/// Triggered BEFORE template is saved to disk. This allows subscribers to cancel the save.
		/// </summary>
		event EventHandler<IBeforeSaveEventArgs> BeforeSave;

		/// <summary>
		/// Triggered AFTER template is saved to disk. This allows subscribers to update any existing state
		/// in response to a save.
		/// </summary>
		event EventHandler AfterSave;

		/// <summary>
		/// Triggered immediately before a save is programmatically triggered leading to a rift
		///	between current template state and last saved state.
		/// </summary>
		///	<remarks> Subscribers will usually stop tracking template content </remarks>
		event EventHandler BeginProgramaticSave;

		///	<summary>
		/// Triggered immediately after a save is programmatically triggered that re bridges
		///	current template state and last saved state.
		///	</summary>
		///	<remarks> Subscribers will usually resume tracking template content 
		///	and force UI to match template state </remarks>
		event EventHandler EndProgramaticSave;

		/// <summary>
		/// Raised when the translation context tracked by the <see cref="ITemplateModel"/> is updated.
		/// </summary>
		event EventHandler<TranslationMetadataEventArgs> TranslationMetadataUpdated;

		///	<summary>
		/// Triggered when the value for the 
		/// <see cref="EvmeDex.Platform.Views.Developer.ITemplateModel.IsReadOnly"/> property has 
		/// changed. 
		///	</summary>
		event EventHandler IsReadOnlyChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Properties describing the full path to the current template being edited.
		/// </summary>
		string TemplateFilePath { get; }

		/// <summary>
		/// Gets the workspace folder for the template being edited.
		/// </summary>
		string WorkspaceFolderPath { get; }

		/// <summary>
		/// Provides access to the current template repository context.
		/// </summary>
		ITemplateRepositoryContext TemplateRepositoryContext { get; }
		
		/// <summary>
		/// Provides access to the current component repository context.
		/// </summary>
		IComponentRepositoryContext ComponentRepositoryContext { get; }

		/// <summary>
		/// The translation metadata for the modeled template.
		/// </summary>
		IEnumerable<TranslationMetadata> TranslationMetadata { get; }

		/// <summary>
		/// Provides access to internal object enabling template changes tracking
		/// </summary>
		TemplateTracker TemplateTracker { get; }

		/// <summary>
		/// Indicates whether or not the current template supports images or not.
		/// </summary>
		bool SupportsImages { get; }
			
		/// <summary>
		/// Indicates whether or not the template supports rich text format or not.
		/// </summary>
		bool SupportsRichFormats { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Raises the before save event. This is triggered BEFORE the template is saved to disk to allow
		/// subscribers the ability to cancel the save..
		/// </summary>
		void RaiseBeforeSave(IBeforeSaveEventArgs eventArgs);

		/// <summary>
		/// Raises the after save event which is triggered AFTER the template is saved to disk.
		/// </summary>
		void RaiseAfterSave();

		/// <summary>
		/// Raises the before close event which is triggered BEFORE the template is closed to allow
		/// subscribers the ability to cancel the close.
		/// </summary>
		/// <param name="eventArgs"><see cref="IBeforeCloseEventArgs"/></param>
		void RaiseBeforeClose(IBeforeCloseEventArgs eventArgs);

		/// <summary>
		/// Performs the initial update for the opened template. 
		/// </summary>
		void DoInitialInterviewUpdate();

		/// <summary>
		/// Ensures that any additional files required to enable testing the current template are 
		/// prepared, i.e. the translation file is properly formatted and up-to-date.
		/// </summary>
		Task<bool> PrepareTestFilesAsync();

		/// <summary>
		/// Provides access to the read-only status of the modeled template.
		/// </summary>
		bool IsReadOnly { get; }

		/// <summary>
		/// Determines if an edited template has been modified and needs to be saved to retain the changes.
		/// </summary>
		bool IsTemplateFileModified { get; }

		/// <summary>
		/// Synchronous form of the save below. It blocks the calling thread, so on the WPF UI
		/// thread the editor stays unresponsive until it returns. The result reports whether the
		/// save succeeded.
		/// </summary>
		bool SaveTemplateAndRelatedFiles();
		/// <summary>
		/// When progress is given, it receives text messages during the save. It defaults to null,
		/// so callers that pass nothing get no reports. A Progress&lt;T&gt; created on the UI
		/// thread posts each report back to that thread.
		/// </summary>
		Task<bool> SaveTemplateAndRelatedFilesAsync(IProgress<string> progress = null);

		/// <summary>
		/// Saves any related document files.
		/// </summary>
		/// <remarks>Unless called directly with a <c>docx</c> template file, this method no-ops.</remarks>
		void SaveTemplateRelatedFiles();

		/// <summary>
		/// Asynchronously saves any related document files.
		/// </summary>
		/// <remarks>Unless called directly with a <c>docx</c> template file, this method no-ops.</remarks>
		Task SaveTemplateRelatedFilesAsync();

		/// <summary>
		/// Writes the answer file part needed for automated testing as recovery instead of manually modifying the file.
		/// </summary>
		/// <returns>The path of the recovery file that was written.</returns>
		string WriteRecoveryComponentFile();

		/// <summary>
		/// Starts a named undo group. Edits made until EndUndoGroup are meant to undo as one step,
		/// so every Begin needs a matching End, even when the edits throw. Wrap the work in
		/// try/finally.
		/// </summary>
		void BeginUndoGroup(string undoGroupName);
		/// <summary>
		/// Closes the group opened by BeginUndoGroup. It takes no name, so groups are matched by
		/// call order, not by name.
		/// </summary>
		void EndUndoGroup();

		/// <summary>
		/// Performs find/replace of name and tmpl references within this template.
		/// </summary>
		/// <param name="createTextVar">Creates a string variable hiding the multiple choice variable instead of a multiple choice</param>
		/// <param name="readOnly">If true, then don't actually write the template file.</param>
		FindReplaceRefsResult FindReplaceReferences(
			FindReplaceNameList findReplaceNameList,
			FindReplaceTmplList findReplaceTmplList,
			string parentComponentName,
			bool convertMultipleChoice,
			bool createTextVar,
			bool readOnly);
		#endregion
	}
}

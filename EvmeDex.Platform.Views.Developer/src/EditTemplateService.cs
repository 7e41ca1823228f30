/*
 * Opens template files for editing in a separate helper process and asks that process to find and
 * replace component references in them. EditTemplateAsync chooses an edit method from the file's
 * template type. Each edit method checks the type and the path, then posts an edit request to a
 * process of the matching kind, which is found or started. On success it brings the returned
 * window to the front. FindReplaceRefsAsync first runs that same edit step, then dispatches on the
 * type again to a find/replace method that sends one payload and turns the reply into a result.
 * Subclasses can override the protected virtual steps and must supply
 * InProcessEditableTemplateTypes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer
{
	public abstract class EditTemplateService : IEditTemplateService
	{
		#region Public Methods

		/// <summary>
		/// Rejects a null repository with ArgumentNullException before storing it.
		/// </summary>
		public EditTemplateService(IContentRepository contentRepository)
		{
			if (contentRepository == null) throw new ArgumentNullException(nameof(contentRepository));
			this.ContentRepository = contentRepository;
		}

		/// <summary>
		/// The chosen edit method's task is returned without awaiting it. The edit methods are not
		/// async, so a wrong type or invalid path throws from this call itself, while IPC failures
		/// surface only when the returned task is awaited.
		/// </summary>
		public Task EditTemplateAsync(string templateFilePath)
		{
			if (templateFilePath == null) throw new ArgumentNullException(nameof(templateFilePath));

			// The type comes only from the path. For example, both AutomatorTemplate and
			// AutomatorPdfTemplate paths go to EditFormTemplateAsync.
			FileType templateType = Util.GetTemplateType(templateFilePath);
			switch (templateType)
			{
				case FileType.MSWordTemplateX:
					return this.EditWordTemplateAsync(templateFilePath);
				case FileType.AutomatorTemplate:
				case FileType.AutomatorPdfTemplate:
					return this.EditFormTemplateAsync(templateFilePath);
				case FileType.IntakeTemplate:
					return this.EditIntakeTemplateAsync(templateFilePath);
				case FileType.PlainTextTemplate:
					return this.EditPlainTextTemplateAsync(templateFilePath);
				default:
					// Every type not listed above throws NotImplementedException, with the path
					// and type in the message.
					throw new NotImplementedException("The template file '" + templateFilePath + "' of type '" + templateType.ToString() + "' cannot be edited.");
			}
		}

		/// <summary>
		/// parentComponentName is not checked and may be null. The window handle must be non-zero
		/// and is passed through to the helper process inside the find/replace payload.
		/// </summary>
		public async Task<FindReplaceRefsResult> FindReplaceRefsAsync(string templateFilePath, FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly, IntPtr windowHandle)
		{
			if (templateFilePath == null) throw new ArgumentNullException(nameof(templateFilePath));
			if (findReplaceNameList == null) throw new ArgumentNullException(nameof(findReplaceNameList));
			if (findReplaceTmplList == null) throw new ArgumentNullException(nameof(findReplaceTmplList));
			if (windowHandle == IntPtr.Zero) throw new ArgumentException("A window handle must be specified.", nameof(windowHandle));

			// The edit step is awaited first, so an error payload, a bad type or an invalid path
			// ends the call before any find/replace request is sent.
			await this.EditTemplateAsync(templateFilePath);

			// The type is read again from the same path, so this dispatch matches the one the edit
			// step used.
			FileType templateType = Util.GetTemplateType(templateFilePath);
			switch (templateType)
			{
				case FileType.MSWordTemplateX:
					return await this.FindReplaceRefsInWordTemplateAsync(templateFilePath, findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly, windowHandle);
				case FileType.AutomatorTemplate:
				case FileType.AutomatorPdfTemplate:
					// By default the form branch sends nothing and returns a result that carries
					// only an explanatory message.
					return await this.FindReplaceRefsInFormTemplateAsync(templateFilePath, findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly, windowHandle);
				case FileType.IntakeTemplate:
					return await this.FindReplaceRefsInIntakeTemplateAsync(templateFilePath, findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly, windowHandle);
				case FileType.PlainTextTemplate:
					return await this.FindReplaceRefsInPlainTextTemplateAsync(templateFilePath, findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly, windowHandle);
				default:
					throw new NotImplementedException("The template file '" + templateFilePath + "' of type '" + templateType.ToString() + "' cannot have component references in its fields updated.");
			}
		}

		/// <summary>
		/// The base implementation only rejects null and does nothing else, so any navigation must
		/// come from an override.
		/// </summary>
		public virtual void GotoParseLocation(ParserStackEntry parserStackEntry)
		{
			if (parserStackEntry == null) throw new ArgumentNullException(nameof(parserStackEntry));
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Both checks run synchronously before the IPC task is created, so a mismatch throws to
		/// the caller immediately.
		/// </summary>
		protected virtual Task EditWordTemplateAsync(string templateFilePath)
		{
			this.AssertExpectedFileType(templateFilePath, FileType.MSWordTemplateX);
			this.AssertValidTemplateFilePath(templateFilePath);
			return this.SendEditIpcMessageAsync<WordProcess>(templateFilePath);
		}

		protected virtual Task EditFormTemplateAsync(string templateFilePath)
		{
			// Form templates are .hpt (what Author creates and Automator opens) or .hft.
			if (Util.GetTemplateType(templateFilePath) != FileType.AutomatorPdfTemplate)
				this.AssertExpectedFileType(templateFilePath, FileType.AutomatorTemplate);
			// For a PDF form template the type check above is skipped, and only the path check
			// applies before posting to the Automator process.
			this.AssertValidTemplateFilePath(templateFilePath);
			return this.SendEditIpcMessageAsync<AutomatorProcess>(templateFilePath);
		}

		/// <summary>
		/// Intake and plain-text templates are both opened through the Composer process.
		/// </summary>
		protected virtual Task EditIntakeTemplateAsync(string templateFilePath)
		{
			this.AssertExpectedFileType(templateFilePath, FileType.IntakeTemplate);
			this.AssertValidTemplateFilePath(templateFilePath);
			return this.SendEditIpcMessageAsync<ComposerProcess>(templateFilePath);
		}

		protected virtual Task EditPlainTextTemplateAsync(string templateFilePath)
		{
			this.AssertExpectedFileType(templateFilePath, FileType.PlainTextTemplate);
			this.AssertValidTemplateFilePath(templateFilePath);
			return this.SendEditIpcMessageAsync<ComposerProcess>(templateFilePath);
		}

		protected virtual Task<FindReplaceRefsResult> FindReplaceRefsInWordTemplateAsync(string templateFilePath, FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly, IntPtr windowHandle)
		{
			return this.SendFindReplaceIpcMessageAsync<WordProcess>(templateFilePath, findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly, windowHandle);
		}

		/// <summary>
		/// Returns an already completed task, so no process is found or started for form templates.
		/// </summary>
		protected virtual Task<FindReplaceRefsResult> FindReplaceRefsInFormTemplateAsync(string templateFilePath, FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly, IntPtr windowHandle)
		{
			return Task.FromResult(new FindReplaceRefsResult(templateFilePath, "Cannot find/replace references in a form template."));
		}

		protected virtual Task<FindReplaceRefsResult> FindReplaceRefsInIntakeTemplateAsync(string templateFilePath, FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly, IntPtr windowHandle)
		{
			return this.SendFindReplaceIpcMessageAsync<ComposerProcess>(templateFilePath, findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly, windowHandle);
		}

		protected virtual Task<FindReplaceRefsResult> FindReplaceRefsInPlainTextTemplateAsync(string templateFilePath, FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly, IntPtr windowHandle)
		{
			return this.SendFindReplaceIpcMessageAsync<ComposerProcess>(templateFilePath, findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly, windowHandle);
		}

		/// <summary>
		/// A failure to raise the window only logs a warning and never throws. The message type
		/// appears only in the log text.
		/// </summary>
		protected void BringWindowToForeground(IntPtr windowHandle, IpcMessageType message)
		{
			if (!WindowManager.BringWindowToForeGround(windowHandle))
			{
				Logger.Log.Warning(SubSystem.TemplateEditing, "Unable to bring window {Handle} to the foreground for message '{MessageType}'.", windowHandle, message.ToString());
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Posts EditTemplateRequest with a one-element string array holding the path, then waits
		/// for EditTemplateResponse with no cancellation.
		/// </summary>
		private async Task SendEditIpcMessageAsync<TProcess>(string templateFilePath) where TProcess : IpcProcess, new()
		{
			TProcess process = await IpcProcess.FindOrStartAsync<TProcess>();
			IpcMessage response = await process.PostAndGetResponseAsync(IpcMessageType.EditTemplateRequest, new string[] { templateFilePath }, IpcMessageType.EditTemplateResponse, CancellationToken.None);

			// check for error string payload
			if (response.Payload is string errMessage)
			{
				// A null or empty string payload counts as success and does nothing further. Only
				// a non-empty string is raised as an exception.
				if (!string.IsNullOrEmpty(errMessage))
				{
					throw new Exception(errMessage);
				}
			}
			// otherwise, it's the automation main hwnd
			else if (response.Payload is IntPtr hwnd)
			{
				// An IntPtr payload is treated as the window to bring forward. Any other payload
				// type is ignored without error.
				this.BringWindowToForeground(hwnd, IpcMessageType.EditTemplateRequest);
			}
		}

		/// <summary>
		/// Packs every argument into one FindReplaceRefsPayload, so the helper process receives the
		/// window handle and flags exactly as the caller passed them.
		/// </summary>
		private async Task<FindReplaceRefsResult> SendFindReplaceIpcMessageAsync<TProcess>(string templateFilePath, FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly, IntPtr windowHandle) where TProcess : IpcProcess, new()
		{
			TProcess process = await IpcProcess.FindOrStartAsync<TProcess>();
			FindReplaceRefsPayload payload = new FindReplaceRefsPayload()
			{
				TemplateFilePath = templateFilePath,
				FindReplaceNameList = findReplaceNameList,
				FindReplaceTmplList = findReplaceTmplList,
				ParentComponentName = parentComponentName,
				ConvertMultipleChoice = convertMultipleChoice,
				CreateTextVar = createTextVar,
				ReadOnly = readOnly,
				WindowHandle = windowHandle
			};

			IpcMessage response = await process.PostAndGetResponseAsync(IpcMessageType.FindReplaceRefsRequest, payload, IpcMessageType.FindReplaceRefsResponse, CancellationToken.None);
			// An empty string or null payload matches neither branch. It falls to the final else
			// and throws the "did not return a valid response type" message instead of being
			// treated as success.
			if (response.Payload is string str && !string.IsNullOrEmpty(str))
			{
				throw new Exception(str);
			}
			else if (response.Payload is FindReplaceRefsResultDTO result)
			{
				return result.ToFindReplaceRefsResult();
			}
			else
			{
				throw new Exception("A 'FindReplaceRefs' message sent to the process '" + process.ApplicationName + "' did not return a valid response type.");
			}
		}

		/// <summary>
		/// Null throws ArgumentNullException, and empty throws ArgumentException with a localized
		/// message. A type mismatch throws ArgumentOutOfRangeException naming the expected
		/// extension from Util.GetFileExt.
		/// </summary>
		private void AssertExpectedFileType(string filePath, FileType expectedType)
		{
			if (filePath == null) throw new ArgumentNullException(nameof(filePath));
			if (string.IsNullOrEmpty(filePath))
			{
				throw new ArgumentException(s_resourceAccessor.GetLocalizedString("CreateTemplate_PathEmpty"), nameof(filePath));
			}
			if (Util.GetTemplateType(filePath) != expectedType)
			{
				throw new ArgumentOutOfRangeException(nameof(filePath), string.Format(EditTemplateService.s_resourceAccessor.GetLocalizedString("TemplateTypeIncorrect"), Util.GetFileExt(expectedType)));
			}
		}

		/// <summary>
		/// IsTemplateFilePathValid fills the list with every problem it finds, and all of them are
		/// joined into a single exception message.
		/// </summary>
		private void AssertValidTemplateFilePath(string templateFilePath)
		{
			List<string> errorMessageList = new List<string>();
			if (!AuthorWorkspaceUtilities.IsTemplateFilePathValid(templateFilePath, errorMessageList))
			{
				throw new Exception(AuthorWorkspaceUtilities.FormatErrorMessages(errorMessageList));
			}
		}

		#endregion

		#region Properties

		private IContentRepository ContentRepository { get; }

		public abstract IEnumerable<FileType> InProcessEditableTemplateTypes { get; }

		#endregion

		/// <summary>
		/// Supplies the localized message texts used by AssertExpectedFileType.
		/// </summary>
		private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("TemplateChooserViewResources");
	}
}

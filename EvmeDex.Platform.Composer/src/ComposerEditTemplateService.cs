/*
 * Finds open Composer template windows by file path and sends editing, find/replace and
 * parse-error navigation to them. Opening a template goes through the injected open-file service,
 * using a command switch parser built from the path. Find/replace and go-to-location instead scan
 * Application.Current.Windows for a view whose view model's TemplateFilePath matches, compared
 * with Util.EqualFilePath. Intake templates pair AnswerIntakeTemplateView with
 * AnswerIntakeViewModel, and plain-text templates pair ComposerTemplateView with
 * PlainTextTemplateViewModel. Find/replace throws if the template is not open, while
 * go-to-location does nothing in that case.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Parser;
using System.Windows;
using EvmeDex.Platform.Ipc;

namespace EvmeDex.Platform.Composer
{
	internal sealed class ComposerEditTemplateService : EditTemplateService
	{
		#region Constructors

		internal ComposerEditTemplateService(IContentRepository contentRepository, IOpenFileService openFileService)
			: base(contentRepository)
		{
			// A null service is rejected here, so the edit methods below can call it without
			// checking.
			OpenFileService = openFileService ?? throw new ArgumentNullException(nameof(openFileService));
		}

		#endregion Constructors

		#region Public properties

		/// <summary>
		/// Returns the shared static array, so callers see only intake and plain-text templates as
		/// editable in process.
		/// </summary>
		public override IEnumerable<FileType> InProcessEditableTemplateTypes
		{
			get
			{
				return s_editableTemplateTypes;
			}
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Intake and plain-text templates are opened identically; the file type only matters
		/// later, when an open window is looked up.
		/// </summary>
		protected override Task EditIntakeTemplateAsync(string templateFilePath)
		{
			var args = new CommandSwitchParser(CommandSwitchParserType.OtherFileSwitchParser, templateFilePath);
			return OpenFileService.OpenFileAsync(args, true);
		}

		protected override Task EditPlainTextTemplateAsync(string templateFilePath)
		{
			var args = new CommandSwitchParser(CommandSwitchParserType.OtherFileSwitchParser, templateFilePath);
			return OpenFileService.OpenFileAsync(args, true);
		}

		/// <summary>
		/// The replacement runs synchronously on the UI's view model, and the finished result is
		/// wrapped in an already completed task. The caller's window handle is then passed to
		/// BringWindowToForeground along with AcInvalidateImages.
		/// </summary>
		protected override Task<FindReplaceRefsResult> FindReplaceRefsInIntakeTemplateAsync(string templateFilePath, FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly, IntPtr windowHandle)
		{
			AnswerIntakeViewModel viewModel;
			AnswerIntakeTemplateView view = GetAnswerIntakeView(templateFilePath, out viewModel);

			if (view == null || viewModel == null)
				throw new InvalidOperationException("Attempting to find/replace references in a template that is not opened for editing.");

			var findReplaceRefsResult = viewModel.FindReplaceRefs(findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly);
			BringWindowToForeground(windowHandle, IpcMessageType.AcInvalidateImages);
			return Task.FromResult(findReplaceRefsResult);
		}

		/// <summary>
		/// Returns the first matching window, or null for both the view and the out parameter. A
		/// window of this type is skipped if its DataContext is not an AnswerIntakeViewModel or its
		/// path differs.
		/// </summary>
		private AnswerIntakeTemplateView GetAnswerIntakeView(string templateFilePath, out AnswerIntakeViewModel viewModel)
		{
			// Identify the AnswerIntakeTemplateView and its DataContext
			foreach (object win in Application.Current.Windows)
			{
				if (win is AnswerIntakeTemplateView answerIntakeTemplateView)
				{
					var currentViewModel = answerIntakeTemplateView.DataContext as AnswerIntakeViewModel;
					if (currentViewModel != null && Util.EqualFilePath(currentViewModel.TemplateFilePath, templateFilePath))
					{
						viewModel = currentViewModel;
						return answerIntakeTemplateView;
					}
				}
			}

			viewModel = null;
			return null;
		}

		/// <summary>
		/// Mirrors the intake version but looks up plain-text windows; it has the same throw when
		/// nothing is open.
		/// </summary>
		protected override Task<FindReplaceRefsResult> FindReplaceRefsInPlainTextTemplateAsync(string templateFilePath, FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly, IntPtr windowHandle)
		{
			PlainTextTemplateViewModel viewModel;
			ComposerTemplateView view = GetPlainTextView(templateFilePath, out viewModel);

			if (view == null || viewModel == null)
				throw new InvalidOperationException("Attempting to find/replace references in a template that is not opened for editing.");

			var findReplaceRefsResult = viewModel.FindReplaceRefs(findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly);
			BringWindowToForeground(windowHandle, IpcMessageType.AcInvalidateImages);
			return Task.FromResult(findReplaceRefsResult);
		}

		/// <summary>
		/// Same first-match scan as GetAnswerIntakeView, applied to ComposerTemplateView windows
		/// with a PlainTextTemplateViewModel.
		/// </summary>
		private ComposerTemplateView GetPlainTextView(string templateFilePath, out PlainTextTemplateViewModel viewModel)
		{
			// Identify the PlainTextTemplateView and its DataContext
			foreach (object win in Application.Current.Windows)
			{
				if (win is ComposerTemplateView plainTextTemplateView)
				{
					var currentViewModel = plainTextTemplateView.DataContext as PlainTextTemplateViewModel;
					if (currentViewModel != null && Util.EqualFilePath(currentViewModel.TemplateFilePath, templateFilePath))
					{
						viewModel = currentViewModel;
						return plainTextTemplateView;
					}
				}
			}

			viewModel = null;
			return null;
		}

		/// <summary>
		/// The template type is derived from the entry's file path. Any type other than intake or
		/// plain text is ignored, as is a path with no open window.
		/// </summary>
		public override void GotoParseLocation(ParserStackEntry parserStackEntry)
		{
			if (parserStackEntry == null)
				throw new ArgumentNullException(nameof(parserStackEntry));

			string filePath = parserStackEntry.FilePath;
			var fileType = Util.GetTemplateType(filePath);
			if (fileType == FileType.IntakeTemplate)
			{
				AnswerIntakeViewModel viewModel;
				AnswerIntakeTemplateView view = GetAnswerIntakeView(filePath, out viewModel);

				if (view != null && viewModel != null)
				{
					// A minimized window is restored and an inactive one activated before the
					// move, so the error location is visible to the user.
					if (view.WindowState == WindowState.Minimized)
						view.WindowState = WindowState.Normal;
					if (!view.IsActive)
						view.Activate();
					viewModel.GoToErrorLocation(parserStackEntry);
				}
			}
			else if (fileType == FileType.PlainTextTemplate)
			{
				PlainTextTemplateViewModel viewModel;
				ComposerTemplateView view = GetPlainTextView(filePath, out viewModel);

				if (view != null && viewModel != null)
				{
					if (view.WindowState == WindowState.Minimized)
						view.WindowState = WindowState.Normal;
					if (!view.IsActive)
						view.Activate();
					viewModel.GoToErrorLocation(parserStackEntry);
				}
			}
		}

		#endregion

		/// <summary>
		/// This array is shared by every instance and backs InProcessEditableTemplateTypes.
		/// </summary>
		private static readonly FileType[] s_editableTemplateTypes = new FileType[]
		{
			FileType.IntakeTemplate,
			FileType.PlainTextTemplate
		};

		IOpenFileService OpenFileService { get; }
	}
}

/*
 * Supplies Word-side template editing to EditTemplateService. Only MSWordTemplateX files are
 * editable in process, and editing is delegated to ThisAddIn. Find/replace and error navigation
 * act only on a template view that is already open.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer;

namespace EvmeDex.Platform.WordAddIn
{
	sealed class WordEditTemplateService : EditTemplateService
	{
		internal WordEditTemplateService()
			: base(Globals.ThisAddIn.ContentRepository)
		{
		}

		static readonly FileType[] s_editableTemplateTypes = new FileType[] { FileType.MSWordTemplateX };

		public override IEnumerable<FileType> InProcessEditableTemplateTypes => s_editableTemplateTypes;

		protected override Task EditWordTemplateAsync(string templateFilePath)
		{
			return Globals.ThisAddIn.EditTemplate(templateFilePath);
		}

		protected override Task<FindReplaceRefsResult> FindReplaceRefsInWordTemplateAsync(
			string templateFilePath,
			FindReplaceNameList findReplaceNameList,
			FindReplaceTmplList findReplaceTmplList,
			string parentComponentName,
			bool convertMultipleChoice,
			bool createTextVar,
			bool readOnly,
			IntPtr windowHandle)
		{
			// The template must already be open for editing; otherwise InvalidOperationException
			// is thrown before any work is done.
			var view = WordTemplateView.GetTemplateView(templateFilePath) ?? throw new InvalidOperationException("Attempting to find/replace references in a template that is not opened for editing.");
			// The work runs synchronously, so the returned task is already complete.
			var result = view.FindReplaceRefs(findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly);
			// The handle plays no part in the find/replace itself. It goes to
			// BringWindowToForeground with the FindReplaceRefsResult message type once the result
			// exists.
			BringWindowToForeground(windowHandle, Ipc.IpcMessageType.FindReplaceRefsResult);
			return Task.FromResult(result);
		}

		public override void GotoParseLocation(ParserStackEntry parserStackEntry)
		{
			if (parserStackEntry is null)
				throw new ArgumentNullException(nameof(parserStackEntry));

			WordTemplateView view = WordTemplateView.GetTemplateView(parserStackEntry.FilePath);

			// If no view is open, or its view model is of another type, nothing happens.
			if (view?.ViewModel is WordTemplateViewModel vm)
			{
				Views.Common.WindowManager.BringWindowToForeGround(view.WindowHandle);
				vm.GoToErrorLocation(parserStackEntry);
			}
		}
	}
}

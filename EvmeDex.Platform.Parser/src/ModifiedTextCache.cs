/*
 * Abstract base for inserting text into a form processor. Subclasses implement InsertIntoFormProc
 * and can record a message through SetError. Callers read that message with GetLastError and reset
 * it with ClearLastError; it starts out as an empty string.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.FormProc;

namespace EvmeDex.Platform.Parser
{
	public abstract class ModifiedTextCache
	{
		private string _lastError;

		#region Construction and destruction
		public ModifiedTextCache()
		{
			_lastError = string.Empty;
		}
		#endregion Construction and destruction

		#region Methods
		public void ClearLastError()
		{
			_lastError = string.Empty;
		}

		public string GetLastError()
		{
			return _lastError;
		}

		public abstract bool InsertIntoFormProc(ITextFormProc textFormProc, AnswerKey answerKey, DocTextValue docTextValue,
												FormProcMode formProcMode, string szInsertTrailer, out IFormMarker ppStartPos,
												INSERT_FILE_OPTIONS options = INSERT_FILE_OPTIONS.KEEP_NONE);
		#endregion Methods

		#region Helpers
		protected void SetError(string errorMsg)
		{
			_lastError = errorMsg;
		}
		#endregion Helpers
	}
}

/*
 * Abstract base for template caches that hand out, fill and release IFormProc instances. It keeps
 * the factory for subclasses and a last-error string that subclasses set through SetError.
 */
using System;

using EvmeDex.Platform.Utility;
using EvmeDex.Platform.FormProc;

namespace EvmeDex.Platform.Parser
{
	public abstract class TemplateCache 
	{
		/// <summary>
		/// Null until ClearLastError or SetError runs, so GetLastError can return null.
		/// </summary>
		string _lastError;
		protected IFormProcFactory _formProcFactory;

		public abstract IFormProc GetFormProc (
			TmplParseItem tmplParseItem, 
			FormProcMode formProcMode);
		public abstract IFormProc GetFormProc (
			FileType tmplFileType, 
			FormProcMode formProcMode);

		public abstract bool InsertIntoFormProc(
			IFormProc formProc,
			TmplParseItem tmplParseItem,
			FormProcMode formProcMode, 
			IFormMarker pMkr,
			string szInsertTrailer,
			INSERT_FILE_OPTIONS options = INSERT_FILE_OPTIONS.KEEP_NONE);
		
		public abstract void ReleaseFormProc(IFormProc formProc);

		public TemplateCache(IFormProcFactory formProcFactory)
		{
		    _formProcFactory = formProcFactory;
		}
		
		public abstract void Flush();
		
		public void ClearLastError() 
		{ 
			_lastError = String.Empty;
		}

		public string GetLastError()  
		{ 
			return _lastError;
		}

		protected void SetError(string errorMsg) 
		{ 
			_lastError = errorMsg;
		}

        
	}
}

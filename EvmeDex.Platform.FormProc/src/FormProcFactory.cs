using System;
using System.Reflection;
using EvmeDex.Platform.Logging;

using EvmeDex.Platform.Utility;
using Util = EvmeDex.Platform.Utility.Util;

namespace EvmeDex.Platform.FormProc
{
	/// <summary>
	/// Creates instances of managed .NET form processors for open XML (docx, xlsx, pptx) files
	/// </summary>
	public static class FormProcFactory
	{
		#region Static Fields

		/// <summary>
		/// This cache is shared by all callers. It is set only after a successful load, so a
		/// failure is retried on the next call.
		/// </summary>
		private static Assembly s_openXmlAssembly;

		#endregion

		#region Static Methods

		/// <summary>
		/// Creates a docx form processor, caller is responsible for ensuring disposal.
		/// </summary>
		public static ITextFormProc CreateDocXFormProc(string fileName, FormProcMode mode, bool bUnfold, out string errorMsg)
		{
			Logger.Log.CreateDocXFormProc(fileName);
			
			// A null assembly returns null. errorMsg, set by the loader, carries the reason.
			Assembly a = GetOpenXmlAssembly(out errorMsg);
			if (a == null)
				return null;
			Type t = a.GetType("EvmeDex.Platform.FormProc.OpenXml.DocxFormProcFactory");
			MethodInfo mi = t.GetMethod("CreateDocxFormProc");
			// The arguments must match the order and types of CreateDocxFormProc's parameters. A
			// mismatch fails at Invoke, not at compile time.
			object[] args = new object[] { fileName, mode, bUnfold };
			return (ITextFormProc) mi.Invoke(null, args);
		}

		/// <summary>
		/// Creates a text form processor for {docx, docxt, xlsx, xlsxt, pptx, or pptxt} files.
		/// </summary>
		/// <param name="fileName">UTF-8 encoded file name</param>
		/// <param name="mode">The form processor mode controlling read, write, append, etc.</param>
		/// <param name="errorMsg">Contains error text if unable to create the form processor,
		/// otherwise is UTF-8 encoded empty</param>
		/// <param name="fileType">OPTIONAL: will be computed if not provided</param>
		/// <returns>The form processor or null if unable to create the form processor (e.g. for
		/// an unsupported validFileExt</returns>
		public static ITextFormProc CreateTextFormProc(string fileName, FormProcMode mode,
				out string errorMsg, FileType fileType = FileType.UnknownFileType) {
			if (fileType == FileType.UnknownFileType)
				fileType = Util.GetFileType(new HDFileName(fileName));
			// Only docx is handled. Any other type, including FT_UNKNOWN after detection, returns
			// null with a message instead of throwing.
			if (fileType == FileType.MSWordTemplateX) {
				return CreateDocXFormProc(fileName, mode, true, out errorMsg);
			} else {
				errorMsg = string.Format("HD12 form processor doesn't support files of type {0} yet.", fileType);
				return null;
			}
		}

		/// <summary>
		/// Factory class to create a .??! dot command form processor over a .docx file. Create using 
		/// IFormProcFactory::CreateDocxDotCmdFormProc. NOTE: since this dot command form processor
		/// may be shared among multiple other .docx form processor roles, it must have Initialize called after
		/// the other form processor roles have been instantiated so the document can be unfolded.
		/// </summary>
		public static IDotCmdFormProc CreateDocxDotCmdFormProc(string fileName, out string errorMsg)
		{
			Assembly a = GetOpenXmlAssembly(out errorMsg);
			if (a == null)
				return null;
			Type t = a.GetType("EvmeDex.Platform.FormProc.OpenXml.DocxFormProcFactory");
			// Note that the reflected method name is CreateDocxDotCodeFormProc, which differs from
			// this wrapper's name.
			MethodInfo mi = t.GetMethod("CreateDocxDotCodeFormProc");
			object[] args = new object[] { fileName };
			return (IDotCmdFormProc) mi.Invoke(null, args);
		}

		/// <summary>
		/// Factory method to create dot commmand form processors (.??! file form processors) for the 
		/// supported file types.
		/// </summary>
		public static IDotCmdFormProc CreateDotCmdFormProc(string fileName, out string errorMsg)
		{
			// The type is always detected from the extension here; no explicit type can be passed
			// in.
			FileType eFileType = Util.GetFileType(new HDFileName(fileName));
			if (eFileType == FileType.MSWordTemplateX)
				return CreateDocxDotCmdFormProc(fileName, out errorMsg);
			else {
				errorMsg = string.Format("HD12 form processor doesn't support files of type {0} yet.", eFileType);
				return null;
			}
		}


		/// <summary>
		/// Checks to see if the open XML form processor library is available.
		/// </summary>
		public static bool LoadOpenXml(out string errorMsg)
		{
			// This only probes for the assembly: it loads and caches it, but creates no processor.
			return GetOpenXmlAssembly(out errorMsg) != null;
		}


		/// <summary>
		/// This method loads and returns the Assembly object for the managed
		/// assembly that is used for creating managed .net
		/// form processors, caching them for later reuse. If the native
		/// form processor Assembly cannot be found or loaded, null is returned.
		/// </summary>
		/// <param name="errorMsg">Set to the error message, if any, on return</param>
		private static Assembly GetOpenXmlAssembly(out string errorMsg)
		{
			Logger.Log.GetOpenXmlAssembly();
			errorMsg = string.Empty;
			if (s_openXmlAssembly != null)
				return s_openXmlAssembly;

			errorMsg = string.Empty;
			Assembly a = null;
			try {
				a = typeof(FormProcFactory).Assembly;
				s_openXmlAssembly = a;
			}
			catch (Exception e) {
				errorMsg = e.Message;
			}

			return a;
		}

		#endregion
	}
}

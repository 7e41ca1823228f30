using System;
using System.IO;
using System.Reflection;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc {
	
	/// <summary>
	/// This factory hands out form processors by file type. It sends .rtf, .htm, .txt and .templ
	/// files to the native factory, which is loaded by reflection. It sends docx files to
	/// FormProcFactory and builds the plain answer/markup text processor directly.
	/// </summary>
	public class CFormProcFactory : IFormProcFactory {
		
		#region Static Methods

		/// <summary>
		/// Creates a new CFormProcFactory
		/// </summary>
		public static IFormProcFactory CreateFormProcFactory() {
			// The factory is logged before it is built, so the log shows the call even if
			// construction fails.
			Logger.Log.CreateFormProcessorFactory();
			return new CFormProcFactory();
		}

		/// <summary>
		/// This method loads and returns the Assembly object for the native
		/// to managed C++ assembly that is used for creating native .net
		/// form processors, caching them for later reuse. If the native
		/// form processor Assembly cannot be found or loaded, null is returned.
		/// </summary>
		/// <param name="errMsg">Set to the error message, if any, on return</param>
		private static Assembly GetNativeFormProcAssembly(out string errMsg) {
			// errMsg is cleared before the cache check, so a cached hit never reports a stale
			// message.
			errMsg = string.Empty;
			if (s_nativeFormProcAssembly != null)
				return s_nativeFormProcAssembly;
			// The native assembly is 32-bit only. A 64-bit process gets an error message and null,
			// and nothing is cached, so each call repeats this check.
			if (Environment.Is64BitProcess) {
				errMsg = "Unmanaged form processors are not supported in 64bit processes.";
				return null;
			}

			string nativeFPDLLFileName = "EvmeDex.Platform.Native.FormProc.dll";
			// The native DLL is looked for next to the executing assembly, not on the probing path
			// or in the base directory.
			string dirPath = Path.GetDirectoryName(Util.GetExecutingAssemblyFilePath());
			string dllPath = Path.Combine(dirPath, nativeFPDLLFileName);

			Assembly a = null;
			try {
				a = System.Reflection.Assembly.LoadFrom(dllPath);
				// The assembly is cached only when the load succeeds. A failed load is retried on
				// the next call, and the exception message is returned each time.
				s_nativeFormProcAssembly = a;
			}
			catch (Exception e) {
				errMsg = e.Message;
			}

			return a;
		}

		/// <summary>
		/// This method returns the Type object corresponding to the CFormProcFactoryWrap
		/// object type.  The type is cached for later reuse.
		/// </summary>
		private static Type GetNativeFormProcType(out string errMsg) {
			// This works the same way as the assembly lookup: errMsg is reset, and a cached type
			// returns at once.
			errMsg = string.Empty;
			if (s_nativeFormProcType != null)
				return s_nativeFormProcType;

			Assembly a = GetNativeFormProcAssembly(out errMsg);
			if (a == null)
				return null;
			// Assembly.GetType with one argument returns null rather than throwing when the name
			// is missing. The full namespace-qualified name must therefore match the native
			// assembly exactly.
			Type t = a.GetType("EvmeDex.Platform.Native.FormProc.CFormProcFactoryWrap");
			if (t == null)
				errMsg = "Type CFormProcFactoryWrap not found in native form proc assembly";
			else
				s_nativeFormProcType = t;

			return t;
		}

		/// <summary>
		/// Checks to see if the native form processor library is available.
		/// </summary>
		public static bool LoadNativeFormProc(out string errMsg) {
			// This only probes availability. It loads and caches the assembly and type as a side
			// effect, but creates no native factory.
			return GetNativeFormProcType(out errMsg) != null;
		}
		
		#endregion // Static Methods

		#region Private Instance Methods

		/// <summary>
		/// Returns an IFormProcFactory object capable of creating native
		/// form processors for graphic .net client apps, returning null (and an error message)
		/// if one cannot be returned or loaded.
		/// </summary>
		private IFormProcFactory GetNativeFormProcFactory(out string errMsg) {
			Logger.Log.GetNativeFormProcFactory();
			errMsg = string.Empty;
			// This fast path reads the field without the lock. Once set, the factory is reused
			// until FreeFormProcFactory clears it.
			if (_nativeFormProcFactory != null)
				return _nativeFormProcFactory;
			Type t = GetNativeFormProcType(out errMsg);
			if (t == null)
				return null;
			// CreateFormProcFactory is looked up as a public static method. It is invoked with a
			// null target and an empty argument list.
			MethodInfo mi = t.GetMethod("CreateFormProcFactory");
			object[] args = new object[] { };
			// The null check is repeated under the lock so that two threads racing past the fast
			// path create only one native factory per instance.
			lock (this) {
				if (_nativeFormProcFactory == null)
					_nativeFormProcFactory = (IFormProcFactory) mi.Invoke(null, args);
			}

			return _nativeFormProcFactory;
		}

		#endregion // Private Instance Methods

		/// <summary>
		/// Initializes a new instance of the CFormProcFactory class
		/// </summary>
		private CFormProcFactory() {}

		/// <summary>
		/// Frees an instance of an IFormProcFactory that was created with
		/// CreateFormProcFactory.
		/// </summary>
		public static void FreeFormProcFactory(IFormProcFactory pFactory) {
			Logger.Log.FreeFormProcessorFactory();
			CFormProcFactory fpFactImpl = pFactory as CFormProcFactory;
			// Only instances of this class are handled. A factory of any other type passed in is
			// logged and then ignored.
			if (fpFactImpl != null && fpFactImpl._nativeFormProcFactory != null) {
				IDisposable disposableFactory = fpFactImpl._nativeFormProcFactory as IDisposable;
				// The native factory is cleared only when it is disposable. A non-disposable one
				// stays cached on the instance.
				if (disposableFactory != null) {
					disposableFactory.Dispose();
					fpFactImpl._nativeFormProcFactory = null;
				}
			}
		}

		#region Implementation of IFormProcFactory

		/// <summary>
		/// Creates and initializes a native form processor class for the specified file. The
		/// caller is responsible for freeing the resulting form processor object with the
		/// corresponding FreeTextFormProc member function. This method should be used by native
		/// .NET code to create native form processors, when supported, instead of
		/// the managed form processors available through FormProcFactory.
		/// </summary>
		/// <param name="szFilename">The physical filename of the file to create the form processor
		/// for</param>
		/// <param name="mode">The open mode</param>
		/// <returns>A pointer to the form processor if successful or NULL if not. Use GetLastErrorCode
		/// to get the error number for the specific error.</returns>
		public virtual ITextFormProc CreateTextFormProc(string szFilename, FormProcMode mode) {
			// FT_UNKNOWN makes the three-argument overload work out the type from the file name.
			return CreateTextFormProc(szFilename, mode, FileType.UnknownFileType);
		}

		/// <summary>
		/// Creates and initializes a form processor class for the specified file. The
		/// caller is responsible for freeing the resulting form processor object with the
		/// corresponding FreeTextFormProc member function.
		/// </summary>
		/// <param name="szFilename">filename of the file to create the form processor for</param>
		/// <param name="mode">The open mode</param>
		/// <returns>a form processor corresponding to the file type of the specified
		/// file or NULL if there is an error</returns>
		public virtual ITextFormProc CreateTextFormProc(string szFilename, FormProcMode mode,
				FileType fileType) {
			Logger.Log.CreateTextFormProcessor(szFilename, mode.ToString());
			ITextFormProc fp = null;
			string errMsg = null;
			// An explicit file type overrides the extension. Only FT_UNKNOWN triggers detection
			// from the name.
			if (fileType == FileType.UnknownFileType)
				fileType = Util.GetFileType(new HDFileName(szFilename));
			switch (fileType) {
				case FileType.MSWordTemplateX:
					fp = FormProcFactory.CreateDocXFormProc(szFilename, mode, true, out errMsg);
					break;
				case FileType.RichTextDocument:
				case FileType.RichTextTemplate:
					{
						// The RTF answer and template types need the native factory. If it cannot
						// load, fp stays null and errMsg carries the reason, which the check after
						// the switch turns into an exception.
						IFormProcFactory nativeFpFactory = GetNativeFormProcFactory(out errMsg);
						if (nativeFpFactory != null)
							fp = nativeFpFactory.CreateTextFormProc(szFilename, mode, fileType);
					}
					break;
				case FileType.HtmlDocument:
				case FileType.PlainTextDocument:
					{
						IFormProcFactory nativeFpFactory = GetNativeFormProcFactory(out errMsg);
						if (nativeFpFactory != null)
							fp = nativeFpFactory.CreateTextFormProc(szFilename, mode, fileType);
					}
					break;
				case FileType.PlainTextTemplate:
					{
						IFormProcFactory nativeFpFactory = GetNativeFormProcFactory(out errMsg);
						if (nativeFpFactory != null)
							fp = nativeFpFactory.CreateTextFormProc(szFilename, mode, fileType);
					}
					break;
				case FileType.TextAnswerFile:
					// These two types use the managed text processor directly. errMsg stays null
					// on this path, so only the null and HasError checks apply.
					fp = new CTxtFormProc(szFilename, mode);
					break;
				case FileType.UnknownFileType:
					// This is reached only when detection from the name also returns FT_UNKNOWN.
					throw new FormProcFactoryException("Unknown file type.");
				default:
					throw new FormProcFactoryException(
						string.Format("Unsupported file type '{0}'.", Util.GetFileExt(fileType)));
			}

			// A loader error takes priority over other failures. Any processor already created is
			// freed before throwing, so it is not leaked.
			if (!string.IsNullOrEmpty(errMsg)) {
				if (fp != null)
					FreeFormProc(fp);
				throw new FormProcFactoryException(errMsg);
			}

			// A null processor with no message is reported as an allocation failure.
			if (fp == null)
				throw new FormProcFactoryException("Memory allocation failure.");

			// Open errors show up through HasError rather than an exception. The error text is
			// read before FreeFormProc disposes the processor.
			if (fp.HasError()) {
				errMsg = fp.GetErrorText();
				FreeFormProc(fp);
				throw new FormProcException(errMsg);
			}

			return fp;
		}

		/// <summary>
		/// Creates and initializes a native form processor class for a text file stored in an
		/// in-memory null-terminated UTF16 text buffer. The file will be of type .templ, but
		/// should not have binary file parts. The caller is responsible for freeing the
		/// resulting form processor with the corresponding FreeTextFormProc member function.
		/// Any form markers (*) in szText are dropped.
		/// </summary>
		/// <param name="szText">The text to put in the file buffer created for the new form
		/// processor</param>
		/// <returns>A pointer to the form processor if successful or NULL if not. Use GetLastErrorCode
		/// to get the error number for the specific error.</returns>
		public virtual ITextFormProc CreateFormProcFromString(string szText) {
			return CreateFormProcFromString(szText, true);
		}

		/// <summary>
		/// Creates and initializes a native form processor class for a text file stored in an
		/// in-memory null-terminated UTF16 text buffer. The file will be of type .templ, but
		/// should not have binary file parts. The caller is responsible for freeing the
		/// resulting form processor with the corresponding FreeTextFormProc member function.
		/// </summary>
		/// <param name="szText">The text to put in the file buffer created for the new form
		/// processor</param>
		/// <param name="bDropParaMarks">If true, any form markers (*) in szText are dropped</param>
		public virtual ITextFormProc CreateFormProcFromString(string szText, bool bDropParaMarks) {
			Logger.Log.CreateFormProcessorFromString();
			// This always opens read-write as a template, whatever the text came from.
			return new CTxtFormProc(szText, FormProcMode.TEMPLATE_READ_WRITE, bDropParaMarks);
		}

		/// <summary>
		/// Creates and initializes a native form processor class for the specified graphic file. The
		/// caller is responsible for freeing the resulting form processor class with the corresponding
		/// FreeTextFormProc member function.
		/// </summary>
		/// <param name="szLogicalFilename">The nominal (aka short display name or logical) path of
		/// the file being passed</param>
		/// <param name="szPhysicalFilename">If logicalPath refers to a temporary file, this value 
		/// will contain the real (aka physical or actual) path to the temporary file or 
		/// directory. Otherwise this parameter can be left null as it is assumed their value is the
		/// same as that passed for logicalPath.</param>
		/// <param name="ps">The interview presentation scheme to use to read the nodal resources of the
		///	document (i.e. typically where FormImageLocation or FormImage nodes exist)</param>
		/// <param name="mode">The open mode</param>
		/// <returns>A pointer to the form processor if successful or NULL if not. Use GetLastErrorCode
		/// to get the error number for the specific error.</returns>
		public virtual IGraphicFormProc CreateGraphicFormProc(string szLogicalFilename,
				string szPhysicalFilename, IHotFormsSession ps, FormProcMode mode) {
			return CreateGraphicFormProc(szLogicalFilename, szPhysicalFilename, ps, mode, FileType.UnknownFileType);
		}

		/// <summary>
		/// Creates and initializes a native form processor class for the specified graphic file. The
		/// caller is responsible for freeing the resulting form processor class with the corresponding
		/// FreeTextFormProc member function.
		/// </summary>
		/// <param name="szLogicalFilename">The nominal (aka short display name or logical) path of
		/// the file being passed</param>
		/// <param name="szPhysicalFilename">If logicalPath refers to a temporary file, this value 
		/// will contain the real (aka physical or actual) path to the temporary file or 
		/// directory. Otherwise this parameter can be left null as it is assumed their value is the
		/// same as that passed for logicalPath.</param>
		/// <param name="ps">The interview presentation scheme to use to read the nodal resources of the
		///	document (i.e. typically where FormImageLocation or FormImage nodes exist)</param>
		/// <param name="mode">The open mode</param>
		/// <param name="fileType">The EvmeDex internal based type of the file being opened, which is
		/// used to determine which form processor will be used to open the file.</param>
		public virtual IGraphicFormProc CreateGraphicFormProc(string szLogicalFilename,
				string szPhysicalFilename, IHotFormsSession ps, FormProcMode mode, FileType fileType) {
			Logger.Log.CreateGraphicalFormProcessor(szLogicalFilename, mode.ToString());
			IGraphicFormProc fp = null;
			// Null or empty physical names fall back to the logical name. For example, Open in the
			// converter passes null here.
			if (string.IsNullOrEmpty(szPhysicalFilename))
				szPhysicalFilename = szLogicalFilename;
			// The type is detected from the physical path, not the logical name, because that path
			// is the file actually opened.
			if (fileType == FileType.UnknownFileType)
				fileType = Util.GetFileType(new HDFileName(szPhysicalFilename));
			// No initializer is needed: the only case that does not throw assigns errMsg through
			// the out parameter.
			string errMsg;
			switch (fileType) {
				case FileType.AutomatorTemplate:
				case FileType.AutomatorPdfTemplate:
					{
						IFormProcFactory nativeFpFactory = GetNativeFormProcFactory(out errMsg);
						if (nativeFpFactory != null)
							fp = nativeFpFactory.CreateGraphicFormProc(szLogicalFilename, szPhysicalFilename,
								ps, mode, fileType);
					}
					break;
				case FileType.UnknownFileType:
					throw new FormProcFactoryException("Unknown file type.");
				default:
					throw new FormProcFactoryException(
						string.Format("Unsupported file type '{0}'.", Util.GetFileExt(fileType)));
			}

			// This follows the same free-then-throw order as the text overload, so a processor
			// created alongside a loader error is released.
			if (!string.IsNullOrEmpty(errMsg)) {
				if (fp != null)
					FreeFormProc(fp);
				throw new FormProcFactoryException(errMsg);
			}

			if (fp == null)
				throw new FormProcFactoryException("Memory allocation failure.");

			if (fp.HasError()) {
				errMsg = fp.GetErrorText();
				FreeFormProc(fp);
				throw new FormProcException(errMsg);
			}

			return fp;
		}

		/// <summary>
		/// Returns an exact duplicate of a form processor object. The form marker any
		/// any save pts in the original form processor are NOT duplicated.
		/// </summary>
		/// <param name="pFormProc">The form processor to duplicate</param>
		/// <returns>A pointer to a duplicate of the passed form processor, or NULL if in error</returns>
		public virtual IFormProc Duplicate(IFormProc pFormProc) {
			Util.NotImplemented();
			return null;
		}

		/// <summary>
		/// Used to free a form processor instance created with 
		/// CreateTextFormProc/CreateGraphicFormProc.
		/// </summary>
		/// <param name="pFormProc">The form processor to release</param>
		public virtual void FreeFormProc(IFormProc pFormProc) {
			Logger.Log.FreeFormProcessor();
			pFormProc.Dispose();
		}

		/// <summary>
		/// Creates a empty (not initialized for parsing) dot command form processor.
		/// If calling from .NET code, the managed .NET implementation of this interface
		/// will be returned (CTXTDotCmdFormProc), initialized by calling
		/// the IDotCmdFormProc::Initialize method.
		/// </summary>
		public virtual IDotCmdFormProc CreateEmptyDotCmdFormProc() {
			// Initialize is called through the interface cast, so an explicit interface
			// implementation is reached.
			CTXTDotCmdFormProc fp = new CTXTDotCmdFormProc();
			((IDotCmdFormProc)fp).Initialize();
			return fp;
		}

		/// <summary>
		/// This function creates a dot command form processor on a ".templ" file.
		/// </summary>
		/// <param name="szFileName">filename of the template file from which to load the document contents</param>
		/// <returns>On success, a pointer to a IDotCmdFormProc  derived object is returned. This object is the
		/// dot command form processor  for the file. Otherwise, a NULL value is returned. </returns>
		public virtual IDotCmdFormProc CreateTplFormProc(string szFileName) {
			FileType eType = Util.GetFileType(new HDFileName(szFileName));
			IDotCmdFormProc fp = null;
			string errMsg = null;
			// Only .templ and docx files produce a processor. Any other type returns null with no
			// exception, and errMsg is not passed back.
			if (eType == FileType.PlainTextTemplate) {
				IFormProcFactory nativeFpFactory = GetNativeFormProcFactory(out errMsg);
				if (nativeFpFactory != null)
					fp = nativeFpFactory.CreateTplFormProc(szFileName);
			} else if (eType == FileType.MSWordTemplateX) {
				fp = FormProcFactory.CreateDocxDotCmdFormProc(szFileName, out errMsg);
			}

			if (fp != null) {
				// Only the docx processor is initialized here, and only when creation reported no
				// error. A native .templ processor is returned without this call.
				if (!fp.HasError() && eType == FileType.MSWordTemplateX)
					fp.Initialize();
			}
			return fp;
		}

		/// <summary>
		/// Frees the specified dot ?! form processor.
		/// </summary>
		public virtual void FreeDotCmdFormProc(IDotCmdFormProc pFormProc) {
			pFormProc.Dispose();
		}

		/// <summary>
		/// Creates and initializes a native form processor class for the specified file. The
		/// caller is responsible for freeing the resulting form processor class with the corresponding
		/// FreeTextFormProc member function.
		/// </summary>
		/// <param name="szFilename">The file name (truncated if needed) of the file to open</param>
		public virtual ITextFormProc CreateExtractedFieldFormProc(string szFilename) {
			return CreateExtractedFieldFormProc(szFilename, FileType.UnknownFileType);
		}

		/// <summary>
		/// Creates and initializes a native form processor class for the specified file. The
		/// caller is responsible for freeing the resulting form processor class with the corresponding
		/// FreeTextFormProc member function.
		/// </summary>
		public virtual ITextFormProc CreateExtractedFieldFormProc(string szFilename, FileType fileType) {
			Logger.Log.CreateExtractedFieldFormProcessor(szFilename);
			Util.NotImplemented();
			return null;
		}

		/// <summary>
		/// Create a class of extracted field form processor from a string
		/// This method can be used by .NET applications, but does not create
		/// a native form processor.
		/// </summary>
		public virtual ITextFormProc CreateExtractedFieldFormProcFromString(string text) {
			// The null check is made before construction, so the caller gets ArgumentNullException
			// rather than a failure inside the processor.
			if (text == null)
				throw new ArgumentNullException("text");
			return new CTxtExtractedFldProc(text);
		}

		/// <summary>
		/// Creates a pseudo form processor (one that does not actually read or open
		/// any external files, rather is based wholly on input given in the method
		/// parameters. Useful for, e.g. gathering variable information from a template
		/// without having the file.  
		/// This method can be used by .NET applications, but does not create
		/// a native form processor.
		/// </summary>
		/// <param name="fileType">The file type the form processor is suppose to use as a
		/// guide when simulating opening the file.</param>
		/// <param name="fields">Meta data describing some of the fields in the document.</param>
		public virtual ITextFormProc CreateTextTemplateFieldFormProc(FileType fileType, System.Collections.Generic.IEnumerable<TemplateField> fields) {
			return new TextTemplateFieldFormProc(fileType, fields);
		}

		/// <summary>
		/// Creates a pseudo form processor (one that does not actually read or open
		/// any external files, rather is based wholly on input given in the method
		/// parameters. Useful for, e.g. gathering variable information from a template
		/// without having the file.  
		/// This method can be used by .NET applications, but does not create
		/// a native form processor.
		/// </summary>
		/// <param name="fileType">The file type the form processor is suppose to use as a
		/// guide when simulating opening the file.</param>
		/// <param name="fields">Meta data describing some of the fields in the document.</param>
		public virtual IGraphicFormProc CreateGraphicTemplateFieldFormProc(FileType fileType, System.Collections.Generic.IEnumerable<TemplateField> fields) {
			return new GraphicTemplateFieldFormProc(fileType, fields);
		}
		
		#endregion // Implementation of IFormProcFactory

		#region Instance Fields
		
		IFormProcFactory _nativeFormProcFactory;

		#endregion // Instance Fields

		#region Private Static Fields

		private static Assembly s_nativeFormProcAssembly;
		private static Type s_nativeFormProcType;

		#endregion // Private Static Fields
	}
}

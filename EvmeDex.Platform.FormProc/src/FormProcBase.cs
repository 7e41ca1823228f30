/*
 * Maps a requested FileType to a processor class and a specific-type code, fixed at construction,
 * and answers GetClass and GetSpecificType from them. Most other IFormProc members throw
 * NotImplementedException, so a subclass must override each one it uses. Dispose only sets a flag,
 * which subclasses can check through ThrowIfDisposed.
 */
#region Using Directives

using System;
using EvmeDex.Platform.Utility;

#endregion // Using Directives

namespace EvmeDex.Platform.FormProc {
	public class FormProcBase : IFormProc, IDisposable {
		#region Protected Fields

		/// <summary>
		/// Set once by Dispose(bool); none of this class's own members read it except Dispose and
		/// ThrowIfDisposed.
		/// </summary>
		protected bool _disposed = false;

		/// <summary>
		/// All three readonly fields are assigned only in the constructor, so they never change
		/// afterwards.
		/// </summary>
		protected readonly FileType FileType;
		protected readonly FORMPROC_CLASS Class;
		protected readonly FORMPROC_SPECIFIC_TYPE SpecificType;

		#endregion // Protected Fields

		#region Constructor

		/// <summary>
		/// Every supported type except JpgFile maps to FC_TEXT. For example, RichTextDocument and
		/// RichTextTemplate both give FST_RTF, while JpgFile gives FC_GRAPHIC with FST_HFT.
		/// </summary>
		public FormProcBase(FileType fileType) {
			FileType = fileType;
			switch (fileType) {
				case FileType.PlainTextTemplate:
					Class = FORMPROC_CLASS.FC_TEXT;
					SpecificType = FORMPROC_SPECIFIC_TYPE.FST_DOT;
					break;
				case FileType.RichTextDocument:
				case FileType.RichTextTemplate:
					Class = FORMPROC_CLASS.FC_TEXT;
					SpecificType = FORMPROC_SPECIFIC_TYPE.FST_RTF;
					break;
				case FileType.HtmlDocument:
				case FileType.HtmlTemplate:
					Class = FORMPROC_CLASS.FC_TEXT;
					SpecificType = FORMPROC_SPECIFIC_TYPE.FST_TXT;
					break;
				case FileType.MSWordDocument:
				case FileType.MSWordTemplate:
					Class = FORMPROC_CLASS.FC_TEXT;
					SpecificType = FORMPROC_SPECIFIC_TYPE.FST_WML;
					break;
				case FileType.JpgFile:
					Class = FORMPROC_CLASS.FC_GRAPHIC;
					SpecificType = FORMPROC_SPECIFIC_TYPE.FST_HFT;
					break;
				// Any other value, including a valid FileType not listed here, throws a plain
				// Exception, so no instance can exist with unset fields.
				default:
					throw new Exception("unsupported file type");
			}
		}

		#endregion // Constructor

		#region Protected Functions

		/// <summary>
		/// Throws in this class, so a subclass that reports errors must override it.
		/// </summary>
		protected virtual void SetError(string errMsg) {
			throw new NotImplementedException();
		}

		#endregion // Protected Functions

		#region IFormProc Members

		public virtual bool HasError() {
			throw new NotImplementedException();
		}

		public virtual string GetErrorText() {
			throw new NotImplementedException();
		}

		public virtual IFormMarker AllocMarker() {
			throw new NotImplementedException();
		}

		public virtual void FreeMarker(IFormMarker mkr) {
			throw new NotImplementedException();
		}

		public virtual bool GetPos(IFormMarker mkr) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// One of only two IFormProc members that work without overriding; it returns the value
		/// chosen in the constructor.
		/// </summary>
		public virtual FORMPROC_CLASS GetClass() {
			return Class;
		}

		public virtual bool Reset() {
			throw new NotImplementedException();
		}

		public virtual bool InTable() {
			throw new NotImplementedException();
		}

		public virtual bool Insert(string text) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Unlike its neighbours, this one names itself in the exception message.
		/// </summary>
		public virtual void AssociateDataWithField(string data) {
			throw new NotImplementedException("AssociateDataWithField");
		}

		public virtual bool InsertFile(string logicalFilename, string physicalFilename, IFormMarker mkr) {
			throw new NotImplementedException();
		}

		public virtual bool InsertFile(string logicalFilename, string physicalFilename, IFormMarker mkr, INSERT_FILE_OPTIONS options) {
			throw new NotImplementedException();
		}

		public virtual bool EndInsertFile(bool forceExcludeLastEop, out bool insertedContent) {
			throw new NotImplementedException();
		}

		public virtual bool Save() {
			throw new NotImplementedException();
		}

		public virtual bool SaveAs(string filename) {
			throw new NotImplementedException();
		}

		public virtual bool SaveAs(string filename, FileType fileType) {
			throw new NotImplementedException();
		}

		public virtual bool SaveAs(string filename, FileType fileType, string optionsJSON) {
			throw new NotImplementedException();
		}

		public virtual string GetFileName() {
			throw new NotImplementedException();
		}

		public virtual bool GetNextField() {
			throw new NotImplementedException();
		}

		public virtual bool GetNextField(bool notPreparse) {
			throw new NotImplementedException();
		}

		public virtual bool GetFieldText(out string fldText) {
			throw new NotImplementedException();
		}

		public virtual bool GetFieldText(out string fldText, bool notPreparse) {
			throw new NotImplementedException();
		}

		public virtual bool SetFieldText(string text) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns the specific type chosen in the constructor, alongside GetClass.
		/// </summary>
		public virtual FORMPROC_SPECIFIC_TYPE GetSpecificType() {
			return SpecificType;
		}

		public virtual bool AtField() {
			throw new NotImplementedException();
		}

		public virtual bool SetInsertMode(bool insertModeOn) {
			throw new NotImplementedException();
		}

		public virtual bool GetInsertMode() {
			throw new NotImplementedException();
		}

		#endregion // IFormProc Members

		#region IDisposable Members

		public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing beyond setting the flag; an override must call this base to mark the object
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (_disposed) return;
            
            _disposed = true;
        }

		#endregion // IDisposable Members

		#region Protected Methods

		/// <summary>
		/// Available to subclasses to guard their overrides; it throws ObjectDisposedException with
		/// the runtime type name once Dispose has run.
		/// </summary>
		protected void ThrowIfDisposed() {
			if (_disposed) {
				throw new ObjectDisposedException(string.Format("Attempt to use a Disposed() '{0}'.", this.GetType().FullName));
			}
		}

		#endregion // Protected Methods
	}
}

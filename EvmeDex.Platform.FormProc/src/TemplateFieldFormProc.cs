/*
 * Adapts a fixed list of template fields to the form-processing interface, so callers can walk the
 * fields one at a time. The constructor copies the supplied fields into a list, takes one
 * enumerator over that list, and maps the file type to a form class and a specific type. Callers
 * advance with GetNextField, read the current field's text with GetFieldText, and rewind the same
 * enumerator with Reset. Error text and a disposed flag are kept per instance and set through
 * SetError and Dispose.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
	/// <summary>
	/// Implements <see cref="IFormProc"/> over an underlying <see cref="IEnumerable{TemplateField}"/> and <see cref="FileType"/>.
	/// </summary>
	public abstract class TemplateFieldFormProc : IFormProc, IDisposable
	{
		bool _disposed;
		string _error;

		protected readonly FileType FileType;
		protected readonly IEnumerable<TemplateField> Fields;
		protected readonly IEnumerator<TemplateField> Enumerator;
		protected readonly FORMPROC_CLASS Class;
		protected readonly FORMPROC_SPECIFIC_TYPE SpecificType;
		
		public TemplateFieldFormProc(FileType fileType, IEnumerable<TemplateField> fields)
		{
			// A null sequence is rejected, but an empty one is accepted and gives a processor with
			// no fields.
			if (fields == null) throw new ArgumentNullException(nameof(fields));

			FileType = fileType;
			// Copying into a list takes a snapshot, so the caller's sequence is enumerated once
			// here and later changes to it are not seen.
			Fields = new List<TemplateField>(fields);
			// This single enumerator is the cursor shared by GetNextField, GetFieldText and Reset;
			// it starts before the first field.
			Enumerator = Fields.GetEnumerator();

			// All Word document, template and macro-enabled types map to FST_DOCX, and both image
			// types and both automator types map to the graphic class. Any file type not listed
			// throws, so the object is never built for it.
			switch (fileType)
			{
				case FileType.MSWordDocumentX:
					Class = FORMPROC_CLASS.FC_TEXT;
					SpecificType = FORMPROC_SPECIFIC_TYPE.FST_DOCX;
					break;

				case FileType.MSWordTemplateX:
					Class = FORMPROC_CLASS.FC_TEXT;
					SpecificType = FORMPROC_SPECIFIC_TYPE.FST_DOCX;
					break;

				case FileType.MSWordDocumentM:
				case FileType.MSWordTemplateM:
					Class = FORMPROC_CLASS.FC_TEXT;
					SpecificType = FORMPROC_SPECIFIC_TYPE.FST_DOCX;
					break;

				case FileType.HtmlTemplate:
				case FileType.PlainTextTemplate:
					Class = FORMPROC_CLASS.FC_TEXT;
					SpecificType = FORMPROC_SPECIFIC_TYPE.FST_TXT;
					break;

				case FileType.RichTextDocument:
				case FileType.RichTextTemplate:
					Class = FORMPROC_CLASS.FC_TEXT;
					SpecificType = FORMPROC_SPECIFIC_TYPE.FST_RTF;
					break;

				case FileType.GifFile:
				case FileType.JpgFile:
				case FileType.AutomatorTemplate:
				case FileType.AutomatorPdfTemplate:
					Class = FORMPROC_CLASS.FC_GRAPHIC;
					SpecificType = FORMPROC_SPECIFIC_TYPE.FST_HFT;
					break;

				default:
					throw new Exception("unsupported file type");
			}
		}

		protected void SetError(string errMsg)
		{
			_error = errMsg;
		}

		public bool HasError()
		{
			// An empty message passed to SetError counts as no error, just like null.
			return !string.IsNullOrEmpty(_error);
		}

		public string GetErrorText()
		{
			return _error;
		}
		
		public IFormMarker AllocMarker()
		{
			throw new NotImplementedException();
		}

		public void FreeMarker(IFormMarker mkr)
		{
			throw new NotImplementedException();
		}

		public bool GetPos(IFormMarker mkr)
		{
			throw new NotImplementedException();
		}

		public FORMPROC_CLASS GetClass()
		{
			return Class;
		}

		public bool Reset()
		{
			// The next GetNextField call then yields the first field again; the method always
			// reports success.
			Enumerator.Reset();

			return true;
		}

		public bool InTable()
		{
			return false;
		}
		
		public void AssociateDataWithField(string data)
		{
			throw new NotImplementedException();
		}

		public bool Insert(string text)
		{
			throw new NotImplementedException();
		}

		public bool InsertFile(string logicalFilename, string physicalFilename, IFormMarker mkr)
		{
			throw new NotImplementedException();
		}

		public bool InsertFile(string logicalFilename, string physicalFilename, IFormMarker mkr, INSERT_FILE_OPTIONS options)
		{
			throw new NotImplementedException();
		}

		public bool EndInsertFile(bool forceExcludeLastEop, out bool insertedContent)
		{
			throw new NotImplementedException();
		}

		public bool Save()
		{
			throw new NotImplementedException();
		}

		public bool SaveAs(string filename)
		{
			throw new NotImplementedException();
		}

		public bool SaveAs(string filename, FileType fileType)
		{
			throw new NotImplementedException();
		}

		public bool SaveAs(string filename, FileType fileType, string optionsJSON)
		{
			throw new NotImplementedException();
		}

		public string GetFileName()
		{
			throw new NotImplementedException();
		}

		public bool GetNextField()
		{
			// Returns false once the last field has been passed; with an empty list, the first
			// call already returns false.
			return Enumerator.MoveNext();
		}

		public bool GetNextField(bool notPreparse)
		{
			throw new NotImplementedException();
		}

		public bool GetFieldText(out string fldText)
		{
			// Reads the field the shared enumerator is on, so call it only after GetNextField has
			// returned true. The text is never null, because the TemplateField constructor turns
			// null into an empty string.
			fldText = Enumerator.Current.FieldText;

			return true;
		}

		public bool GetFieldText(out string fldText, bool notPreparse)
		{
			throw new NotImplementedException();
		}

		public bool SetFieldText(string text)
		{
			throw new NotImplementedException();
		}

		public FORMPROC_SPECIFIC_TYPE GetSpecificType()
		{
			return SpecificType;
		}

		public bool AtField()
		{
			throw new NotImplementedException();
		}

		public bool SetInsertMode(bool insertModeOn)
		{
			throw new NotImplementedException();
		}

		public bool GetInsertMode()
		{
			throw new NotImplementedException();
		}

		#region IDisposable

		/// <summary>
		/// Calls <see cref="Dispose(bool)"/> with true, and calls <see cref="GC.SuppressFinalize(object)"/> to avoid finalizing this object.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Marks this object as disposed.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			// Don't throw an exception when disposing a form twice, as suggested here:
			//     https://msdn.microsoft.com/en-us/library/windows/desktop/akad93ab.aspx
			if (_disposed) return;

			// Only the flag changes; the field list and the enumerator are left as they are.
			_disposed = true;
		}

		void ThrowIfDisposed()
		{
			// The message uses the runtime type's full name, so a derived processor is reported
			// under its own name.
			if (_disposed) throw new ObjectDisposedException(string.Format("Attempt to use a Disposed() '{0}'.", this.GetType().FullName));
		}

		#endregion
	}
}

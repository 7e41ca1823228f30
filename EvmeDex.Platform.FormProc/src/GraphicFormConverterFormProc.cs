/*
 * Adapts a graphic form processor to the text converter interface, so converter code can walk and
 * rewrite the fields of a graphic template. Open creates the processor through the injected
 * factory in read-write template mode. Field calls then forward to it, and Close or Dispose
 * returns it to the factory. A deletion is only recorded in a flag and is applied as empty field
 * text when the next field is requested.
 */
using System;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc {
	public class GraphicFormConverterFormProc : ITextConverterFormProc {
		private readonly IFormProcFactory _formProcFactory;
		private readonly IHotFormsSession _session;
		/// <summary>
		/// Null until Open and again after Close; the field and save methods use it without a
		/// check, so Open must succeed first.
		/// </summary>
		private IGraphicFormProc _fp;
		private bool _fieldDeleted;

		public GraphicFormConverterFormProc(IFormProcFactory formProcFactory, IHotFormsSession session) {
			_formProcFactory = formProcFactory ?? throw new ArgumentNullException(nameof(formProcFactory));
			_session = session ?? throw new ArgumentNullException(nameof(session));
		}

		#region ITextConverterFormProc implementation
		public void SetText(string text) {
			_fp.SetFieldText(text);
		}
		public string GetText() {
			_fp.GetFieldText(out string txt);
			return txt;
		}
		public bool Open(string fileName) {
			if(fileName == null)
				throw new ArgumentNullException(nameof(fileName));
			// A second Open without Close throws, so each instance holds at most one form
			// processor.
			if (_fp != null)
				throw new Exception("Internal error: form processor non-null");
			_fp = _formProcFactory.CreateGraphicFormProc(fileName, null, _session, FormProcMode.TEMPLATE_READ_WRITE);
			_fieldDeleted = false;
			// When the old-form-wizard exception is thrown, _fp stays set, so Close still frees
			// it.
			if (_fp != null && _fp.GetDoc() != null && _fp.GetDoc().HasOldFormWizard())
				throw new Exception(string.Format(Properties.Resources.OLD_FORM_INTERVIEW, fileName));
			return _fp != null;
		}
		public void Close() {
			if (_fp != null) {
				_formProcFactory.FreeFormProc(_fp);
				_fp = null;
				_fieldDeleted = false;
			}
		}
		public bool GetNextField11() {
			// The pending deletion blanks the current field before moving on, so it clears the
			// field that DeleteField11 marked rather than the next one.
			if(_fieldDeleted) {
				_fp.SetFieldText(string.Empty);
				_fieldDeleted = false;
			}
			return _fp.GetNextField();
		}
		public bool GetFieldText11(out string txt) {
			return _fp.GetFieldText(out txt);
		}
		public bool DeleteField11() {
			_fieldDeleted = true;
			return true;
		}
		public IConverterCell GetFieldCell(IConverterField field) {
			return null;
		}
		public IConverterRow GetFieldRow(IConverterField field) {
			return null;
		}
		public void InsertField(string fieldText, out IConverterField field) {
			field = new PlainTextField(fieldText);
			_fp.SetFieldText(fieldText);
			// The inserted text replaces the current field's text, so any pending deletion is
			// dropped.
			_fieldDeleted = false;
		}
		public void InsertFieldAfterRow(IConverterRow row, string fieldText) {
			throw new Exception("Unexpected call to InsertFieldAfterRow for form content.");
		}
		public bool IsFieldAtParagraphEnd() {
			return false;
		}
		public bool IsFieldAtParagraphStart() {
			return false;
		}
		public bool MergeWithNextParagraphReverse() {
			return true;
		}
		public bool SetEvmeDexVersion() {
			return true;
		}
		public bool UpdateWordCompatibility() {
			return true;
		}
		public bool SetDocVar(string name, string value) {
			return true;
		}
		public bool SaveAs(string fileName) {
			return _fp.SaveAs(fileName);
		}
		public void Dispose() {
			Close();
		}
		public FileType FileType => FileType.AutomatorTemplate;
		#endregion

		#region PlainTextField
		private class PlainTextField : IConverterField {
			public PlainTextField(string fieldText) {
				FieldText = fieldText;
			}
			public string FieldText { get; }
		}
		#endregion
	}
}

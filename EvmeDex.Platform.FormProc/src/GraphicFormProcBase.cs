using System;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc {

	/// <summary>
	/// Provides support for parameterized templates (.ptf and .ptx files)
	/// </summary>
	public class GraphicFormProcBase : FormProcBase, IGraphicFormProc {

		/// <summary>
		/// Initializes a new instance of the GraphicFormProcBase class
		/// </summary>
		/// <param name="fileType">The file type (e.g. FT_PTEMPLATE_BINARY)
		/// corresponding to the type of the file being processed</param>
		public GraphicFormProcBase(FileType fileType)
			: base(fileType) {
			// This is the graphic counterpart of the text-class check, but it throws
			// ArgumentOutOfRangeException naming fileType rather than InvalidOperationException.
			// Callers that catch one of these will not catch the other.
			if (Class != FORMPROC_CLASS.FC_GRAPHIC)
				throw new ArgumentOutOfRangeException("fileType");
		}

		/// <summary>
		/// Returns the current field location as relative to the field area:( is the upper left corner
		///  (WPD corresponds to the top, left of the "page")
		/// This method should be overridden by parameterized templates form processors.
		/// </summary>
		/// <param name="location">the field location, in WPD space, relative to the upper left of the field area</param>
		public virtual void GetFieldLocation(out string location) { throw new NotImplementedException(); }

		/// <summary>
		/// Gets a wordperfect document object for making changes to specific wordperfect fields.
		/// Was used by interview end user activities to add fields
		/// Deprecated, but cannot be removed because the interview end user activities still use it
		/// </summary>
		/// <returns>Returns a pointer  to the wordperfect document. Returns NULL if an error occurs.</returns>
		public virtual IHotFormsDocument GetDoc() { throw new NotImplementedException(); }

		/// <summary>
		/// Called to let an image display mode MAY turn on a background spell checker if
		/// one is requested. Most implementation will override and ignore this method
		/// </summary>
		/// <returns>True on success, false on error</returns>
		public virtual bool SpellCheckOn() { throw new NotImplementedException(); }

		/// <summary>
		/// Returns the current field type. Used to easily support new field
		/// types that shouldn't have their own method.
		/// </summary>
		public virtual short GetFieldType() { throw new NotImplementedException(); }

		/// <summary>
		/// Indicates whether the field is an auto field. Used by the HTML form renderer
		/// when handling an interview auto field. Deprecated with development for the HTML
		/// form renderer. PORTING_NOTE: since the form renderers were built to
		/// be the same code for both EvmeDex 5.1-based and EvmeDex 6-based
		/// implementations, we cannot omit this.
		/// </summary>
		public virtual bool IsAutoField() { throw new NotImplementedException(); }

		/// <summary>
		/// Called before an interview is displayed with the total number of rows in
		/// the table governed by the iterating input (e.g. multiple entry or iterated table).
		/// </summary>
		/// <param name="rows">Total number of unfiltered rows</param>
		public virtual bool SetUnfilteredRowCount(int rows) { throw new NotImplementedException(); }

		/// <summary>
		/// This method is called before an interview is displayed to supply the number
		/// of interview-relevant rows in the table being presented underlying the
		/// current question (TableVarDef). If a conditation is attached to the
		/// display of the table, then the total number of rows displayed may be
		/// different than the total number of rows included in the table.
		/// 
		/// Filtered rows are numbered in an index starting from 0.
		/// </summary>
		/// <param name="rows">Total number of filtered (relevant) rows</param>
		public virtual bool SetFilteredRowCount(int rows) { throw new NotImplementedException(); }

		/// <summary>
		/// This method is called before an interview is displayed or the end
		/// user chooses to go to a particular row. The index passed is
		/// the current row (zero-based) that is being displayed (or to be displayed).
		/// </summary>
		/// <param name="row">The zero-based row index that represents the current display
		/// point in the interview</param>
		public virtual bool SetCurrentRowIndex(int row) { throw new NotImplementedException(); }

		/// <summary>
		/// This method is called before an interview is displayed or the end
		/// user chooses to go to a particular row using an abstract counter
		/// represented by the document's row manual numbering system.
		/// For example, if a table contained three rows
		/// 
		///  Index (zero-based, same as FilterRowIndex)	Row Number
		///  0	1
		///  1	100
		///  2	101
		/// 
		/// Then the row that contains the answer to the question 'The 100th form?'
		///  would have the answer contain 2
		/// </summary>
		/// <param name="row">The RowNumber in TABLE_S rows that is the destination point</param>
		public virtual bool SetCurrentManualIndex(int row) { throw new NotImplementedException(); }
	}
}

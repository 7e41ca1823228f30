/*
 * Maps template fields onto content controls in a DOCX host document and keeps an in-memory field
 * list in step with that document. Each field's canonical text goes into its control's placeholder
 * text, its ID into the control Tag, and a generated display string (delimiters, body, indicator
 * characters, optional icon) into the control's visible range. Insert and replace calls write to
 * the document and then go through OnFieldAdded or OnFieldModified, which also update the list
 * builder that GetFieldSnapshot freezes. Document events arriving through the incoming event proxy
 * (add, delete, enter, exit) drive the same repository and notifications for edits made directly
 * in the document, including copy and paste. Edits that touch many controls switch screen updating
 * off and restore the caller's setting afterward.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// Works over one field repository and one host document; the constructor also makes this
	/// instance the repository's FieldSerializer.
	/// </summary>
	public sealed class DocxTemplateModel : WordTemplateModelBase, IDocxTemplateModel, ITextTemplateModel, IFieldIDGenerator, ITemplateModel, IDisposable, IDocxFieldDeserializer, IFieldsTemplateModel {

		/// <summary>
		/// Returns a tag only for rich-text or picture controls whose Tag parses as a FieldTag. Any
		/// other control type, an empty tag or an unparseable tag gives null, and callers
		/// throughout the class treat null as meaning the control is not one of the template's
		/// fields.
		/// </summary>
		internal static FieldTag GetFieldTag(IWordContentControl control) {
			if (control == null) {
				throw new ArgumentNullException("control");
			}
			if ((control.Type == WordContentControlType.RichText || control.Type == WordContentControlType.Picture) && !string.IsNullOrEmpty(control.Tag)) {
				FieldTag fieldTag;
				if (FieldTag.TryParse(control.Tag, out fieldTag)) {
					return fieldTag;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks the tag's ID up in the repository and re-parses the field found, so a missing ID
		/// yields null rather than an exception.
		/// </summary>
		private Field GetAndUpdateField(FieldTag fieldTag, IDocxFieldRepository fields) {
			if (fieldTag == null) {
				throw new ArgumentNullException("fieldTag");
			}
			if (fields == null) {
				throw new ArgumentNullException("fields");
			}
			var field = GetField(fieldTag, fields);
			if (field == null) {
				return null;
			}
			field = UpdateField(field);
			return field;
		}
		/// <summary>
		/// Re-parses the field's own text under a fresh ID so that a field whose type changed after
		/// its text was edited is rebuilt as the right subclass. If parsing yields nothing, the
		/// text is kept as an ExpressionField. The repository is only touched when the type
		/// differs; otherwise the original instance, with its original ID, is returned and the
		/// freshly parsed copy is dropped. Because ReplaceField rewrites the control, a type change
		/// also redraws it.
		/// </summary>
		private Field UpdateField(Field field) {
			//re-parse the field
			Field newField;
			FieldReader reader = new FieldReader(new FieldComponentCollection(ComponentRepositoryContext));
			reader.TryParseField(field.ToString(), NewFieldId(), out newField);
			if (newField == null)
				newField = new ExpressionField(NewFieldId()) { Statement = field.ToString() };

			if (newField.FieldType != field.FieldType) {
				//replace the field in the repo
				ReplaceField(field, newField);
				field = newField;
			}
			return field;
		}
		private Field GetField(FieldTag fieldTag, IDocxFieldRepository fields) {
			Field field;
			if (!fields.TryGetField(fieldTag.ID, out field))
				return null;
			return field;
		}
		/// <summary>
		/// Entry point used by selection and exit handling: a control that is not a field control
		/// returns null before the repository is consulted.
		/// </summary>
		public Field GetAndUpdateField(IWordContentControl control, IDocxFieldRepository fields) {
			if (control == null) {
				throw new ArgumentNullException("control");
			}
			if (fields == null) {
				throw new ArgumentNullException("fields");
			}
			FieldTag fieldTag = GetFieldTag(control);
			if (fieldTag == null) {
				return null;
			}
			return GetAndUpdateField(fieldTag, fields);
		}

		/// <summary>
		/// Builds a form processor over this model for the DOCX template file type; CreateParseItem
		/// passes it to the parse item.
		/// </summary>
		public ITextFormProc GetFieldsFormProc() {
			return new FieldsFormProc(this, FileType.MSWordTemplateX);
		}

		/// <summary>
		/// Indicator characters appended after a field's display body to flag its properties.
		/// GetIndicatorStartOffset searches for them to find where the grey-coloured tail of the
		/// display text begins, so a body that itself contains one of these characters is greyed
		/// from that point on.
		/// </summary>
		const char CommentIndicator = '¢';
		const char PreserveEmptyParagraphIndicator = '•';
		const char UnansweredTextIndicator = '˘';
		const char FontNameIndicator = 'ƒ';
		const char FillAndPaddingIndicator = '◊';
		const char SortOrderAscendingIndicator = '↑';
		const char SortOrderDescendingIndicator = '↓';
		const char FilterIndicator = 'Ω';
		const char KeepHeaderIndicator = 'ˆ';
		const char KeepFooterIndicator = 'ˇ';
		const char NoInterviewIndicator = '▫';
		const char KeepSectionPropertiesIndicator = '§';
		const char KeepStylesIndicator = 'ˢ';

		/// <summary>
		/// The only file type that GetAllowedInsertTemplateTypes reports; the same array instance
		/// is returned on every call.
		/// </summary>
		private static readonly FileType[] s_allowedInsertTemplateTypes = new FileType[] { FileType.MSWordTemplateX };

		//characters that will prevent us from injecting 0-width characters between fields
		private static readonly char[] s_multipleFieldIndicators = { CommentIndicator, PreserveEmptyParagraphIndicator };
		/// <summary>
		/// Indicator sets per field kind: GetIndicatorStartOffset searches only the set matching
		/// the field's class, so, for example, a repeat field's sort arrows are not treated as
		/// indicators inside a variable field's text.
		/// </summary>
		private static readonly char[] s_placeholderFieldIndicators = { UnansweredTextIndicator, FontNameIndicator, FillAndPaddingIndicator };
		private static readonly char[] s_repeatFieldIndicators = { SortOrderAscendingIndicator, SortOrderDescendingIndicator, FilterIndicator };
		private static readonly char[] s_insertFieldIndicators = { KeepHeaderIndicator, KeepFooterIndicator };
		private static readonly char[] s_assembleFieldIndicators = { NoInterviewIndicator };

		/// <summary>
		/// Display colours chosen by GetFieldColor from the field type; the comment colour is laid
		/// over the comment and indicator tail afterward by FormatIndicators.
		/// </summary>
		private static readonly Color s_placeholderFieldColor = Color.Blue;
		private static readonly Color s_conditionalFieldColor = Color.FromArgb(0, 128, 0);
		private static readonly Color s_repeatFieldColor = Color.FromArgb(128, 0, 0);
		private static readonly Color s_insertFieldColor = Color.FromArgb(0, 64, 128);
		private static readonly Color s_assembleFieldColor = Color.FromArgb(255, 128, 0);
		private static readonly Color s_askFieldColor = Color.FromArgb(128, 0, 128);
		private static readonly Color s_languageFieldColor = Color.FromArgb(255, 0, 0);
		private static readonly Color s_markerFieldColor = Color.DarkCyan;
		private static readonly Color s_commentColor = Color.Gray;

		/// <summary>
		/// Icon file names joined to the program-files directory by GetTemplateIconPath and
		/// GetInsertImageIconPath; the directory value ends in a backslash so plain concatenation
		/// gives a valid path.
		/// </summary>
		private static readonly string s_iconDirectory = "Images\\";
		private static readonly string s_docWordIcon = "doc_word.png";
		private static readonly string s_docTextIcon = "doc_text.png";
		private static readonly string s_insertImageIcon = "InsertImage.png";
		/// <summary>
		/// Upper bound on the merge-text component name shown in a multiple-choice variable's
		/// display text; a longer name is cut to its first 50 characters.
		/// </summary>
		const int MaximumMCMergeTextDisplayLength = 50;

		const int TemplateChangeBufferMilliseconds = 500;
		/// <summary>
		/// A hair space separates the field body from its indicators and flanks the icon marker, so
		/// this extra markup adds almost no width to the displayed field.
		/// </summary>
		const char HAIR_SPACE = '\u200A';
		/// <summary>
		/// Marker character written into display text where InsertFieldImage later adds the icon
		/// picture and then deletes this character.
		/// </summary>
		const char IMAGE_PLACEHOLDER = '/';

		/// <summary>
		/// Repository pairing each Field with its content control and giving both an index; these
		/// indexes match positions in _fieldListBuilder.
		/// </summary>
		private readonly IDocxFieldRepository _fields;
		/// <summary>
		/// ID of the field whose enter event was last handled; it suppresses repeated enter
		/// notifications for the same field and is cleared on exit.
		/// </summary>
		private string _currentFieldID = "";
		/// <summary>
		/// Loaded lazily by the FieldAppearanceModel getter from a document variable; null means it
		/// has not been loaded yet.
		/// </summary>
		private IFieldAppearanceModel _fieldAppearanceModel;
		public override bool SupportsImages { get; } = true;
		public override bool SupportsRichFormats { get; } = true;
		private readonly IdGenerator _idGenerator;

		private IWordApplication _application;

		/// <summary>
		/// Mutable mirror of the repository as TemplateField entries, kept index-for-index by
		/// OnFieldAdded, OnFieldDeleted and OnFieldModified and frozen on demand by
		/// GetFieldSnapshot.
		/// </summary>
		private ImmutableList<TemplateField>.Builder _fieldListBuilder;
		private ITemplateFieldCreator _templateFieldCreator;
		/// <summary>
		/// Together with the flag below this decides when GetFieldSnapshot recomputes field
		/// contexts: either the table count differs from the count at the last recompute, or the
		/// table monitor has flagged a change since then.
		/// </summary>
		private int _lastTableCount;
		private bool _tableCountChanged;

		//the field locked for merge when saving the final document
		private Field _lockedField;

		/// <summary>
		/// Rejects any host document whose extension is not the DOCX template extension, compared
		/// case-insensitively, and requires a repository and a table monitor. Fields are loaded
		/// from the document before the field list is built, so the list starts index-aligned with
		/// the repository, and event handlers are attached last, once all the state they touch is
		/// set.
		/// </summary>
		public DocxTemplateModel(IWordDocument hostDoc,
								 ITemplateRepositoryContext templateRepositoryContext,
								 ITemplateTranslationService templateTranslationService,
								 ISchedulerProvider schedulerProvider,
								 ITemplateModelIncomingEventProxy templateModelIncomingEventProxy,
								 IDocxFieldRepository fieldRepository,
								 ITableCountMonitor tableCountMonitor) : base(hostDoc, 
																				templateModelIncomingEventProxy, 
																				templateRepositoryContext, 
																				templateTranslationService, 
																				schedulerProvider) {
			//is this a docx?
			if (!System.String.Equals(System.IO.Path.GetExtension(hostDoc.FullName), Util.GetFileExt(FileType.MSWordTemplateX), StringComparison.OrdinalIgnoreCase)) {
				throw new ArgumentException("Not a DOCX template.", "hostDoc");
			}
			if (tableCountMonitor == null) throw new ArgumentNullException(nameof(tableCountMonitor));

			_idGenerator = new IdGenerator();
			_application = hostDoc.Application;
			_fields = fieldRepository ?? throw new ArgumentNullException("fieldRepository");
			// This assignment happens before LoadFieldsFromTemplate calls Populate on the
			// repository.
			_fields.FieldSerializer = this;
			_fieldAppearanceModel = null;
			_templateFieldCreator = new TemplateFieldCreator();
			LoadFieldsFromTemplate();
			_fieldListBuilder = ImmutableList.CreateBuilder<TemplateField>();
			// Builds one TemplateFieldWithContext per repository field in repository order, which
			// the index-based updates in the field list overrides rely on.
			_fieldListBuilder.AddRange(_fields.AllFields.Select(f => CreateTemplateFieldWithContext(f)));
			// Baseline for the table-count comparison in GetFieldSnapshot.
			_lastTableCount = Document.Tables.Count;
			_tableCountChanged = false;

			// Hook up event listeners

			_templateModelIncomingEventProxy.ContentControlAfterAdd += Document_ContentControlAfterAdd;
			_templateModelIncomingEventProxy.ContentControlBeforeDelete += Document_ContentControlBeforeDelete;
			_templateModelIncomingEventProxy.ContentControlOnEnter += Document_ContentControlOnEnter;
			_templateModelIncomingEventProxy.ContentControlOnExit += Document_ContentControlOnExit;
			// Document_Activate is attached to the same after-add event as
			// Document_ContentControlAfterAdd, so adding a control also returns focus to the
			// document.
			_templateModelIncomingEventProxy.ContentControlAfterAdd += Document_Activate;
			tableCountMonitor.TableCountChanged += TableCountMonitor_TableCountChanged;
		}

		/// <summary>
		/// Asks the repository for the field's context and hands field and context to the creator,
		/// producing the entry stored in the field list.
		/// </summary>
		private TemplateFieldWithContext CreateTemplateFieldWithContext(Field field) {
			FieldContext context;
			_fields.GetFieldContext(field, out context);
			return _templateFieldCreator.CreateTemplateFieldWithContext(field, context);
		}
		/// <summary>
		/// Only the first change since the last snapshot calls FieldChanged; later changes are
		/// absorbed until GetFieldSnapshot clears the flag, so a burst of table edits leads to a
		/// single refresh.
		/// </summary>
		private void TableCountMonitor_TableCountChanged(object sender, EventArgs e) {
			if (!_tableCountChanged) {
				_tableCountChanged = true;
				//this event can flow fast -- 
				//  so use FieldChanged because it is protected by
				//  the Buffered Event Publisher
				FieldChanged();
			}
		}

		/// <summary>
		/// The control argument is not consulted; focus simply returns to the document.
		/// </summary>
		public void Document_Activate(IWordContentControl oldContentControl) {
			SetFocusToDoc();
		}

		/// <summary>
		/// Wraps the live document selection on every read, so two reads can give different ranges
		/// if the selection moves between them.
		/// </summary>
		public ITextRange Selection {
			get {
				ThrowIfDisposed();
				return new DocxRangeModel(Document.Selection.Range, _fields, this);
			}
		}
		/// <summary>
		/// Rebuilds the display text the selected field would get from the current appearance
		/// settings (start marker, body, end marker) and compares it ordinally with the control's
		/// text, so any difference, even in spacing, reports true. No selected field, or an image
		/// field held in a picture control, reports false.
		/// </summary>
		public override bool HasInconsistentFieldAppearance() {
			Field selectedField = SelectedField;
			if (selectedField == null) return false;

			IWordContentControl control = _fields.GetContentControl(selectedField.ID);
			//we don't support field appearance of pictures
			if (selectedField.FieldType == FieldType.Image && control.Type == WordContentControlType.Picture)
				return false;

			string iconPath;
			int iconOffset;
			string fieldText = CreateFieldText(selectedField, out iconPath, out iconOffset);
			string expectedDisplayText = string.Format("{0}{1}{2}", GetStartFieldMarker(selectedField), fieldText, GetEndFieldMarker(selectedField));
			if (!expectedDisplayText.Equals(control.Range.Text, StringComparison.Ordinal)) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns the fields from the story start up to the selection start when preceding is
		/// true, otherwise from the selection end to the story end. Example: a selection of 40 to
		/// 55 in a story ending at 200 gives the range 0 to 40 or 55 to 200.
		/// </summary>
		public IList<Field> GetFieldsOutsideSelection(bool preceding) {
			DocxRangeModel docxRange = Selection as DocxRangeModel;
			if (docxRange == null) throw new InvalidOperationException();

			int start = preceding ? 0 : docxRange.End;
			int end = preceding ? docxRange.Start : GetStoryEnd(docxRange);
			return Selection.CreateNewRange(start, end).Fields;
		}
		/// <summary>
		/// Picks the first footnote whose range contains the whole selection, or null; the endnote
		/// helper below does the same for endnotes.
		/// </summary>
		private IWordFootnote GetCurrentFootnote() {
			return Document.Footnotes.Where(f => f.Range.Start <= Selection.Start && f.Range.End >= Selection.End).FirstOrDefault();
		}
		private IWordEndnote GetCurrentEndnote() {
			return Document.Endnotes.Where(f => f.Range.Start <= Selection.Start && f.Range.End >= Selection.End).FirstOrDefault();
		}

		/// <summary>
		/// Validates offsets against a given story end: both must lie in 0 to contentEnd and end
		/// may not precede start, so an empty range where start equals end passes.
		/// </summary>
		private void CheckRange(int start, int end, int contentEnd) {
			if (start < 0 || start > contentEnd) {
				throw new ArgumentOutOfRangeException("start");
			}
			if (end < 0 || end > contentEnd) {
				throw new ArgumentOutOfRangeException("end");
			}
			if (end < start) {
				throw new ArgumentOutOfRangeException("Range end must be greater than or equal to start");
			}
		}
		/// <summary>
		/// Same rules measured against the range's own story, raising a plain Exception. Since
		/// start may not exceed end and end may not exceed the story end, the start is bounded by
		/// the story end as well.
		/// </summary>
		private void CheckRange(ITextRange range) {
			int start = range.Start;
			int end = range.End;
			int storyEnd = GetStoryEnd(range);
			if (start > end) {
				throw new Exception("The start of a range may not be after the end.");
			}
			if (start < 0) {
				throw new Exception("The start of a range may not be negative.");
			}
			if (end > storyEnd) {
				throw new Exception("The end of a range may not be greater than the end of the story.");
			}
		}

		/// <summary>
		/// Returns a screen rectangle around the field's widened range, one character either side
		/// of the control. A field with no control raises ArgumentException.
		/// </summary>
		public System.Windows.Rect GetFieldPosition(Field field) {
			this.ThrowIfDisposed();
			if (field == null) {
				throw new ArgumentNullException("field");
			}
			DocxRangeModel range = GetFieldRange(field) as DocxRangeModel;
			if (range == null) {
				throw new ArgumentException("field");
			}

			//GetRangePosition gets wider rectangles than we need if a range ends with a space character
			//Collapsing it and calling GetRangePosition second time should give us the info
			//that we need.
			System.Windows.Rect rect = Document.GetRangePosition(range.Range);
			// Collapsing changes this range object itself, so after this point it only marks the
			// start position.
			range.Range.Collapse(WordCollapseDirection.Start);
			System.Windows.Rect collapsedRect = Document.GetRangePosition(range.Range);
			// When the collapsed rectangle starts further right than the full one, the full range
			// began with leading space; the collapsed rectangle is kept and given the remaining
			// width, at least 100. Example: full X 50 and width 300, collapsed X 60, gives width
			// max(100, 300 - 10) = 290.
			if (rect.TopLeft.X != collapsedRect.TopLeft.X) {
				//fields have space after, but sometimes they don't
				// have a preceding space (depends on how they were made)
				collapsedRect.Width = Math.Max(100, rect.Width - (collapsedRect.X - rect.X));
				rect = collapsedRect;
			} else {
				// Otherwise both rectangles start at the same X and the full one is kept, padded
				// by 7 in width.
				rect.Width += 7;
			}

			// fudge it a little by shifting up and to the left,  and by making the rect just a bit taller
			rect.X -= 3;
			rect.Y -= 1;
			rect.Height += 3;
			return rect;
		}

		/// <summary>
		/// Range of the control's content only, without surrounding characters, or null when the
		/// field has no control. SelectedField uses it to require that the selection lies inside
		/// the field.
		/// </summary>
		public ITextRange GetFieldContentRange(Field field) {
			this.ThrowIfDisposed();
			if (field == null) {
				throw new ArgumentNullException("field");
			}
			IWordContentControl control;
			if (!_fields.TryGetContentControl(field.ID, out control)) {
				return null;
			}
			return new DocxRangeModel(control.Range, _fields, this);
		}
		/// <summary>
		/// Range including one character on each side of the control, built by GetControlRange, or
		/// null when the field has no control. InsertField's overlap checks and the
		/// selection-moving methods measure against this widened range.
		/// </summary>
		public ITextRange GetFieldRange(Field field) {
			this.ThrowIfDisposed();
			if (field == null) {
				throw new ArgumentNullException("field");
			}
			IWordContentControl control;
			if (!_fields.TryGetContentControl(field.ID, out control)) {
				return null;
			}
			return new DocxRangeModel(GetControlRange(control), _fields, this);
		}
		/// <summary>
		/// Widens a copy of the control's range by one position at each end, so 120 to 135 becomes
		/// 119 to 136; the control's own range is untouched because only the duplicate is moved.
		/// </summary>
		private IWordRange GetControlRange(IWordContentControl control) {
			IWordRange range = control.Range;
			//include the surrounding area in the control range
			IWordRange controlRange = range.Duplicate;
			controlRange.Start = range.Start - 1;
			controlRange.End = range.End + 1;
			return controlRange;
		}
		/// <summary>
		/// Places an empty selection at the start of the widened field range, which is one position
		/// before the control.
		/// </summary>
		public void MoveSelectionBeforeField(Field field) {
			this.ThrowIfDisposed();
			ITextRange fieldRange = GetFieldRange(field);
			ITextRange newRange = fieldRange.CreateNewEmptyRange(fieldRange.Start);
			newRange.Select();
		}
		/// <summary>
		/// Places an empty selection at the end of the widened field range, one position after the
		/// control.
		/// </summary>
		public void MoveSelectionAfterField(Field field) {
			this.ThrowIfDisposed();
			ITextRange fieldRange = GetFieldRange(field);
			ITextRange newRange = fieldRange.CreateNewEmptyRange(fieldRange.End);
			newRange.Select();
		}

		public string NewFieldId() {
			this.ThrowIfDisposed();
			return _idGenerator.NewFieldId();
		}

		/// <summary>
		/// Only DocxRangeModel ranges are accepted, because the private overload needs the
		/// underlying document range and the list of fields the range contains.
		/// </summary>
		public void InsertField(Field field, ITextRange range) {
			this.ThrowIfDisposed();
			if (field == null) {
				throw new ArgumentNullException("field");
			}
			if (range == null) {
				throw new ArgumentNullException("range");
			}
			DocxRangeModel docxRangeModel = range as DocxRangeModel;
			if (docxRangeModel == null) {
				throw new ArgumentException("Not a DocxRangeModel.", "range");
			}
			List<Field> fields = docxRangeModel.AllFields;
            InsertField(field, docxRangeModel.Range, fields);
		}
		/// <summary>
		/// Adjusts the target range so that the new control neither ends on the story's final
		/// paragraph mark nor overlaps existing fields, adds a control there, writes the field into
		/// it and registers it with the repository. Screen updating is switched off for the
		/// duration and restored in the finally block only if it was changed.
		/// </summary>
		private void InsertField(Field field, IWordRange range, List<Field> rangeFields) {
			bool saveScreenUpdating = _application.ScreenUpdating;
			try {
				if (saveScreenUpdating) {
					_application.ScreenUpdating = false;
				}
				//there are certain cases when we want to back up a character
				int storyEnd = GetStoryEnd(range);
				int end = range.End;

				// don't allow inserting a field immediately before the final end-of-story paragraph marker
				if ((end > 0) && (end >= storyEnd) && StoryRequiresTrailingParagraphMark(range)) {
					// At the end of a story that needs its trailing paragraph mark, the end moves
					// back one position and the start is clamped to it. Example: story end 100,
					// selection 95 to 100 becomes 95 to 99, and 100 to 100 becomes 99 to 99. In
					// this branch the fields in the range are not checked.
					end--;
					int start = range.Start;
					if (start > end - 1) {
						start = end;
					}
					range = range.Duplicate;
					range.Start = start;
					range.End = end;
				} else {
					// don't insert a field where the selection includes fields
					// and don't insert inside a field
					// the native support for content controls treats content controls atomically
					int nFields = rangeFields.Count;
					// More than two fields in the range is refused outright; one or two are
					// tolerated only when the selection clips just the outer character of a
					// field's widened range.
					if (nFields > 2) {
						throw new ArgumentException("The selection must not include fields.");
					}
					if (nFields > 0) {
						// we may change the start and/or end of the selection so that
						// we avoid including fields that exist in the selected range
						// in order to avoid native content control errors
						int start = range.Start;
						int end2 = end;
						// The first field decides the start and end trimming. With widened range
						// 50 to 60, a start of 59 moves to 60 while 58 throws, and an end of 51
						// moves back to 50 while 52 throws. A start or end on the boundary itself
						// is left as is.
						ITextRange r = GetFieldRange(rangeFields[0]);
						int fieldStart = r.Start;
						int fieldEnd = r.End;

						//don't start in a field
						if (fieldStart < start && start < fieldEnd) {
							// fail if it's greater than 1 character in
							if (start < fieldEnd - 1) {
								throw new ArgumentException("The current selection begins inside a field.");
							}
							// otherwise, don't include the trailing character
							start = fieldEnd;
						}

						//don't end in a field
						if (fieldStart < end2 && end2 < fieldEnd) {
							// fail if it's greater than 1 character in
							if (fieldStart < end2 - 1) {
								throw new ArgumentException("The current selection ends inside a field.");
							}
							// otherwise, don't include the leading character
							end2 = fieldStart;
						}

						// With two fields, only the end of the selection is checked against the
						// second field, using the same one-character rule.
						if (nFields == 2) {
							r = GetFieldRange(rangeFields[1]);
							int fieldStart2 = r.Start;
							int fieldEnd2 = r.End;

							//also no ending in the second field
							if (fieldStart2 < end2 && end2 < fieldEnd2) {
								if (fieldStart2 < end2 - 1) {
									throw new ArgumentException("The current selection ends inside a field.");
								}
								// otherwise, don't include the leading character
								end2 = fieldStart2;
							}

						}
						// The trimmed offsets are applied to a duplicate, leaving the caller's
						// range object unchanged.
						range = range.Duplicate;
						range.Start = start;
						range.End = end2;
					}
				}
				// The final range is selected before the control is added, so the document
				// selection follows the insert point.
				range.Select();

				// This check runs after the trimming above, so a range that still sits inside a
				// content control cannot take a field.
				if (range.ParentContentControl != null) {
					throw new ArgumentException("Cannot insert a field inside another field.");
				}
				// Add events are paused only while the control is created; this method registers
				// the field itself through _fields.Add below.
				_templateModelIncomingEventProxy.PauseControlAddEvents = true;

				// Image fields get a picture control and all others a rich-text control;
				// GetFieldTag accepts both kinds.
				WordContentControlType controlType = (field.FieldType == FieldType.Image) ? WordContentControlType.Picture : WordContentControlType.RichText;
				IWordContentControl control;
				try {
					control = Document.ContentControls.Add(controlType, range);
				} finally {
					// Re-enabled straight after Add, whether or not Add succeeds.
					_templateModelIncomingEventProxy.PauseControlAddEvents = false;
				}
				//we serialize our field data in the Tag property
				SerializeFieldToControl(field, control);

				// The caret moves to just after the new control so that typing continues outside
				// it.
				IWordRange controlRange = control.Range;
				controlRange.Collapse(WordCollapseDirection.End);
				controlRange.Select();

				// The repository's Add returns the new field's index, which OnFieldAdded uses to
				// insert into the field list at the same position.
				OnFieldAdded(field, _fields.Add(field, control));
			} finally {
				if (_application.ScreenUpdating != saveScreenUpdating) {
					_application.ScreenUpdating = saveScreenUpdating;
				}
			}
		}
		/// <summary>
		/// Inserts a start and end field pair around insertRange, always inserting the ending field
		/// first so that adding it cannot shift the starting offset, which is at or before it.
		/// Empty paragraphs are added around table edges and paragraph boundaries so the pair is
		/// placed in its own paragraphs instead of directly against a table.
		/// </summary>
		public void InsertPairedFields(Field startingField, Field endingField, ITextRange insertRange) {
			int startPos = insertRange.Start;
			ITextRange startingPos = insertRange.CreateNewEmptyRange(startPos);
			int endPos = insertRange.End;
			ITextRange endingPos = insertRange.CreateNewEmptyRange(endPos);
			ITextRange startParagraphRange = GetParagraphRange(startingPos);
			ITextRange endParagraphRange = GetParagraphRange(endingPos);
			// if the selection is empty...
			if (startPos == endPos) {
				//always insert the ending field first here
				if (startParagraphRange != null && startPos == startParagraphRange.Start && endPos == startParagraphRange.End - 1) {
					AddEmptyParagraphCopyStyle(startingPos);
					this.InsertField(endingField, this.Selection.CreateNewEmptyRange(endPos));
					AddEmptyParagraphCopyStyle(startingPos);
					AddEmptyParagraphCopyStyle(startingPos);
				} else {
					this.InsertField(endingField, this.Selection.CreateNewEmptyRange(endPos));
				}
				this.InsertField(startingField, this.Selection.CreateNewEmptyRange(startPos));

				// if the selection isn't empty
			} else {
				//don't insert fields right outside of the table, unless at the end of the document
				//instead, insert a paragraph around the fields
				bool addParagraphBeforeFields = false;
				bool insertingIntoRow = true;
				ITextRange startTableRange = GetTableRange(startingPos);
				ITextRange endTableRange;
				// The table for the end is looked up one position before endPos, so a selection
				// ending exactly at a table's end still finds that table and can be compared with
				// its end below.
				if (endPos != startPos) {
					ITextRange rangeForEndingPosition = insertRange.CreateNewEmptyRange(endPos - 1);
					endTableRange = GetTableRange(rangeForEndingPosition);
				} else {
					endTableRange = GetTableRange(startingPos);
				}
				int endPosForEndingField = endPos;
				if (endTableRange != null) {
					// A selection ending exactly at the table end gets an empty paragraph with
					// cleared, normal style at that position, and a paragraph before the fields is
					// requested.
					if (endPos == endTableRange.End) {
						AddEmptyParagraph(endingPos);
						ClearParagraphStyle(endingPos);
						addParagraphBeforeFields = true;
					} else {
						//here, if we're selecting the entire row, make sure to 
						//  insert the ending field in after the selection as it
						//  will make the right thing happen
						insertingIntoRow = false;

						//but first, let's handle the case where we're trying to selct the 
						//  entire table, and we actually want to insert into the first cell
						ITextRange table = GetCellRange(insertRange.CreateNewEmptyRange(insertRange.Start));
						if (table != null) {
							if (table.Start == insertRange.Start && table.End == insertRange.End) {
								endPosForEndingField--;
							}
						}
					}
				} else {
					// Outside tables, a selection ending at a paragraph's start or end gets a new
					// empty paragraph. Inside a table the paragraph is added one position back;
					// otherwise a copy-style paragraph is added and the paragraph holding endPos -
					// 1 takes the format of the one at endPos.
					if (endParagraphRange != null) {
						if (endPos == endParagraphRange.Start || endPos == endParagraphRange.End) {
							addParagraphBeforeFields = true;
							if (GetTableRange(endParagraphRange) != null) {
								ITextRange rangeAtEndPosition = endingPos.CreateNewEmptyRange(endPos - 1);
								AddEmptyParagraph(rangeAtEndPosition);
							} else {
								AddEmptyParagraphCopyStyle(endingPos);//added to allow for fields at end of document
								ITextRange rangeBeforeEndingPosition = insertRange.CreateNewEmptyRange(endPos - 1);
								ITextRange rangeAtEndPosition = insertRange.CreateNewEmptyRange(endPos);
								CopyParagraphStyle(rangeAtEndPosition, rangeBeforeEndingPosition);
							}
						}
					}
				}
				this.InsertField(endingField, this.Selection.CreateNewEmptyRange(endPosForEndingField));
				// When the selection starts at a table's start and is wrapping the table, an empty
				// normal-style paragraph is created before it: by adding a paragraph one position
				// back, or, at position 0, by splitting the table at its first position.
				if (startTableRange != null && startPos == startTableRange.Start) {
					if (insertingIntoRow) {
						if (startPos > 0) {
							ITextRange rangeAtStartPositionTmp = endingPos.CreateNewEmptyRange(startPos - 1);
							AddEmptyParagraph(rangeAtStartPositionTmp);
							ClearParagraphStyle(this.Selection.CreateNewEmptyRange(startPos));
						} else {
							this.SplitTable(startingPos);
							ClearParagraphStyle(startingPos);
						}
					}
				} else {
					// Otherwise a copy-style paragraph goes in before the starting field only when
					// one was also added at the end and the selection starts a paragraph.
					if (startParagraphRange != null && startPos == startParagraphRange.Start && addParagraphBeforeFields) {
						AddEmptyParagraphCopyStyle(startingPos);
					}
				}
				this.InsertField(startingField, this.Selection.CreateNewEmptyRange(startPos));
			}
			//if this all ended up at the beginning of the document, we'll want to highlight the paragraph
			//  that is now the second paragraph
			if (startParagraphRange != null && startPos == startParagraphRange.Start && startPos == startParagraphRange.End - 1) {
				ITextRange newStartParagraphRange = GetParagraphRange(startingPos);
				this.Selection.CreateNewEmptyRange(newStartParagraphRange.End).Select();
			}
		}

		/// <summary>
		/// No paragraph or table handling: the ending field goes in first at the end offset, then
		/// the starting field at the start offset, which is still valid because only later text
		/// moved.
		/// </summary>
		public void InsertPairedMarkerFields(Field startingField, Field endingField, ITextRange insertRange) {
			int startPos = insertRange.Start;
			int endPos = insertRange.End;

			this.InsertField(endingField, this.Selection.CreateNewEmptyRange(endPos));
			this.InsertField(startingField, this.Selection.CreateNewEmptyRange(startPos));
		}

		/// <summary>
		/// Adds an empty paragraph at the location and copies paragraph format so it matches its
		/// neighbour. Mid-paragraph, the format goes from the location to one position later; at
		/// the paragraph's last character it goes from one position later back to the location.
		/// With no paragraph found, the paragraph is added one position earlier and takes the
		/// location's format.
		/// </summary>
		private void AddEmptyParagraphCopyStyle(ITextRange locationRange) {
			int saveStart = locationRange.Start;
			ITextRange paragraphRange = GetParagraphRange(locationRange);
			if (paragraphRange != null && saveStart != paragraphRange.End - 1) {
				this.AddEmptyParagraph(locationRange);
				ITextRange paragraphRange2 = locationRange.CreateNewEmptyRange(saveStart + 1);
				this.CopyParagraphStyle(locationRange, paragraphRange2);
			} else {
				if (paragraphRange == null) {
					ITextRange paragraphRange2 = locationRange.CreateNewEmptyRange(saveStart - 1);
					this.AddEmptyParagraph(paragraphRange2);
					this.CopyParagraphStyle(locationRange, paragraphRange2);
				} else {
					this.AddEmptyParagraph(locationRange);
					ITextRange paragraphRange2 = locationRange.CreateNewEmptyRange(saveStart + 1);
					this.CopyParagraphStyle(paragraphRange2, locationRange);
				}
			}
		}

		/// <summary>
		/// Unlocks the control's contents first so the delete goes through; a field without a
		/// control is ignored. This method does not touch the repository itself; removal from it
		/// happens in Document_ContentControlBeforeDelete.
		/// </summary>
		public void DeleteField(Field field) {
			this.ThrowIfDisposed();
			if (field == null) {
				throw new ArgumentNullException("field");
			}
			IWordContentControl control;
			if (_fields.TryGetContentControl(field.ID, out control)) {
				control.LockContents = false;
				control.Delete();
			}
		}

		/// <summary>
		/// Deletes a range, first inserting a filler character after it when the following
		/// character calls for one, and removing that filler with a second Delete at the end. A
		/// range that exactly matches a whole table has its columns deleted first.
		/// </summary>
		public void Delete(ITextRange range) {
			this.ThrowIfDisposed();
			int start = range.Start;
			int end = range.End;
			DocxRangeModel drm = (DocxRangeModel)range;
			IWordRange wordRange = drm.Range;
			//stop the delete from simply removing the content control
			bool inserted = InsertDummyCharIfNeeded(drm.Range);
			// Rebuilding the range from the saved start and end keeps any inserted filler
			// character out of the text being deleted.
			drm = (DocxRangeModel)drm.CreateNewRange(start, end);

			//if this is a table row or a table, delete the entire row, including the table if it is the last thing left
			//  this is required because when you delete the contents of a cell, the everything:row/table fails
			//	Also, you can't seem to delete the cell itself
			if (start != end) {
				// The table check uses the table around the rebuilt range; only a range spanning
				// exactly that table's start and end takes the column-deleting path, and whatever
				// range remains non-empty afterward is deleted too.
				ITextRange tableRange = GetTableRange(drm);
				if (tableRange != null && tableRange.Start == start && tableRange.End == end) {
					DeleteColumns(drm);
					if (drm.Start != drm.End) {
						drm.Delete();
					}
				} else {
					drm.Delete();
				}
			} else {
				drm.Delete();
			}

			if (inserted) {
				// remove the extra character
				drm.Delete();
			}
		}


		/// <summary>
		/// Looks at the character just after the range, inserting nothing when the range ends at or
		/// next to the story end. Example: story end 100 and range end 98 give next index 99, which
		/// is examined; range end 99 gives 100 and returns false.
		/// </summary>
		private bool InsertDummyCharIfNeeded(IWordRange wordRange) {
			int storyEnd = GetStoryEnd(wordRange);
			int nextCharIndex = ((wordRange.End + 1) > storyEnd ? wordRange.End : (wordRange.End + 1));
			// don't bother if we're at the end of the paragraph/table
			if ((nextCharIndex) >= storyEnd) {
				return false;
			}
			return InsertDummyCharIfNeeded(nextCharIndex, wordRange);
		}
		/// <summary>
		/// Reads the text between the range end and nextCharIndex, one character, and passes its
		/// first character on; empty text means no filler.
		/// </summary>
		private bool InsertDummyCharIfNeeded(int nextCharIndex, IWordRange wordRange) {
			IWordRange nextCharacterRange = wordRange.Duplicate;
			nextCharacterRange.Start = (wordRange.End);
			nextCharacterRange.End = (nextCharIndex);
			string nextCharacterText = String.Empty;
			if (nextCharacterRange != null) {
				if (!String.IsNullOrEmpty(nextCharacterRange.Text)) {
					nextCharacterText = nextCharacterRange.Text;
				}
			}
			if (String.IsNullOrEmpty(nextCharacterText)) {
				return false;
			}
			return InsertDummyCharIfNeeded(nextCharacterText[0], wordRange);
		}
		/// <summary>
		/// A following tab or paragraph mark is repeated, while a following space or punctuation
		/// character gets the letter a inserted instead; any other character needs no filler. The
		/// result tells Delete whether a second delete is due.
		/// </summary>
		private bool InsertDummyCharIfNeeded(char nextCharacter, IWordRange wordRange) {
			switch (nextCharacter) {
				case '\t':
					wordRange.InsertAfter("\t");
					return true;
				case '\r':
					wordRange.InsertAfter("\r");
					return true;
			}
			if (nextCharacter == ' ') {
				wordRange.InsertAfter("a"); // can't have a space followed by a content control
				return true;
			}
			if (Char.IsPunctuation(nextCharacter)) {
				wordRange.InsertAfter("a"); // can't have a punctuation character followed by a content control
				return true;
			}
			return false;
		}

		/// <summary>
		/// Deletes the table columns spanned by the range's offsets through a fresh document range.
		/// </summary>
		public void DeleteColumns(ITextRange range) {
			this.ThrowIfDisposed();
			Document.Range(range.Start, range.End).Columns.Delete();
		}

		/// <summary>
		/// Re-parses newFieldText under the existing field's ID, rewrites the control and raises a
		/// modified notification at the field's index. When the parsed text equals the old text,
		/// the repository keeps the old instance and the control is still reserialized from it.
		/// </summary>
		public void ReplaceField(Field existingField, string newFieldText) {
			this.ThrowIfDisposed();
			if (existingField == null) {
				throw new ArgumentNullException("existingField");
			}
			bool saveScreenUpdating = _application.ScreenUpdating;
			try {
				if (saveScreenUpdating) {
					_application.ScreenUpdating = false;
				}
				int fieldIndex = _fields.GetFieldIndex(existingField);
				IWordContentControl control = _fields.GetContentControl(fieldIndex);
				Field newField = GetUpdatedField(existingField, newFieldText);
                //update the displayed text and underlying serialized field
				SerializeFieldToControl(newField, control);
				OnFieldModified(newField, fieldIndex);
				// When the replaced field is the instance under the selection, selection
				// processing is rerun, which also refreshes PreviouslyEnteredField.
				if (SelectedField != null && SelectedField == newField) {
					ProcessSelectionChanged();
				}
			} finally {
				if (_application.ScreenUpdating != saveScreenUpdating) {
					_application.ScreenUpdating = saveScreenUpdating;
				}
			}
		}
		/// <summary>
		/// The comparison is by ToString, so a new text that parses to the same canonical form
		/// counts as unchanged and returns the original instance.
		/// </summary>
		private Field GetUpdatedField(Field field, string text) {
			Field newField;
			FieldReader reader = new FieldReader(new FieldComponentCollection(ComponentRepositoryContext));
			// prior version of DOCXTemplateModel had a bug: when replacing the statement of an existing field (via replace() method) the new statements
			// get parsed and a new field create with a new new field id, The new field id results in reporting for the new field being placed in different
			// location in zip file (under different GUID). Resulting in misplaced reporting of fields. Adding fieldid parm resolves this issue.
			reader.TryParseField(text, field.ID, out newField);
			// The parsed result keeps the existing ID, and the repository is only touched when the
			// text actually differs; otherwise the existing field and its ID are kept.
			if (newField.ToString() != field.ToString()) {
				//if they are different, replace the field in the repo
				_fields.ReplaceField(field, newField);
				return newField;
			}
			return field; // don't need to do anything
		}
		/// <summary>
		/// Reserializes the field as it now stands into its control without re-parsing, for a Field
		/// object that was changed in place, and reports it as modified at its index.
		/// </summary>
		public void UpdateFieldText(Field field) {
			this.ThrowIfDisposed();
			if (field == null) {
				throw new ArgumentNullException("field");
			}
			bool saveScreenUpdating = _application.ScreenUpdating;
			try {
				if (saveScreenUpdating) {
					_application.ScreenUpdating = false;
				}
				int fieldIndex = _fields.GetFieldIndex(field);
				IWordContentControl control = _fields.GetContentControl(fieldIndex);

                //update the displayed text and underlying serialized field
				SerializeFieldToControl(field, control);

				OnFieldModified(field, fieldIndex);
			} finally {
				if (_application.ScreenUpdating != saveScreenUpdating) {
					_application.ScreenUpdating = saveScreenUpdating;
				}
			}
		}
        /// <summary>
        /// Swaps one field object for another at the same repository index, rewrites the control
        /// and raises a modified and then a replaced notification. Passing the same instance twice
        /// does nothing, and UpdateField relies on this method when a re-parsed field changes type.
        /// </summary>
        public void ReplaceField(Field oldField, Field newField) {
			ThrowIfDisposed();

			if (oldField == null) {
				throw new ArgumentNullException(nameof(oldField));
			}
			if (newField == null) {
				throw new ArgumentNullException(nameof(newField));
			}
			if (oldField == newField) {
				return;
			}
			bool saveScreenUpdating = _application.ScreenUpdating;
			try {
				if (saveScreenUpdating) {
					_application.ScreenUpdating = false;
				}
                //actually replace the field in the Fields collection
				int index = _fields.ReplaceField(oldField, newField);
				IWordContentControl control = _fields.GetContentControl(index);
                //update the displayed text and underlying serialized field
                SerializeFieldToControl(newField, control);
				OnFieldModified(newField, index);
                OnFieldReplaced(oldField, newField);
			} finally {
				if (_application.ScreenUpdating != saveScreenUpdating) {
					_application.ScreenUpdating = saveScreenUpdating;
				}
			}
		}

		/// <summary>
		/// Resolves the field the user is in. First the content control around the selection;
		/// otherwise a selection holding at most one field, with that field taken directly or else
		/// the field at the selection's start or, failing that, its end. A field found the second
		/// way counts only if the selection lies inside its content range. Reading this can replace
		/// fields through GetAndUpdateField.
		/// </summary>
		public Field SelectedField {
			get {
				this.ThrowIfDisposed();
				Field @field;
				IWordContentControl control = Document.Selection.Range.ParentContentControl;
				if (control != null) {
					@field = GetAndUpdateField(control, _fields);
					if (@field != null) {
						return @field;
					}
				} else {
					ITextRange selection = this.Selection;
					int fieldCount = selection.Fields.Count;
					//there must be at most one field in the doc selection range
					if (selection.Fields.Count <= 1) {
						//no fields, we are wholely inside a field if this is non-zero
						if (fieldCount == 1) {
							@field = selection.Fields[0];
						} else {
							//this is the start and end of the selection actual range
							IWordRange selectionRange = Document.Selection.Range;
							//try the start
							IWordRange positionToTest = selectionRange.Duplicate;
							positionToTest.Collapse(WordCollapseDirection.Start);
							@field = this.FieldAtPosition(positionToTest);
							//and then the end
							if (@field == null) {
								positionToTest = selectionRange.Duplicate;
								positionToTest.Collapse(WordCollapseDirection.End);
								@field = this.FieldAtPosition(positionToTest);
							}
						}
						if (@field != null) {
							//the selection must be within the content of the field (not at or outside the brackets
							ITextRange fieldContentRange = GetFieldContentRange(@field);
							if (fieldContentRange.Start <= selection.Start && fieldContentRange.End >= selection.End) {
								return @field;
							}
						}
					}
				}
				//bail
				return null;
			}
		}
		/// <summary>
		/// Accepts only an empty DocxRangeModel position; a null position raises
		/// ArgumentOutOfRangeException rather than ArgumentNullException.
		/// </summary>
		public Field FieldAtPosition(ITextRange position) {
			ThrowIfDisposed();
			if (position == null)
				throw new ArgumentOutOfRangeException(nameof(position));
			DocxRangeModel drm = (DocxRangeModel)position;
			IWordRange wordRange = drm.Range;
			return FieldAtPosition(wordRange);
		}
		/// <summary>
		/// A non-empty range, a negative start or a position past the story end throws. The story
		/// end itself and positions outside any content control give null.
		/// </summary>
		private Field FieldAtPosition(IWordRange position) {
			int start = position.Start;
			int end = position.End;

			if (start < 0)
				throw new ArgumentOutOfRangeException(nameof(position));
			if (start != end)
				throw new ArgumentOutOfRangeException(nameof(position));

			int storyEnd = GetStoryEnd(position);

			if (end > storyEnd)
				throw new ArgumentOutOfRangeException(nameof(position));
			if (end == storyEnd)
				return null;
			IWordContentControl cc = position.ParentContentControl;
			if (cc == null)
				return null;
			return (GetAndUpdateField(cc, _fields));
		}
		/// <summary>
		/// Main text, every header and footer kind and text frames answer true; any other story
		/// type answers false, so InsertField does not back off the final character there.
		/// </summary>
		public bool StoryRequiresTrailingParagraphMark(ITextRange range) {
			if (!(range is DocxRangeModel)) {
				throw new ArgumentOutOfRangeException("range");
			}
			DocxRangeModel docxRange = (DocxRangeModel)range;
			return StoryRequiresTrailingParagraphMark(docxRange.Range);
		}
		private bool StoryRequiresTrailingParagraphMark(IWordRange range) {
			switch (range.StoryType) {
				case WordStoryType.MainText:
				case WordStoryType.EvenPagesHeader:
				case WordStoryType.PrimaryHeader:
				case WordStoryType.EvenPagesFooter:
				case WordStoryType.PrimaryFooter:
				case WordStoryType.FirstPageHeader:
				case WordStoryType.FirstPageFooter:
				case WordStoryType.TextFrame:
					return true;
			}
			return false;
		}
		public bool IsRangeInMainStory(ITextRange range) {
			return (((DocxRangeModel)range).Range.StoryType == WordStoryType.MainText);
		}
		/// <summary>
		/// Same story list as the trailing-mark check except text frames, which do not count as
		/// insertable locations.
		/// </summary>
		public bool IsRangeInsertableLocation(ITextRange range) {
			switch (((DocxRangeModel)range).Range.StoryType) {
				case WordStoryType.MainText:
				case WordStoryType.EvenPagesHeader:
				case WordStoryType.PrimaryHeader:
				case WordStoryType.EvenPagesFooter:
				case WordStoryType.PrimaryFooter:
				case WordStoryType.FirstPageHeader:
				case WordStoryType.FirstPageFooter:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Does nothing when the selection is not in a field; otherwise deletion goes through
		/// DeleteField and the control's delete event.
		/// </summary>
		public void DeleteCurrentField() {
			Field field = SelectedField;
			if (field == null) {
				return;
			}
			DeleteField(field);

		}
		public int GetFieldIndex(Field field) {
			ThrowIfDisposed();
			if (field == null) {
				throw new ArgumentNullException("field");
			}
			return _fields.GetFieldIndex(field);
		}
		public int GetFieldCount() {
			ThrowIfDisposed();
			return this._fields.FieldCount;
		}
		/// <summary>
		/// Index is zero-based and checked against the current field count before the repository is
		/// asked.
		/// </summary>
		public Field GetField(int index) {
			ThrowIfDisposed();
			int count = this._fields.FieldCount;
			if (index < 0 || count <= index) {
				throw new ArgumentOutOfRangeException("index");
			}
			return this._fields.GetField(index);
		}
        /// <summary>
        /// Set to SelectedField after each selection change; the delete handler compares against it
        /// to raise the exit event before a focused field is removed.
        /// </summary>
        public Field PreviouslyEnteredField {
			get; private set;
        }
		/// <summary>
		/// If screen updating is on, the application displays screen updates while running a macro.
		/// if it's off, screen updates aren't displayed until the macro is finished.
		/// </summary>
		public bool ScreenUpdating {
			get {
				this.ThrowIfDisposed();
				return Document.Application.ScreenUpdating;
			}
			set {
				this.ThrowIfDisposed();
				Document.Application.ScreenUpdating = value;
			}
		}
		#region Native table methods
		/// <summary>
		/// Each of these table helpers returns null when the position is not inside the
		/// corresponding table element, and callers test for null to tell table from plain text.
		/// </summary>
		public ITextRange GetCellRange(ITextRange pos) {
			this.ThrowIfDisposed();
			IWordCell cell = GetTableCell(pos);
			if (cell != null) {
				return new DocxRangeModel(cell.Range, _fields, this);
			}
			return null;
		}
		public ITextRange GetRowRange(ITextRange pos) {
			this.ThrowIfDisposed();
			IWordRow row = GetTableRow(pos); 
			if (row != null) {
				return new DocxRangeModel(row.Range, _fields, this);
			}
			return null;
		}
		public ITextRange GetTableRange(ITextRange pos) {
			this.ThrowIfDisposed();
			IWordTable table = GetTable(pos);
			if (table != null) {
				return new DocxRangeModel(table.Range, _fields, this);
			}
			return null;
		}
		/// <summary>
		/// Unlike the table helpers, it validates the range first and throws for one outside its
		/// story.
		/// </summary>
		public ITextRange GetParagraphRange(ITextRange pos) {
			this.ThrowIfDisposed();
			CheckRange(pos);
			IWordParagraph paragraph = GetParagraph(pos);
			if (paragraph != null) {
				return new DocxRangeModel(paragraph.Range, _fields, this);
			}
			return null;
		}
		#endregion
        /// <summary>
        /// On first read the settings are loaded from the document variable, and no stored settings
        /// give a default model. Setting a value equal to the current one does nothing; a new value
        /// is serialized, stored and announced through FieldAppearanceSettingChanged, while
        /// existing controls keep their old text until UpdateFieldAppearanceAsync runs.
        /// </summary>
        public IFieldAppearanceModel FieldAppearanceModel {
			get {
				ThrowIfDisposed();
				if (_fieldAppearanceModel == null) {
					string fieldAppearanceSettings = RetrieveFieldAppearanceSettings();
					_fieldAppearanceModel = string.IsNullOrEmpty(fieldAppearanceSettings) ?
						new FieldAppearanceModel() :
						Views.Developer.FieldAppearanceModel.Deserialize(fieldAppearanceSettings);
				}
				return _fieldAppearanceModel;
			}
			set {
				ThrowIfDisposed();
				if (!value.Equals(_fieldAppearanceModel)) {
                    _fieldAppearanceModel = value;
					string xml = Views.Developer.FieldAppearanceModel.Serialize(_fieldAppearanceModel);
					StoreFieldAppearanceSettings(xml);
					OnFieldAppearanceSettingChanged();
				}
			}
		}
		public event EventHandler FieldAppearanceSettingChanged;
		private void OnFieldAppearanceSettingChanged() {
			FieldAppearanceSettingChanged?.Invoke(this, new EventArgs());
		}
		/// <summary>
		/// Document variable holding the appearance settings wrapped in custom XML.
		/// </summary>
		const string FieldAppearanceVarName = "HDFieldAppearance";

		/// <summary>
		/// Reads the needs-update flag variable: missing or empty means up to date, otherwise only
		/// a case-insensitive match of the text False counts as up to date.
		/// UpdateFieldAppearanceAsync writes False after a forced run that completes.
		/// </summary>
		public bool IsFieldAppearanceUpToDate {
			get {
				string fieldAppearanceUpdateRequiredFlag = Document.GetVariableValue(FieldAppearanceUpdateVarName);
				if (!string.IsNullOrEmpty(fieldAppearanceUpdateRequiredFlag)) {
					return fieldAppearanceUpdateRequiredFlag.Equals(false.ToString(), StringComparison.OrdinalIgnoreCase);
				}
				return true;
			}
		}

		/// <summary>
		/// Reserializes every field into its control, one index at a time, inside a
		/// BeginFieldChanges and EndFieldChanges bracket. The condition reads FieldAppearanceModel,
		/// which loads the settings as a side effect.
		/// </summary>
		public async System.Threading.Tasks.Task UpdateFieldAppearanceAsync(bool force = false, CancellationToken ct = default(CancellationToken), IProgress<string> reportProgress = null) {
			ThrowIfDisposed();
			if (FieldAppearanceModel != null || force) {
				bool ok = true;
				bool isScreenUpdating = _application.ScreenUpdating;
				BeginFieldChanges("Update Field Appearance");
				try {
					if (isScreenUpdating) {
						_application.ScreenUpdating = false;
					}
					for (int i = 0; i < _fields.FieldCount; i++) {
						// Cancellation is checked before each field; a cancelled run leaves
						// earlier fields updated, later ones untouched, and the flag uncleared.
						ct.ThrowIfCancellationRequested();
						if (reportProgress != null) {
							// With a progress reporter, a one-millisecond delay is awaited before
							// each report. Progress counts from one, so the first of twelve fields
							// reports Updating field 1 of 12.
							await System.Threading.Tasks.Task.Delay(1);
							reportProgress.Report(string.Format("Updating field {0} of {1}", i + 1, _fields.FieldCount));
						}
						Field field = _fields.GetField(i);
						if (field != null) {
							IWordContentControl control = _fields.GetContentControl(i);
							SerializeFieldToControl(field, control);
							OnFieldModified(field, i);
						}
					}
				} catch (OperationCanceledException) {
					ok = false;
				} finally {
					EndFieldChanges();
					if (_application.ScreenUpdating != isScreenUpdating) {
						_application.ScreenUpdating = isScreenUpdating;
					}
				}
				// The needs-update flag is cleared only when the caller forced the run and it
				// finished without cancellation.
				if (force && ok) {
					Document.SetVariableValue(FieldAppearanceUpdateVarName, false.ToString());
				}
			}
		}
		/// <summary>
		/// Adds a paragraph at the position through a duplicate widened to the whole story, from 0
		/// to the story end.
		/// </summary>
		public void AddEmptyParagraph(ITextRange position) {
			this.ThrowIfDisposed();
			IWordRange startRange = ((DocxRangeModel)position).Range;
			IWordRange paragraphCenter = startRange.Duplicate;
			paragraphCenter.Start = 0;
			paragraphCenter.End = GetStoryEnd(startRange);
			paragraphCenter.Paragraphs.Add(startRange);
		}
		/// <summary>
		/// Selects the position, then splits the table through the document selection, so the
		/// selection moves as a side effect.
		/// </summary>
		public void SplitTable(ITextRange position) {
			this.ThrowIfDisposed();
			this.CheckRange(position);
			position.Select();
			Document.Selection.SplitTable();
		}
		//Copies the paragraph style (inludes whatever direct format has been applied to the para) of 
		//  the paragraph containing the source range to the paragraph containing the destination range
		public void CopyParagraphStyle(ITextRange source, ITextRange destination) {
			this.ThrowIfDisposed();
			// Both source and destination are bounded by the destination's story end.
			int contentEnd = GetStoryEnd(destination);
			if (source.Start < 0 || contentEnd < source.End) {
				throw new ArgumentOutOfRangeException("source");
			}
			if (destination.Start < 0 || contentEnd < destination.End) {
				throw new ArgumentOutOfRangeException("destination");
			}
			IWordParagraph sourceParagraph = GetParagraph(source);
			IWordParagraph destinationParagraph = GetParagraph(destination);
			if ((sourceParagraph != null) && (destinationParagraph != null)) {
				// A duplicate of the source paragraph format is assigned to the destination rather
				// than the source's own format object.
				IWordParagraphFormat ss = sourceParagraph.Format.Duplicate;
				destinationParagraph.Format = (ss);
			}
		}
		/// <summary>
		/// Resets direct paragraph formatting and then applies the style named normal; a position
		/// outside any paragraph is ignored.
		/// </summary>
		public void ClearParagraphStyle(ITextRange pos) {
			this.ThrowIfDisposed();
			IWordParagraph paragraph = GetParagraph(pos);
			if (paragraph != null) {
				IWordParagraphFormat paragraphFormat = paragraph.Format;
				paragraphFormat.Reset();
				paragraphFormat.Set_Style("normal");
			}
		}
		/// <summary>
		/// fieldNumber is one-based, so 1 selects the start of the control at repository index 0;
		/// the selection is collapsed to that control's first position.
		/// </summary>
		public void GoToFieldLocation(int fieldNumber, int fieldPosition) {
			this.ThrowIfDisposed();
			if (fieldNumber < 1 || fieldNumber > this._fields.FieldCount) {
				throw new ArgumentOutOfRangeException("fieldNumber");
			}
			IWordContentControl control = this._fields.GetContentControl(fieldNumber - 1);
			IWordRange range = control.Range;
			IWordRange collapsedStart = range.Duplicate;
			collapsedStart.Collapse(WordCollapseDirection.Start);
			collapsedStart.Select();
		}

		public FileType[] GetAllowedInsertTemplateTypes() {
			return s_allowedInsertTemplateTypes;
		}

		protected override void OnBeforeClose(IBeforeCloseEventArgs eventArgs) {
			base.OnBeforeClose(eventArgs);
		}

		/// <summary>
		/// When a field is locked, its control is unlocked before the save; OnAfterSave locks it
		/// again, so the pair brackets the save.
		/// </summary>
		protected override void OnBeforeSave(IBeforeSaveEventArgs eventArgs) {
			base.OnBeforeSave(eventArgs);
            //we may have locked a field for modification
            //  unlock it so that it may be saved correctly
            IWordContentControl control;
			if (_lockedField != null) {
				//find the control and update it
				if (_fields.TryGetContentControl(_lockedField.ID, out control)) {
					control.LockContents = false;
				}
			}
		}

		protected override void OnAfterSave() {
			base.OnAfterSave();
			//re lock the control if needed
			IWordContentControl control;
			if (_lockedField != null) {
				//find the control and update it
				if (_fields.TryGetContentControl(_lockedField.ID, out control)) {
					control.LockContents = true;
				}
			}
		}
		#region Field list accessor/updaters
		/// <summary>
		/// Each of these overrides calls the base notification first and then applies the same
		/// change to _fieldListBuilder at the same index, so the builder must stay aligned with
		/// repository indexes.
		/// </summary>
		protected override void OnFieldAdded(Field field, int index) {
			base.OnFieldAdded(field, index);
			_fieldListBuilder.Insert(index, CreateTemplateFieldWithContext(field));
		}
		protected override void OnFieldDeleted(Field field, int index) {
			base.OnFieldDeleted(field, index);
			_fieldListBuilder.RemoveAt(index);
		}
		protected override void OnFieldModified(Field field, int index) {
			base.OnFieldModified(field, index);
			_fieldListBuilder[index] = CreateTemplateFieldWithContext(field);
		}
		/// <summary>
		/// Recomputes contexts only when needed, then returns an immutable copy; later edits go to
		/// the builder and do not change snapshots already handed out. Example: last count 3 and
		/// now 4 tables updates the contexts and stores 4.
		/// </summary>
		protected override IImmutableList<TemplateField> GetFieldSnapshot() {
			//update the field contexts if the table count
			//has changed OR someone set the bool (from the table monitor)
			int currentTableCount = Document.Tables.Count;
			if (_tableCountChanged || currentTableCount != _lastTableCount) {
				_templateFieldCreator.UpdateFieldContexts(_fieldListBuilder, _fields);
				_lastTableCount = currentTableCount;
				_tableCountChanged = false;
			}
			return _fieldListBuilder.ToImmutable();
		}
		#endregion
		/// <summary>
		/// The parse item reads the template file through the fields form processor built by
		/// GetFieldsFormProc.
		/// </summary>
		protected override CParseItem CreateParseItem() {
			return new TextTmplParseItem(TemplateFilePath,
										 TemplateRepositoryContext,
										 GetFieldsFormProc());
		}
		/// <summary>
		/// Detaches the four proxy handlers when disposing explicitly; a second call returns at the
		/// _disposed check.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (_disposed) return;
			if (disposing) {
				_templateModelIncomingEventProxy.ContentControlAfterAdd -= Document_ContentControlAfterAdd;
				_templateModelIncomingEventProxy.ContentControlBeforeDelete -= Document_ContentControlBeforeDelete;
				_templateModelIncomingEventProxy.ContentControlOnEnter -= Document_ContentControlOnEnter;
				_templateModelIncomingEventProxy.ContentControlOnExit -= Document_ContentControlOnExit;
			}
			base.Dispose(disposing);
		}

		private void LoadFieldsFromTemplate() {
			_fields.Populate();
		}

		/// <summary>
		/// Reads a field back from a control using the current component repository context.
		/// </summary>
		public Field DeserializeFieldFromControl(IWordContentControl control) {
			return DeserializeFieldFromControl(control, ComponentRepositoryContext);
		}
        //Need this to do a dryrun parse to see if the field replacement will work
		private Field DeserializeFieldFromControl(IWordContentControl control, IComponentCollection collection) {
			// The field text comes from the control's placeholder text, and the control's current
			// visible text becomes the field's display text.
			var fieldTag = GetFieldTag(control);
			var placeholderText = control.PlaceholderText;
			// A placeholder of exactly 255 characters is treated as cut off, and the full text is
			// read from the control's Open XML instead.
			if (placeholderText.Length == 255)//file size large than 255 chars
				placeholderText = GetPlaceholderFromXml(control);

			FieldReader reader = new FieldReader(new FieldComponentCollection(collection));
			// When the tag's ID is already registered, as after copy and paste, the parsed field
			// gets a new ID so both copies stay distinct in the repository.
			var id = IsFieldIDInUse(fieldTag.ID) ? NewFieldId() : fieldTag.ID;//handles copy/paste scenario
			Field field;
			reader.TryParseField(placeholderText, id, out field);
			field.FieldDisplayText = control.Range.Text ?? "";
			return field;
		}
		
		/// <summary>
		/// Parses the XML of the widened control range, which the reader searches for the glossary
		/// document part naming the placeholder.
		/// </summary>
		private string GetPlaceholderFromXml(IWordContentControl control) {
			var reader = new XmlStringReader(GetControlRange(control).WordOpenXML);
			return reader.ReadPlaceholder();
		}
		
		/// <summary>
		/// Loads an Open XML fragment and resolves a content control's placeholder text in two
		/// steps: the docPart name referenced by w:placeholder, then the text of the glossary
		/// docPart with that name.
		/// </summary>
		private class XmlStringReader {
			private readonly XmlNamespaceManager _namespaceManager;
			private readonly XElement _docElement;

			public XmlStringReader(string xml) {
				var sr = new StringReader(xml);
				var xreader = XmlReader.Create(sr);
				_docElement = XElement.Load(xreader);
				// The namespace manager shares the reader's name table and maps the w prefix used
				// by the XPath queries to the WordprocessingML namespace.
				var nameTable = xreader.NameTable;
				_namespaceManager = new XmlNamespaceManager(nameTable);
				_namespaceManager.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
			}
			
			public string ReadPlaceholder() {
				var placeholderID = GetPlaceholderID();
				return GetPlaceholderFromID(placeholderID);
			}
			private string GetPlaceholderID() {
				// Takes the first placeholder docPart reference in the fragment; its w:val names
				// the glossary entry.
				var placeholderElement = _docElement.XPathSelectElement("//*/w:placeholder/w:docPart", _namespaceManager);
				XNamespace wordprocessingmlNS = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
				return placeholderElement.Attribute(wordprocessingmlNS + "val").Value;
			}
			
			private string GetPlaceholderFromID(string placeholderID) {
				// Concatenates every w:t element under the matching docPart body in document
				// order, so text split across runs is joined back together.
				var getRegPlaceholderText = "//descendant::w:glossaryDocument/child::w:docParts/child::w:docPart/child::w:docPartPr/child::w:name[attribute::w:val = '" + placeholderID + "']/ancestor::w:docPart/child::w:docPartBody/descendant::w:t";
				var placeholderTextElements = _docElement.XPathSelectElements(getRegPlaceholderText, _namespaceManager);
				var sb = new StringBuilder();
				foreach (var placeholderElement in placeholderTextElements) {
					sb.Append(placeholderElement.Value);
				}
				return sb.ToString();
			}
		}
		private bool IsFieldIDInUse(string fieldID) {
			Field field;
			return _fields.TryGetField(fieldID, out field);
		}
		/// <summary>
		/// Writes one field into its control: the Tag gets the ID, image variable fields set only
		/// the control title, other fields get regenerated display text and colour, and the
		/// placeholder text gets the field's canonical text when it differs. The lock state is
		/// saved, cleared for writing and restored at the end.
		/// </summary>
		public void SerializeFieldToControl(Field field, IWordContentControl control) {
			//assuming the content control already exsits
			//Get the properties
			bool lockContents = control.LockContents;
			control.LockContents = false;
			control.Tag = FieldTag.MakeCurrentFieldTagText(field.ID);
			ImageVariableField imageVariableField = field as ImageVariableField;
			if (imageVariableField != null) {
				control.Title = ((ImageVariableField)field).VariableName;
			} else {
				string iconPath, fieldText;
				int iconOffset;
				fieldText = CreateFieldText(field, out iconPath, out iconOffset);
				SetFieldDisplayText(field, fieldText, control, GetFieldColor(field), iconPath, iconOffset);
			}
			// store the field text in the content control's placeholder text,
			//  if they differ
			string fieldString = field.ToString();
			if (fieldString != control.PlaceholderText)
				control.SetPlaceholderText(fieldString);
			control.LockContents = lockContents;
		}

		/// <summary>
		/// Adopts copied header or footer field controls before the base handling runs, then
		/// records the now-selected field.
		/// </summary>
		protected override void ProcessSelectionChanged() {
			ProcessAlienFields();
			base.ProcessSelectionChanged();
			PreviouslyEnteredField = SelectedField;
		}

        //this is likely related to headers/footers
        //  and will likely need to change
		private void ProcessAlienFields() {
            //get the range that the user just clicked into
			IWordRange range = Document.Selection.Range;
			// Only header and footer stories are scanned, and the whole story is searched rather
			// than just the selection.
			if (Converters.IsHeaderFooterStoryType(range.StoryType)) {
                //take the entire doc that this header/footer applies to.
				IWordRange headerFooterCompleteRange = range.Duplicate;
				headerFooterCompleteRange.WholeStory();
                // a cloned header/footer control is a child range of the range of control to the end of the section.
                // the clone will be entirely contained in the header/footer range of the anchor control. This applies
                // to odd, even, and first page header/footers.
				ProcessAlienFieldsInHeaderFooterRange(headerFooterCompleteRange);
			}
		}
		private void ProcessAlienFieldsInHeaderFooterRange(IWordRange range) {
			foreach (IWordContentControl control in range.ContentControls) {
				// if the field has already been processed and added to our field collection, IsAlienField returns false.
				if (IsAlienField(control)) {
					ProcessAlienField(control);
				}
			}
		}
		/// <summary>
		/// A tagged control counts as alien when the repository's control for the tag's ID is a
		/// different control, which is how a repeated copy in a header or footer shows up. A
		/// control without a field tag never counts.
		/// </summary>
		private bool IsAlienField(IWordContentControl control) {
			FieldTag fieldTag = GetFieldTag(control);
			if (fieldTag != null) { 
				IWordContentControl existingControl = _fields.GetContentControl(fieldTag.ID);
				if (existingControl.ID != control.ID) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Gives the copy a fresh ID, rewrites its tag with the original tag version and that ID,
		/// and registers it as a separate field.
		/// </summary>
		private void ProcessAlienField(IWordContentControl control) {
			//we assume the control is a content control as we filter for that in ProcessAlienFieldsInHeaderFooterRange
			FieldTag fieldTag = GetFieldTag(control);
			Field field = DeserializeFieldFromControl(control);
			field.SetNewID(NewFieldId());
			control.Tag = FieldTag.MakeFieldTagText(fieldTag.Version, field.ID);
			OnFieldAdded(field, _fields.Add(field, control));
		}
		protected override void OnProgSelChange() {
			base.OnProgSelChange();
			PreviouslyEnteredField = SelectedField;
		}

		/// <summary>
		/// Registers rich-text controls carrying a field tag that are neither already registered at
		/// the same place nor nested in another field control. The tag is rewritten because
		/// deserializing may have given the field a new ID. Location errors become a user
		/// notification; other errors are reported through RaiseExceptionThrown instead of escaping
		/// into the document event.
		/// </summary>
		internal void Document_ContentControlAfterAdd(IWordContentControl control) {
			if (IsValidAuthorControlType(control)) {
				try {
					//we may have hit copy/paste, which will require us to reserialize the tag to get the new behavior
					FieldTag fieldTag = GetFieldTag(control);
					if (fieldTag != null && !IsRedundantAdd(control, fieldTag) && !IsNestedField(control)) {
						Field field = DeserializeFieldFromControl(control, ComponentRepositoryContext);
						//handle the copy/past case (and other cases where an existing fieldID will be reused)
						control.Tag = FieldTag.MakeFieldTagText(fieldTag.Version, field.ID);
						OnFieldAdded(field, _fields.Add(field, control));
					}
				} catch (UnsupportedFieldLocationException exc) {
					RaiseUserRequest(this, new NotificationEventArgs { Message = exc.Message });
				} catch (Exception exc) {
					RaiseExceptionThrown(this, new System.UnhandledExceptionEventArgs(exc, false));
				}
			}
		}

		private bool IsNestedField(IWordContentControl control) {
			IWordContentControl parentControl = control.ParentContentControl;
			if (parentControl != null && GetFieldTag(parentControl) != null) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Picture controls are excluded here, and any exception while reading the tag or type
		/// counts as not valid.
		/// </summary>
		private bool IsValidAuthorControlType(IWordContentControl control) {
			try {
				return control.Tag != null && control.Type == WordContentControlType.RichText;
			} catch (Exception) {
			}
			return false;
		}

		/// <summary>
		/// When inserting a field at a location that already has a content control,
		/// which could be due to it being an existing field duplicated via copy/paste,
		/// we want to see if they have the same range and that means the add is redundant.
		/// </summary>
		private bool IsRedundantAdd(IWordContentControl control, FieldTag fieldTag) {
			IWordContentControl existingControl;
			// Redundant when the tag's ID maps to this same control or to one with identical start
			// and end; an ID not in the repository is never redundant.
			if (_fields.TryGetContentControl(fieldTag.ID, out existingControl)) {
				//if they are the same, then the passed in content control was already accounted for
				if (control == existingControl)
					return true;
				// this is a heuristic, but since we have duplicate field IDs, it may be to blame
				//  for false reports of enter/exit events.
				var existingControlRange = existingControl.Range;
				var controlRange = control.Range;
				if (existingControlRange.Start == controlRange.Start && existingControlRange.End == controlRange.End) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Removes the tag's field from the repository and the field list; unknown tags and null
		/// tags are ignored, and errors are reported rather than thrown.
		/// </summary>
		private void Document_ContentControlBeforeDelete(FieldTag fieldTag) {
			try {
				if (fieldTag != null) {
					Field field = GetField(fieldTag, _fields);
					if (field != null) {
						// Make sure we raise the exit event before the delete event.  Otherwise if the field being deleted has focus, the field editing dialog can be left
						// open with a reference to a removed field.
						if (this.PreviouslyEnteredField != null && this.PreviouslyEnteredField.ID == field.ID) {
							OnFieldExited(field);
						}
						// Remove returns the old index so that OnFieldDeleted drops the matching
						// slot in the field list.
						OnFieldDeleted(field, _fields.Remove(field));
					}
				}
			} catch (Exception ex) {
				RaiseExceptionThrown(this, new System.UnhandledExceptionEventArgs(ex, false));
			}
		}
		/// <summary>
		/// Raises the enter notification once per field: a repeated enter for the field already in
		/// _currentFieldID is ignored. Display changes are checked before the field is announced.
		/// </summary>
		private void Document_ContentControlOnEnter(IWordContentControl control) {
			try {
				FieldTag fieldTag = GetFieldTag(control);
				if (fieldTag != null && fieldTag.ID != _currentFieldID) {
					Field field = GetAndUpdateField(fieldTag, _fields);
					if (field != null) {
						UpdateFieldDisplayText(field, control, Views.Developer.Common.FieldEvent.Enter);
						_currentFieldID = fieldTag.ID;
						OnFieldEntered(field);
					}
				}
			} catch (Exception ex) {
				RaiseExceptionThrown(this, new System.UnhandledExceptionEventArgs(ex, false));
			}
		}

		/// <summary>
		/// After the exit notification, a textual field whose control shows its placeholder,
		/// meaning no visible content, is deleted; otherwise its display text is checked against
		/// what it should be.
		/// </summary>
		private void Document_ContentControlOnExit(IWordContentControl control) {
			try {
				Field field = GetAndUpdateField(control, _fields);
				if (field != null) {
					bool isFieldDisplayTextEmpty = IsFieldDisplayTextEmpty(control);
					if (!isFieldDisplayTextEmpty) {
						UpdateFieldDisplayText(field, control, Views.Developer.Common.FieldEvent.Exit);
					}
					// Clear the variable in case a new field Enter event
					// occurs before the beginning of another field exit event.
					_currentFieldID = string.Empty;
					OnFieldExited(field);
					if (field is TextualField && isFieldDisplayTextEmpty) {
						DeleteField(field);
					}
				}
			} catch (Exception ex) {
				RaiseExceptionThrown(this, new System.UnhandledExceptionEventArgs(ex, false));
			}
		}
		private bool IsFieldDisplayTextEmpty(IWordContentControl control) {
			return (control.ShowingPlaceholderText);
		}

		/// <summary>
		/// Enter and exit events are paused only when the depth is 0 before the base call, and
		/// resumed in EndProgSelChange only when it is 1 before the base call.
		/// </summary>
		public override void BeginProgSelChange() {
            //disable content control enter/exit events at beginning of progsel code
			if (_progSelChangeDepth == 0)
				_templateModelIncomingEventProxy.PauseControlEnterExitEvents = true;
			base.BeginProgSelChange();
		}

        public override void EndProgSelChange() {
			if (_progSelChangeDepth == 1)
				_templateModelIncomingEventProxy.PauseControlEnterExitEvents = false;
			base.EndProgSelChange();
		}

        //not currently used, but could be used when implementing clip properties
		private bool IsPosInRange(int pos, ITextRange range) {
		    return range.Start < pos && pos < range.End;
		}
		/// <summary>
		/// Raises a display-modified notification only when the control text matches neither the
		/// generated display text nor the field's stored display text, as after typing inside the
		/// control. Picture controls are skipped.
		/// </summary>
		private void UpdateFieldDisplayText(Field field, IWordContentControl control, Views.Developer.Common.FieldEvent fieldEvent) {
			if (control.Type == WordContentControlType.Picture) {
				return;
			}
			string iconPath, fieldText;
			int iconOffset;
			fieldText = CreateFieldText(field, out iconPath, out iconOffset);
			if (!String.Format("{0}{1}{2}", GetStartFieldMarker(field), fieldText, GetEndFieldMarker(field)).Equals(control.Range.Text, StringComparison.Ordinal) && !field.FieldDisplayText.Equals(control.Range.Text, StringComparison.Ordinal)) {
				OnFieldDisplayModified(fieldEvent);
			}
		}
		/// <summary>
		/// Groups field types into colour families; any type not listed falls back to red.
		/// </summary>
		private Color GetFieldColor(Field field) {
			Color displayColor;
			switch (field.FieldType) {
				case FieldType.Variable:
				case FieldType.MultChoiceVariable:
				case FieldType.Expression:
					displayColor = s_placeholderFieldColor;
					break;
				case FieldType.IfExpression:
				case FieldType.ElseIfExpression:
				case FieldType.Else:
				case FieldType.EndIf:
					displayColor = s_conditionalFieldColor;
					break;
				case FieldType.Repeat:
				case FieldType.EndRepeat:
					displayColor = s_repeatFieldColor;
					break;
				case FieldType.InsertTemplate:
				case FieldType.InsertVariableTemplate:
				case FieldType.InsertClause:
				case FieldType.InsertClauseLibrary:
				case FieldType.InsertFileImage:
				case FieldType.InsertVariableImage:
					displayColor = s_insertFieldColor;
					break;
				case FieldType.AssembleTemplate:
					displayColor = s_assembleFieldColor;
					break;
				case FieldType.Ask:
				case FieldType.AskMode:
					displayColor = s_askFieldColor;
					break;
				case FieldType.Language:
					displayColor = s_languageFieldColor;
					break;
				case FieldType.Image:
					displayColor = s_placeholderFieldColor;
					break;
				case FieldType.Span:
				case FieldType.EndSpan:
				case FieldType.Play:
				case FieldType.Debug:
				case FieldType.PersonalInfo:
				case FieldType.ParagraphNumber:
				case FieldType.Instruction:
				case FieldType.Token:
				case FieldType.An:
				case FieldType.BeginListPunctuation:
				case FieldType.ListPunctuationDelimiter:
				case FieldType.EndListPunctuation:
				case FieldType.Period:
				case FieldType.Exclamation:
				case FieldType.Comma:
				case FieldType.Semicolon:
				case FieldType.Colon:
				case FieldType.Not:
				case FieldType.QuestionMark:
				case FieldType.AllCapsBegin:
				case FieldType.AllCapsEnd:
				case FieldType.BoldBegin:
				case FieldType.BoldEnd:
				case FieldType.FontNameBegin:
				case FieldType.FontNameEnd:
				case FieldType.HiddenBegin:
				case FieldType.HiddenEnd:
				case FieldType.ItalicsBegin:
				case FieldType.ItalicsEnd:
				case FieldType.SmallCapsBegin:
				case FieldType.SmallCapsEnd:
				case FieldType.UnderlineBegin:
				case FieldType.UnderlineEnd:
				case FieldType.WebLinkBegin:
				case FieldType.WebLinkEnd:
				case FieldType.StrikeBegin:
				case FieldType.StrikeEnd:
				case FieldType.FontSizeBegin:
				case FieldType.FontSizeEnd:
				case FieldType.LeadCapsBegin:
				case FieldType.LeadCapsEnd:
				case FieldType.TitleCapsBegin:
				case FieldType.TitleCapsEnd:
				case FieldType.FirstCap:
				case FieldType.LeftApost:
				case FieldType.RightApost:
				case FieldType.LeftQuote:
				case FieldType.RightQuote:
				case FieldType.LineBreak:
				case FieldType.NonBreakHyphen:
				case FieldType.NonBreakSpace:
				case FieldType.PageBreak:
				case FieldType.OptionalHyphen:
				case FieldType.Pilcrow:
				case FieldType.NewParagraph:
				case FieldType.SectionChar:
				case FieldType.Tab:
				case FieldType.MergeParagraph:
				case FieldType.MergeParagraphReverse:
					displayColor = s_markerFieldColor;
					break;
				default:
					displayColor = Color.Red;
					break;
			}
			return displayColor;
		}
		/// <summary>
		/// Short type tag for the variable's component, found by variable name; no repository, an
		/// unknown component or an unlisted component type give an empty string.
		/// </summary>
		private string GetVariableTypeString(TextualVariableField varField) {
			string rVal = String.Empty;
			Content.IComponentRepository repository = ComponentRepositoryContext.Repository;
			if (repository != null) {
				Components.Component component = repository.FindComponent(varField.VariableName);
				if (component != null) {
					switch (component.CompType) {
						case Components.CompType.textVarType:
							rVal = "text";
							break;
						case Components.CompType.numberVarType:
							rVal = "num";
							break;
						case Components.CompType.dateVarType:
							rVal = "date";
							break;
						case Components.CompType.trueFalseVarType:
							rVal = "TF";
							break;
						case Components.CompType.multChoiceVarType:
							rVal = "MC";
							break;
						case Components.CompType.compVarType:
							rVal = "comp";
							break;
						case Components.CompType.singleSelectVarType:
							rVal = "SS";
							break;
						case Components.CompType.multiSelectVarType:
							rVal = "MS";
							break;
					}
				}
			}
			return rVal;
		}
		// Sets the specified display text for the given field in the given control
		// Applies appropriate formatting depending on the field and whether the field is expanded or collapsed
		// Inserts an image preceded and followed by hair spaces if iconPath is not null or empty
		// The iconOffset indicates where in the display text the image should be inserted
		private void SetFieldDisplayText(Field field, string fieldText, IWordContentControl control, Color color, string iconPath, int iconOffset) {
			IWordRange range = control.Range;
			// form field results replace the entire contents of the range without changing the properties of the range.
			// Our fieldText might not start with a letter and therefore might get the wrong font in the display text.
			string startFieldMarker = GetStartFieldMarker(field);
			string endFieldMarker = GetEndFieldMarker(field);
			// The control text is only rewritten when it differs; either way FieldDisplayText ends
			// up equal to the control text as it stands.
			if (range.Text != startFieldMarker + fieldText + endFieldMarker) {
				field.FieldDisplayText = range.Text = startFieldMarker + fieldText + endFieldMarker;
			} else {
				field.FieldDisplayText = (range.Text != null) ? range.Text : "";
			}
			// The icon is added after the text is in place, iconOffset characters past the start
			// marker.
			if (!String.IsNullOrEmpty(iconPath)) {
				InsertFieldImage(field, range, iconPath, iconOffset);
			}
			int startMarkerLength = startFieldMarker.Length;
			int endMarkerLength = endFieldMarker.Length;
			int startPos = range.Start;
			ITextRange contentRange = GetFieldContentRange(field);
			IWordRange fieldTextRange = range.Duplicate;
			// The colour covers only the body between the markers. Example: markers [ and ] with
			// text [name] over 100 to 106 give a body range of 101 to 105.
			fieldTextRange.Start = (fieldTextRange.Start + startMarkerLength);
			fieldTextRange.End = (fieldTextRange.End - endMarkerLength);
			fieldTextRange.SetColor(color);
			FormatIndicators(field, fieldTextRange);
			if (range.IsProofingOn()) {
				range.TurnOffProofing();
			}
		}
		/// <summary>
		/// Adds the picture right after the icon marker character and then deletes that character.
		/// With a one-character start marker and iconOffset 1, the marker is the slash after the
		/// first hair space. Smaller text lowers the picture: font size 14 or below sets position
		/// -2, up to 18 sets -1; below 10 the picture is scaled by size times 10, so size 8 scales
		/// by 80.
		/// </summary>
		private void InsertFieldImage(Field field, IWordRange controlRange, string imagePath, int iconOffset) {
			string fieldDisplayText = controlRange.Text;
			float fieldTextFontSize = GetFirstCharFontSize(controlRange);
			IWordRange range = controlRange.Duplicate;
			range.Start = range.Start + (GetStartFieldMarker(field).Length + iconOffset);
			range.End = range.Start + 1;
			IWordRange collapsedRange = range.Duplicate;
			collapsedRange.End = collapsedRange.End + 1;
			collapsedRange.Start = collapsedRange.Start + 1;
			if (fieldTextFontSize <= 18) {
				if (fieldTextFontSize <= 14) {
					collapsedRange.Font.Position = -2;
				} else {
					collapsedRange.Font.Position = -1;
				}
			}

			// Keyboard focus is saved around AddPicture and given back to the previously focused
			// element afterward.
			IInputElement saveFocus = Keyboard.FocusedElement;
			IWordInlineShape shape = collapsedRange.InlineShapes.AddPicture(imagePath);
			if (saveFocus != null) {
				saveFocus.Focus();
			}
			if (fieldTextFontSize < 10) {
				float scaleVal = fieldTextFontSize * 10;
				shape.ScaleHeight(scaleVal);
				shape.ScaleWidth(scaleVal);
			}
			// Clearing the marker character leaves the picture between the two hair spaces.
			range.Text = "";
		}
		/// <summary>
		/// Absolute font size of the control's first character, which sets the picture's position
		/// and scaling.
		/// </summary>
		private float GetFirstCharFontSize(IWordRange controlRange) {
			IWordRange range = controlRange.Duplicate;
			range.End = range.Start + 1;
			return Math.Abs(range.Font.Size);
		}
		/// <summary>
		/// Greys everything from the first comment or indicator character to the end of the body;
		/// with no such character the colour is unchanged.
		/// </summary>
		private void FormatIndicators(Field field, IWordRange fieldTextRange) {
			string fieldText = fieldTextRange.Text;
			int startOffset = GetIndicatorStartOffset(field, fieldText);
			if (startOffset >= 0) {
				IWordRange range = fieldTextRange.Duplicate;
				range.Start += startOffset;
				range.SetColor(s_commentColor);
			}
		}
		/// <summary>
		/// Earliest of the double-slash comment marker (or, lacking it, a comment or
		/// preserve-empty-paragraph indicator) and the first indicator from the set for this
		/// field's class. Example: ClientName, a hair space and the unanswered-text indicator give
		/// 11. Marker fields and null text give -1.
		/// </summary>
		private int GetIndicatorStartOffset(Field field, string fieldText) {
			if ((fieldText == null) || (field is MarkerField)) {
				return -1;
			}
			int offset = fieldText.IndexOf("//");
			if (offset < 0) {
				offset = fieldText.IndexOfAny(s_multipleFieldIndicators);
			}
			var posOfApproriateIndicators = -1;
			if (field is TextualVariableField) {
				posOfApproriateIndicators = fieldText.IndexOfAny(s_placeholderFieldIndicators);
			} else if (field is RepeatField) {
				posOfApproriateIndicators = fieldText.IndexOfAny(s_repeatFieldIndicators);
			} else if (field is InsertTemplateFieldBase) {
				posOfApproriateIndicators = fieldText.IndexOfAny(s_insertFieldIndicators);
			} else if (field is AssembleField) {
				posOfApproriateIndicators = fieldText.IndexOfAny(s_assembleFieldIndicators);
			}
			if (posOfApproriateIndicators >= 0) {
				if ((offset < 0) || (posOfApproriateIndicators < offset)) {
					offset = posOfApproriateIndicators;
				}
			}
			return offset;
		}
		/// <summary>
		/// Dispatches on the field's runtime class in a fixed order, so the first matching test
		/// wins: list variables before other textual variables, expression fields before textual
		/// variables. Only the insert-template and insert-image builders set an icon; other paths
		/// leave iconPath empty and iconOffset -1.
		/// </summary>
		public string CreateFieldText(Field field, out string iconPath, out int iconOffset) {
			// the icon will be inserted in fieldText where iconOffset characters precede it
			iconPath = "";
			iconOffset = -1;
			ThrowIfDisposed();
			if (field == null) {
				throw new ArgumentNullException("field");
			}
			if (field is TableVariableField || field is MultiSelectField) {
				return CreateListVariableFieldText((TextualVariableField)field);
			}
			if (field is ExpressionField) {
				return CreateExpressionFieldText((ExpressionField)field);
			}
			if (field is TextualVariableField) {
				return CreateVariableFieldText((TextualVariableField)field);
			}
			if (field is RepeatField) {
				return CreateRepeatFieldText((RepeatField)field);
			}
			if (field is EndRepeatField) {
				return CreateEndRepeatFieldText((EndRepeatField)field);
			}
			if (field is IfExpressionField) {
				return CreateIfExpressionFieldText((IfExpressionField)field);
			}
			if (field is ElseIfExpressionField) {
				return CreateElseIfExpressionFieldText((ElseIfExpressionField)field);
			}
			if (field is ElseField) {
				return CreateElseFieldText((ElseField)field);
			}
			if (field is EndIfField) {
				return CreateEndIfField((EndIfField)field);
			}
			if (field is InsertTemplateField) {
				return CreateInsertTemplateField((InsertTemplateField)field, out iconPath, out iconOffset);
			}
			if (field is InsertFileImageField) {
				return CreateInsertImageTemplateField((InsertFileImageField)field, out iconPath, out iconOffset);
			}
			if (field is AssembleField) {
				return CreateAssembleFieldText((AssembleField)field);
			}
			if (field is LanguageField) {
				return CreateLanguageFieldText((LanguageField)field);
			}
			if (field is AskField) {
				return CreateAskFieldText((AskField)field);
			}
			if (field is MarkerField) {
				return CreateMarkerFieldText((MarkerField)field);
			}
			return CreateOtherFieldText(field);
		}
		//no need to set out params here, the caller will do it, its ok, as we never have anything to do with it anyways
		private string CreateVariableFieldText(TextualVariableField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedPlaceholderFields) {
				sb.Append(GetVariableTypeString(field));
				AddComments(field, sb);
			} else {
				if (model != null && model.HasVariableType) {
					sb.Append(GetVariableTypeString(field));
				}
				// The colon only follows a written type tag, so an unknown type shows just the
				// name.
				if (sb.Length > 0) {
					sb.Append(':');
				}
				sb.Append(field.VariableName);
				if (field is ComputationField) {
					ComputationField cmptnFld = (ComputationField)field;
					if (cmptnFld.Parameters.Count > 0) {
						sb.Append('(');
						for (int j = 0; j < cmptnFld.Parameters.Count; j++) {
							if (j > 0) {
								sb.Append(',');
							}
							sb.Append(cmptnFld.Parameters[j]);
						}
						sb.Append(')');
					}
				}
				var selectionField = (field as SelectionField);
				if (selectionField != null && !string.IsNullOrWhiteSpace(selectionField.MergeSelectionColumnName)) {
					sb.Append("." + selectionField.MergeSelectionColumnName);
				}
				var tableMergeField = (field as TableVariableField);
				if (tableMergeField != null && !string.IsNullOrWhiteSpace(tableMergeField.MergeColumnName)) {
					sb.Append("." + tableMergeField.MergeColumnName);
				}
				if (model != null && model.HasFormats) {
					MultipleChoiceField mcField = field as MultipleChoiceField;
					if (mcField != null && !string.IsNullOrEmpty(mcField.MergeTextComponentName)) {
						if (sb.Length > 0) {
							sb.Append(':');
						}
						// Truncate mcField.MergeTextComponentName if needed because we don't want it to exceed the
						// width of word wrap to avoid unpredictable "word wrap" behavior. This is temporary until 
						// we get time to rework word wrap.
						string comName = mcField.MergeTextComponentName;
						// Example: a 60-character component name is shown as its first 50
						// characters.
						if (comName.Length > MaximumMCMergeTextDisplayLength) {
							comName = comName.Substring(0, MaximumMCMergeTextDisplayLength);
						}
						sb.Append(comName);
					}
					if (!string.IsNullOrEmpty(field.FormatName)) {
						if (sb.Length > 0) {
							sb.Append(':');
						}
						sb.Append(field.FormatName);
					}
					MultiSelectField ssField = field as MultiSelectField;
					if (ssField != null && !string.IsNullOrEmpty(ssField.MergeSelectionListFormat)) {
						if (sb.Length > 0) {
							sb.Append(':');
						}
						sb.Append(ssField.MergeSelectionListFormat);
					}
					TableVariableField listField = field as TableVariableField;
					if (listField != null && !string.IsNullOrEmpty(listField.MergeListFormat)) {
						if (sb.Length > 0) {
							sb.Append(':');
						}
						sb.Append(listField.MergeListFormat);
					}
				}
				bool leadingSpaceAdded;
				AddCommonPropertyIndicators(field, sb, out leadingSpaceAdded);
				AddMergeFieldIndicators(field, sb, leadingSpaceAdded);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Same layout as the variable text but prefixed with LIST, without computation parameters
		/// or multiple-choice merge text; the type and its colon are written only for a non-blank
		/// type tag.
		/// </summary>
		private string CreateListVariableFieldText(TextualVariableField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			sb.Append("LIST ");
			if (model != null && model.HasAbbreviatedPlaceholderFields) {
				sb.Append(GetVariableTypeString(field));
				AddComments(field, sb);
			} else {
				if (model != null && model.HasVariableType) {
					string variableTypeString = GetVariableTypeString(field);
					if (!string.IsNullOrWhiteSpace(variableTypeString)) {
						sb.Append(variableTypeString);
						sb.Append(':');
					}
				}
				sb.Append(field.VariableName);
				var selectionField = (field as SelectionField);
				if (selectionField != null && !string.IsNullOrWhiteSpace(selectionField.MergeSelectionColumnName)) {
					sb.Append("." + selectionField.MergeSelectionColumnName);
				}
				var tableMergeField = (field as TableVariableField);
				if (tableMergeField != null && !string.IsNullOrWhiteSpace(tableMergeField.MergeColumnName)) {
					sb.Append("." + tableMergeField.MergeColumnName);
				}

				if (model != null && model.HasFormats) {
					if (!string.IsNullOrEmpty(field.FormatName)) {
						if (sb.Length > 0) {
							sb.Append(':');
						}
						sb.Append(field.FormatName);
					}
					MultiSelectField ssField = field as MultiSelectField;
					if (ssField != null && !string.IsNullOrEmpty(ssField.MergeSelectionListFormat)) {
						if (sb.Length > 0) {
							sb.Append(':');
						}
						sb.Append(ssField.MergeSelectionListFormat);
					}
					TableVariableField listField = field as TableVariableField;
					if (listField != null && !string.IsNullOrEmpty(listField.MergeListFormat)) {
						if (sb.Length > 0) {
							sb.Append(':');
						}
						sb.Append(listField.MergeListFormat);
					}
				}
				bool leadingSpaceAdded;
				AddCommonPropertyIndicators(field, sb, out leadingSpaceAdded);
				AddMergeFieldIndicators(field, sb, leadingSpaceAdded);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Example: component Children with repeat format shown and set to Table, an ascending sort
		/// on one column and no filter gives REPEAT Children:Table, a hair space and the ascending
		/// indicator. Abbreviated mode gives an asterisk and any comment.
		/// </summary>
		private string CreateRepeatFieldText(RepeatField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedInstructionFields) {
				sb.Append("*");
				AddComments(field, sb);
			} else {
				sb.AppendFormat("{0} {1}", "REPEAT", field.ComponentName);
				if (model != null && model.HasRepeatFormat && field.RepeatFormat != "") {
					sb.AppendFormat(":{0}", field.RepeatFormat);
				}
				bool leadingSpaceAdded;
				AddCommonPropertyIndicators(field, sb, out leadingSpaceAdded);
				AddRepeatFieldIndicators(field, sb, leadingSpaceAdded);
			}
			return sb.ToString();
		}
		private string CreateEndRepeatFieldText(EndRepeatField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedInstructionFields) {
				sb.Append("*");
				AddComments(field, sb);
			} else {
				sb.Append("END REPEAT");
				AddCommonPropertyIndicators(field, sb);
			}
			return sb.ToString();
		}
		/// <summary>
		/// All conditional fields share the abbreviated form of a question mark plus any comment,
		/// so IF, ELSE IF, ELSE and END IF differ in that mode only through their markers.
		/// </summary>
		private string CreateIfExpressionFieldText(IfExpressionField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedInstructionFields) {
				sb.Append("?");
				AddComments(field, sb);
			} else {
				sb.AppendFormat("{0} {1}", "IF", field.Expression);
				AddCommonPropertyIndicators(field, sb);
			}
			return sb.ToString();
		}
		private string CreateElseIfExpressionFieldText(ElseIfExpressionField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedInstructionFields) {
				sb.Append("?");
				AddComments(field, sb);
			} else {
				sb.AppendFormat("{0} {1}", "ELSE IF", field.Expression);
				AddCommonPropertyIndicators(field, sb);
			}
			return sb.ToString();
		}

		private string CreateElseFieldText(ElseField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedInstructionFields) {
				sb.Append("?");
				AddComments(field, sb);
			} else {
				sb.Append("ELSE");
				AddCommonPropertyIndicators(field, sb);
			}
			return sb.ToString();
		}
		private string CreateEndIfField(EndIfField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedInstructionFields) {
				sb.Append("?");
				AddComments(field, sb);
			} else {
				sb.Append("END IF");
				AddCommonPropertyIndicators(field, sb);
			}
			return sb.ToString();
		}
		/// <summary>
		/// The full form is hair space, marker slash, hair space, file name, hair space, then
		/// indicators; iconOffset 1 points at the slash, which InsertFieldImage replaces with the
		/// icon. In abbreviated form iconPath is empty, so no icon is added even though iconOffset
		/// is 1.
		/// </summary>
		private string CreateInsertTemplateField(InsertTemplateField field, out string iconPath, out int iconOffset) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedPlaceholderFields) {
				iconPath = "";
				sb.Append("file");
				AddComments(field, sb);
			} else {
				iconPath = GetTemplateIconPath(field.FileName);
				sb.Append(string.Format("{0}{1}{2}{3}{4}", HAIR_SPACE, IMAGE_PLACEHOLDER, HAIR_SPACE, field.FileName, HAIR_SPACE));
				bool leadingSpaceAdded;
				AddCommonPropertyIndicators(field, sb, out leadingSpaceAdded);
				AddInsertFieldIndicators(field, sb, leadingSpaceAdded);
			}
			iconOffset = 1;
			return sb.ToString();
		}
		/// <summary>
		/// Word icon for names with the DOCX template extension, compared case-insensitively, and
		/// the text icon for any other name, including one without an extension.
		/// </summary>
		private string GetTemplateIconPath(string templatePath) {
			StringBuilder sb = new StringBuilder();
			sb.Append(HdDir.GetDirectory(EvmeDexDirectories.ProgramFiles)).Append(s_iconDirectory).Append(GetTemplateIconFileName(templatePath));
            return sb.ToString();
		}
		private string GetTemplateIconFileName(string templatePath) {
			string ext;
			HDFileName hdFileName = new HDFileName(templatePath);
			if (hdFileName.GetExtension(out ext) && (string.Compare(ext, Util.GetFileExt(FileType.MSWordTemplateX), true) == 0)) {
				return s_docWordIcon;
			}
 			return s_docTextIcon;
		}
		/// <summary>
		/// Same layout as the template insert text, with the insert-image icon and only the common
		/// indicators.
		/// </summary>
		private string CreateInsertImageTemplateField(InsertFileImageField field, out string iconPath, out int iconOffset) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedPlaceholderFields) {
				iconPath = "";
				sb.Append("img");
				AddComments(field, sb);
			} else {
				iconPath = GetInsertImageIconPath();
				sb.Append(string.Format("{0}{1}{2}{3}{4}", HAIR_SPACE, IMAGE_PLACEHOLDER, HAIR_SPACE, field.FileName, HAIR_SPACE));
				AddCommonPropertyIndicators(field, sb);
			}
			iconOffset = 1;
			return sb.ToString();
		}
		private string GetInsertImageIconPath() {
			StringBuilder sb = new StringBuilder();
			sb.Append(HdDir.GetDirectory(EvmeDexDirectories.ProgramFiles)).Append(s_iconDirectory).Append(s_insertImageIcon);
			return sb.ToString();
		}
		/// <summary>
		/// The full form quotes the file name after ASSEMBLE and adds the no-interview indicator
		/// when the interview is suppressed.
		/// </summary>
		private string CreateAssembleFieldText(AssembleField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedInstructionFields) {
				sb.AppendFormat("asm");
				AddComments(field, sb);
			} else {
				sb.AppendFormat("{0} \"{1}\"", "ASSEMBLE", field.FileName);
				bool leadingSpaceAdded;
				AddCommonPropertyIndicators(field, sb, out leadingSpaceAdded);
				AddAssembleFieldIndicators(field, sb, leadingSpaceAdded);
			}
			return sb.ToString();
		}
		/// <summary>
		/// The full form is the statement itself, then a colon and the format name when formats are
		/// shown, then indicators.
		/// </summary>
		private string CreateExpressionFieldText(ExpressionField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedPlaceholderFields) {
				sb.AppendFormat("expr");
				AddComments(field, sb);
			} else {
				sb.Append(field.Statement);
				if (model != null && model.HasFormats && !string.IsNullOrEmpty(field.FormatName)) {
					if (sb.Length > 0) {
						sb.Append(':');
					}
					sb.Append(field.FormatName);
				}
				bool leadingSpaceAdded;
				AddCommonPropertyIndicators(field, sb, out leadingSpaceAdded);
				AddMergeFieldIndicators(field, sb, leadingSpaceAdded);
			}
			return sb.ToString();
		}
		private string CreateLanguageFieldText(LanguageField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedInstructionFields) {
				sb.AppendFormat("lang");
				AddComments(field, sb);
			} else {
				sb.AppendFormat("{0} {1}", "LANGUAGE", field.LanguageCode);
				AddCommonPropertyIndicators(field, sb);
			}
			return sb.ToString();
		}
		private string CreateAskFieldText(AskField field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null && model.HasAbbreviatedInstructionFields) {
				sb.AppendFormat("ask");
				AddComments(field, sb);
			} else {
				sb.AppendFormat("{0} {1}", "ASK", field.ComponentName);
				AddCommonPropertyIndicators(field, sb);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Marker fields show their own canonical text with no indicators, and
		/// GetIndicatorStartOffset skips them too.
		/// </summary>
		private string CreateMarkerFieldText(MarkerField field) {
			return field.ToString();
		}
		private string CreateOtherFieldText(Field field) {
			StringBuilder sb = new StringBuilder();
			IFieldAppearanceModel model = FieldAppearanceModel;
			sb.Append(field.ToString());
			AddCommonPropertyIndicators(field, sb);
			return sb.ToString();
		}
		private void AddCommonPropertyIndicators(Field field, StringBuilder sb) {
			bool leadingSpaceAdded;
			AddCommonPropertyIndicators(field, sb, out leadingSpaceAdded);
		}
		/// <summary>
		/// Appends the double-slash comment when comments are shown, or else the comment indicator
		/// after a hair space, then the preserve-empty-paragraph indicator. The out flag reports
		/// whether a separating hair space was written so that later indicators do not add another;
		/// the hair space written before a shown comment does not set it.
		/// </summary>
		private void AddCommonPropertyIndicators(Field field, StringBuilder sb, out bool leadingSpaceAdded) {
			leadingSpaceAdded = false;
			if (!String.IsNullOrEmpty(field.Comment)) {
				AddComments(field, sb);
				if (FieldAppearanceModel == null || (!FieldAppearanceModel.HasComments)) {
					sb.AppendFormat("{0}{1}", HAIR_SPACE, CommentIndicator); //Char(0x200a) + "¢"
					leadingSpaceAdded = true;
				}
			}
			if (field.PreserveEmptyParagraph) {
				if (!leadingSpaceAdded) {
					sb.Append(HAIR_SPACE);
					leadingSpaceAdded = true;
				}
				sb.Append(PreserveEmptyParagraphIndicator); //"•"
			}
		}
		/// <summary>
		/// Writes the comment only when the appearance model exists and has comments turned on,
		/// preceded by a hair space.
		/// </summary>
		private void AddComments(Field field, StringBuilder sb) {
			if (!String.IsNullOrEmpty(field.Comment) && FieldAppearanceModel != null && FieldAppearanceModel.HasComments) {
				sb.AppendFormat("{0}//{1}", HAIR_SPACE, field.Comment);
			}
		}
		/// <summary>
		/// Collects unanswered-text, font-name and fill indicators in that order and writes them
		/// after one hair space unless one was already written. A FieldWidth of 0 or less shows no
		/// fill indicator.
		/// </summary>
		private void AddMergeFieldIndicators(TextualField field, StringBuilder sb, bool leadingSpaceAdded) {
			// add indicators to the field text
			StringBuilder stb = new StringBuilder();
			if (!(String.IsNullOrEmpty(field.UnansweredText))) {
				stb.Append(UnansweredTextIndicator); //"˘"
			}
			if (!String.IsNullOrEmpty(field.FontName)) {
				stb.Append(FontNameIndicator); //"ƒ"
			}
			if (field.FieldWidth > 0) {
				stb.Append(FillAndPaddingIndicator); //"◊"
			}
			if (stb.Length > 0) {
				if (!leadingSpaceAdded) {
					sb.Append(HAIR_SPACE);
				}
				sb.Append(stb);
			}
		}
		/// <summary>
		/// The second sort arrow appears only when there is a first sort column. With both sorting
		/// and a filter, SortFirst decides whether arrows come before or after the filter
		/// indicator. Example: ascending then descending sort, a filter and SortFirst false give
		/// filter, up, down.
		/// </summary>
		private void AddRepeatFieldIndicators(RepeatField field, StringBuilder sb, bool leadingSpaceAdded) {
			StringBuilder stb = new StringBuilder();
			if (!String.IsNullOrEmpty(field.SortByComponentName1)) {
				stb.AppendFormat("{0}", field.Ascending1 ? SortOrderAscendingIndicator : SortOrderDescendingIndicator);//"↑":"↓"
				if (!String.IsNullOrEmpty(field.SortByComponentName2)) {
					stb.AppendFormat("{0}", field.Ascending2 ? SortOrderAscendingIndicator : SortOrderDescendingIndicator);//"↑":"↓"
				}
			}
			string filterIndicator = (!String.IsNullOrEmpty(field.FilterByComponentName)) ? string.Format("{0}", FilterIndicator) : string.Empty;//"Ω"
			string indicators = string.Empty;
			if (stb.Length > 0 && !String.IsNullOrEmpty(filterIndicator)) {
				if (field.SortFirst) {
					indicators = stb.ToString() + filterIndicator;
				} else {
					indicators = filterIndicator + stb.ToString();
				}
			} else if (stb.Length > 0) {
				indicators = stb.ToString();
			} else if (!String.IsNullOrEmpty(filterIndicator)) {
				indicators = filterIndicator;
			}
			if (!String.IsNullOrEmpty(indicators)) {
				if (!leadingSpaceAdded) {
					sb.Append(HAIR_SPACE);
					leadingSpaceAdded = true;
				}
				sb.Append(indicators);
			}

		}
		/// <summary>
		/// Keep-header comes before keep-footer, and both are written after a single hair space
		/// unless one was already written.
		/// </summary>
		private void AddInsertFieldIndicators(InsertTemplateFieldBase field, StringBuilder sb, bool leadingSpaceAdded) {
			// Add indicators to the field text
			StringBuilder stb = new StringBuilder();
			if (field.KeepHeader) {
				stb.Append(KeepHeaderIndicator); //"ˆ"
			}
			if (field.KeepFooter) {
				stb.Append(KeepFooterIndicator); //"ˇ"
			}
			if (stb.Length > 0) {
				if (!leadingSpaceAdded) {
					sb.Append(HAIR_SPACE);
					leadingSpaceAdded = true;
				}
				sb.Append(stb);
			}
		}
		/// <summary>
		/// Only the no-interview indicator exists for assemble fields, written after a hair space
		/// when none was written yet.
		/// </summary>
		private void AddAssembleFieldIndicators(AssembleField field, StringBuilder sb, bool leadingSpaceAdded) {
			// Add indicators to the field text
			if (field.SuppressInterview) {
				if (!leadingSpaceAdded) {
					sb.Append(HAIR_SPACE);
					leadingSpaceAdded = true;
				}
				sb.Append(NoInterviewIndicator);
			}
		}
		/// <summary>
		/// With no appearance model, square brackets are used. With a model, most fields open with
		/// the left delimiter; in abbreviated mode ELSE and ELSE IF open with right then left
		/// delimiter, and END IF and END REPEAT open with a single space.
		/// </summary>
		private string GetStartFieldMarker(Field field) {
			string marker = " ";
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null) {
				if (field is TextualVariableField || field is IfExpressionField) {
					marker = model.LeftDelimiter;
				} else {
					if (field is ElseField || field is ElseIfExpressionField) {
						if (model.HasAbbreviatedInstructionFields) {
							marker = model.RightDelimiter + model.LeftDelimiter;
						} else {
							marker = model.LeftDelimiter;
						}
					} else if (field is EndIfField || field is EndRepeatField) {
						if (!model.HasAbbreviatedInstructionFields) {
							marker = model.LeftDelimiter;
						}
					} else if (field is RepeatField) {
						marker = model.LeftDelimiter;
					} else if (field is InsertTemplateField) {
						marker = model.LeftDelimiter;
					} else {
						marker = model.LeftDelimiter;
					}
				}
			} else {
				marker = "[";
			}
			return marker;
		}
		/// <summary>
		/// Closes with the right delimiter except in abbreviated mode for IF, REPEAT, ELSE and ELSE
		/// IF, which close with nothing. Example with delimiters [ and ] in abbreviated mode: IF
		/// shows [?, ELSE shows ][?, and END IF shows a space, ? and ].
		/// </summary>
		private string GetEndFieldMarker(Field field) {
			string marker = string.Empty;
			IFieldAppearanceModel model = FieldAppearanceModel;
			if (model != null) {
				if (field is TextualVariableField) {
					marker = model.RightDelimiter;
				} else if (field is ElseField || field is ElseIfExpressionField) {
					if (!model.HasAbbreviatedInstructionFields) {
						marker = model.RightDelimiter;
					}
				} else if (field is EndIfField || field is EndRepeatField) {
					marker = model.RightDelimiter;
				} else if (field is IfExpressionField || field is RepeatField) {
					if (!model.HasAbbreviatedInstructionFields) {
						marker = model.RightDelimiter;
					}
				} else if (field is InsertTemplateField) {
					marker = model.RightDelimiter;
				} else {
					marker = model.RightDelimiter;
				}
			} else {
				marker = "]";
			}
			return marker;
		}

		/// <summary>
		/// Document variable whose text False marks field appearance as current;
		/// IsFieldAppearanceUpToDate reads it.
		/// </summary>
		const string FieldAppearanceUpdateVarName = "HDFieldAppearanceNeedsUpdate";
		/// <summary>
		/// SetCustomXml updates documentXML through its ref argument, and that merged text is what
		/// gets written back to the variable.
		/// </summary>
		private void StoreFieldAppearanceSettings(string xmlSettings) {
			ThrowIfDisposed();
			if (xmlSettings == null) {
				throw new ArgumentNullException("xmlSettings");
			}
			// We preserve what is already in the variable and add/change
			// our elements.  This way if we add more things in the future
			// we won't loose them.
			string documentXML = Document.GetVariableValue(FieldAppearanceVarName);
			Document.SetCustomXml(ref documentXML, xmlSettings);
			Document.SetVariableValue(FieldAppearanceVarName, documentXML);
		}
		/// <summary>
		/// Returns the settings part taken from the variable's XML; the FieldAppearanceModel getter
		/// treats null or empty as no saved settings.
		/// </summary>
		private string RetrieveFieldAppearanceSettings() {
			string xml = Document.GetVariableValue(FieldAppearanceVarName);
			return Document.GetCustomXmlFromID(xml);
		}
	}
}

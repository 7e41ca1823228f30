/*
 * Drives a DOCX form conversion: it opens or creates a package through a DocxFile, sets up
 * position and deletion markers, walks fields with GetNextField11, inserts field content controls
 * at the current position or around table rows, and stamps version and compatibility settings
 * before SaveAs writes the package out. Open, SaveAs, Close and GetNextField11 catch exceptions
 * and pass the message to SetError, which also logs it to the conversion report when one was
 * supplied. SetEvmeDexVersion and UpdateWordCompatibility queue the parts they change with
 * m_file.AddPartToSave. Most other members read Doc, which comes from m_file, so they expect Open
 * to have succeeded.
 */
using EvmeDex.Platform.FormProc.OpenXml.MarkerLevels;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System;
using System.Diagnostics.Contracts;
using System.IO.Packaging;
using System.Linq;
using D = DocumentFormat.OpenXml.Drawing;
using DP = DocumentFormat.OpenXml.Drawing.Pictures;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public class DocxConverterFormProc : DocxBaseFormProc, ITextConverterFormProc, IDisposable
	{
		/// <summary>
		/// Optional log; SetError checks it for null before adding an entry, so the class works
		/// without a report.
		/// </summary>
		IConversionLog _report;
		/// <summary>
		/// Uri a compatibilityMode setting must carry to be found, and the uri given to one that
		/// has to be created.
		/// </summary>
		const string WordSchemaUri = "http://schemas.microsoft.com/office/word";
		/// <summary>
		/// Major compatibility mode written by UpdateWordCompatibility, and the application version
		/// at or above which it skips the change.
		/// </summary>
		const int DocxOutputVersion = 15;
		/// <summary>
		/// Holds the opened package; Doc reads through it, and Dispose releases it.
		/// </summary>
		DocxFile m_file = new DocxFile();
		
		#region Constructors

		public DocxConverterFormProc(IConversionLog report, IIdGenerator idGenerator) : 
			base(false, idGenerator)
		{
			_report = report;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Records the error in the base class first, then copies it to the report when one was
		/// given.
		/// </summary>
		public override void SetError(string error)
		{
			base.SetError(error);
			if (_report != null)
				_report.AddErrorEntry(error);
		}

		/// <summary>
		/// An empty name starts a new document instead of opening a file; a null name throws inside
		/// the try and is reported, returning false. Errors the file object records itself are
		/// passed to SetError, and ProcessOpen only runs once the package is open without error.
		/// </summary>
		public bool Open(string fileName)
		{
			try
			{
				if(fileName.Length > 0)
					m_file.Open(fileName, true);
				else
					m_file.New();
				if(m_file.HasError)
				{
					SetError(m_file.Error);
					return false;
				}
				ProcessOpen();
			}
			catch(Exception ex)
			{
				SetError(ex.Message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs SaveAllParts, then saves the package, then writes it to fileName and returns
		/// WriteTo's result; an exception from any step is reported and gives false.
		/// </summary>
		public bool SaveAs(string fileName)
		{
			try
			{
				SaveAllParts();
				Doc.Save();
				return m_file.WriteTo(fileName);
			}
			catch(Exception ex)
			{
				SetError(ex.Message);
			}
			return false;
		}

		/// <summary>
		/// Reset runs first; the file is closed only when a document is loaded, so calling Close
		/// with none open only resets.
		/// </summary>
		public void Close()
		{
			try
			{
				Reset();
				if(Doc != null)
					m_file.Close();
			}
			catch(Exception ex)
			{
				SetError(ex.Message);
			}
		}

		/// <summary>
		/// Places the current-position marker at the document start and both delete markers at the
		/// end, registering each with the repository, and clears the at-field flag before field
		/// placeholders are loaded.
		/// </summary>
		void ProcessOpen()
		{
			m_curPos = m_mkrRepository.CreateMarker(this);
			m_curPos.Reset();
			m_mkrRepository.UpdateMarkerPos(m_curPos);
			m_bAtField = false;
			m_delStartMkr = m_mkrRepository.CreateMarker(this);
			m_delEndMkr = m_mkrRepository.CreateMarker(this);
			m_delStartMkr.SetPosToEnd();
			m_mkrRepository.UpdateMarkerPos(m_delStartMkr);
			m_delEndMkr.SetPosToEnd();
			m_mkrRepository.UpdateMarkerPos(m_delEndMkr);

			LoadFieldPlaceholders();
		}

		/// <summary>
		/// Adds an "EvmeDex version" custom property holding EvmeDexVersion.MajorMinor as a string,
		/// creating the custom properties part and its root with the vt namespace if absent. If the
		/// property already exists it reports an error and returns false without changing anything.
		/// </summary>
		public bool SetEvmeDexVersion()
		{
			var props = Doc.CustomFilePropertiesPart;
			if (props == null)
				props = Doc.AddNewPart<CustomFilePropertiesPart>();

			var properties = props.Properties;
			if (properties == null)
			{
				properties = new DocumentFormat.OpenXml.CustomProperties.Properties();
				properties.AddNamespaceDeclaration("vt", "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes");
				props.Properties = properties;
			}

			var child = properties.FirstChild;
			DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty hdVersionProperty = null;
			// Tracks the highest property id seen, starting at 1, so the new property gets the
			// next one: with ids 2 and 5 present it gets 6, and with none it gets 2.
			int propertyId = 1;
			while (child != null && hdVersionProperty == null)
			{
				DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty cdp =
					child as DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty;

				if (cdp != null)
				{
					if (cdp.PropertyId > propertyId)
						propertyId = cdp.PropertyId;

					if (cdp.Name == "EvmeDex version")
						hdVersionProperty = cdp;
				}

				child = child.NextSibling();
			}

			if (hdVersionProperty != null)
			{
				SetError("This appears to be an Author template, but there is no config file.");
				return false;
			}

			if (hdVersionProperty == null)
			{
				hdVersionProperty = new DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty()
				{
					Name = "EvmeDex version",
					FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}",
					PropertyId = propertyId + 1
				};

				int version = EvmeDexVersion.MajorMinor;

				var vtlpwstr = new DocumentFormat.OpenXml.VariantTypes.VTLPWSTR(version.ToString());
				hdVersionProperty.Append(vtlpwstr);
				properties.Append(hdVersionProperty);
			}

			// Queued so the changed part is included when the document is saved.
			m_file.AddPartToSave(props);
			return true;
		}

		/// <summary>
		/// Skips all work when the extended properties report an application version with a major
		/// of 15 or more. Otherwise it reads the compatibilityMode value, creating settings, compat
		/// element and setting as needed, and raises it to "15.0000" when its major is below 15. A
		/// missing value counts as "0.0"; a value that is neither a version nor an integer fails
		/// with an error.
		/// </summary>
		public bool UpdateWordCompatibility()
		{
			if (IsAppVersionUpToDate())
				return true;

			var settingsPart = AcquireDocumentSettingsPart();
			var compat = AcquireCompatibilityModeSetting(settingsPart);

			string compatMode = compat.Val ?? "0.0";

			Version ver;
			// Version.TryParse needs at least a major and a minor, so a plain "14" falls to the
			// integer parse, becomes 14.0 and is then raised.
			if (!Version.TryParse(compatMode, out ver))
			{
				int major;
				if (!int.TryParse(compatMode, out major))
				{
					SetError("Unable to set docx compatibility mode.");
					return false;
				}

				ver = new Version(major, 0);
			}

			if (ver.Major < DocxOutputVersion)
			{
				Version outputVer = new Version(DocxOutputVersion, 0);
				// Minor is zero and formatted to four digits, so the stored value is "15.0000".
				compat.Val = string.Format("{0}.{1}", outputVer.Major, outputVer.Minor.ToString("D4"));
			}

			// The settings part is queued even when the mode was already at or above the target.
			m_file.AddPartToSave(settingsPart);

			return true;
		}

		/// <summary>
		/// Returns true only when the extended file properties carry an application version with a
		/// major of at least 15, e.g. "16.0000". The Version constructor throws on a malformed
		/// string, and UpdateWordCompatibility does not catch it.
		/// </summary>
		bool IsAppVersionUpToDate()
		{
			var appPart = Doc.ExtendedFilePropertiesPart;
			if (appPart != null)
			{
				var properties = appPart.Properties;
				if (properties != null)
				{
					var appVer = properties.ApplicationVersion?.Text;
					if (appVer != null)
					{
						var ver = new Version(appVer);
						if (ver.Major >= DocxOutputVersion)
							return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the main part's settings part, adding an empty one if absent; a document without
		/// a main part throws.
		/// </summary>
		DocumentSettingsPart AcquireDocumentSettingsPart()
		{
			var docMain = Doc.MainDocumentPart;
			if (docMain == null)
				throw new Exception("The DOCX file is missing a main document part.");

			var docSettingsPart = docMain.DocumentSettingsPart;
			if (docSettingsPart == null)
				docSettingsPart = docMain.AddNewPart<DocumentSettingsPart>();

			return docSettingsPart;
		}

		/// <summary>
		/// The three overloads walk settings, compat and compatibilityMode in turn, creating and
		/// appending each missing level, so the caller always gets an element attached to the tree.
		/// </summary>
		CompatibilitySetting AcquireCompatibilityModeSetting(DocumentSettingsPart docSettingsPart)
		{
			var docSettings = docSettingsPart.Settings;
			if (docSettings == null)
			{
				docSettings = new Settings();
				docSettingsPart.Settings = docSettings;
			}

			return AcquireCompatibilityModeSetting(docSettings);
		}

		CompatibilitySetting AcquireCompatibilityModeSetting(Settings docSettings)
		{
			var funcFindCompat = 
				new Func<OpenXmlElement, bool>(s => s is Compatibility);

			var compatList = docSettings.ChildElements.Where(funcFindCompat);

			Compatibility compat = null;
			if (compatList.Count() > 0)
				compat = (Compatibility)compatList.First();

			if(compat == null)
			{
				compat = new Compatibility();
				docSettings.AppendChild(compat);
			}

			return AcquireCompatibilityModeSetting(compat);
		}

		CompatibilitySetting AcquireCompatibilityModeSetting(Compatibility compat)
		{
			// Matches only a setting named compatibilityMode whose uri equals WordSchemaUri; one
			// with another uri is ignored and a new one is appended beside it.
			var funcFindCompatMode =
				new Func<OpenXmlElement, bool>(c => c is CompatibilitySetting && ((CompatibilitySetting)c).Name == CompatSettingNameValues.CompatibilityMode 
					&&  ((CompatibilitySetting)c).Uri == WordSchemaUri);

			var compatSettingList = compat.ChildElements.Where(funcFindCompatMode);
			
			CompatibilitySetting compatSetting = null;
			if (compatSettingList.Count() > 0)
				compatSetting = (CompatibilitySetting)compatSettingList.First();

			if (compatSetting == null)
			{
				compatSetting = new CompatibilitySetting()
				{
					Name = CompatSettingNameValues.CompatibilityMode,
					Uri = WordSchemaUri
				};
				compat.AppendChild(compatSetting);
			}

			return compatSetting;
		}

		/// <summary>Inserts a field at the current position</summary>
		/// <param name="fieldText">XMLText of the field to insert</param>
		public void InsertField(string fieldText, out IConverterField field)
		{
			// Wraps the field text in a content control, inserts it at the current position, and
			// returns a wrapper bound to that same control.
			SdtElement contentControl = CreateEvmeDexFieldElement(fieldText);
			InsertFieldEx(contentControl);

			field = new DocxConverterField(contentControl, this);
		}

		/// <summary>Returns the parent table cell for the given field</summary>
		/// <param name="field">Field to retrieve the parent cell for</param>
		/// <returns>IConverterCell object</returns>
		public IConverterCell GetFieldCell(IConverterField field)
		{
			Contract.Requires(field != null);

			// The cast throws if field is not a DocxConverterField; the loop climbs parents to the
			// nearest cell and yields null when the field is not inside a table.
			OpenXmlElement ele = ((DocxConverterField)field).Control;
			for (; ele != null && !(ele is TableCell); ele = ele.Parent);
			if(ele != null)
				return new DocxConverterCell((TableCell)ele);
			
			return null;
		}

		/// <summary>Returns the parent table row for the given field</summary>
		/// <param name="field">Field to retrieve the parent table row for</param>
		/// <returns>IConverterRow object</returns>
		public IConverterRow GetFieldRow(IConverterField field)
		{
			Contract.Requires(field != null);

			// Same climb as GetFieldCell, stopping at the nearest row instead.
			OpenXmlElement ele = ((DocxConverterField)field).Control;
			for (; ele != null && !(ele is TableRow); ele = ele.Parent);
			if (ele != null)
				return new DocxConverterRow((TableRow)ele);

			return null;
		}

		/// <summary>Inserts a new array field after a given converter row</summary>
		/// <param name="row">Row to insert after</param>
		/// <param name="fieldText">Text of the new field to create</param>
		public void InsertFieldAfterRow(IConverterRow row, string fieldText)
		{
			Contract.Requires(row != null);
			Contract.Requires(fieldText != null);

			TableRow tableRow = ((DocxConverterRow)row).TableRow;
			// When the next sibling is a row the field goes at that row's start; any other
			// sibling, or none, treats this row as the table's last and puts the field after the
			// table.
			OpenXmlElement rowSib = tableRow.NextSibling();
			if(rowSib is TableRow)
			{
				InsertFieldAtRowStart((TableRow)rowSib, fieldText);
				return;
			}
			OpenXmlElement table = tableRow.Parent;
			if(!(table is Table))
				throw new Exception("The document is corrupt. A row element is missing a table element.");
			InsertFieldAfterTable(table, fieldText);

		}

		/// <summary>Inserts a field at the start of a table row in the first table cell</summary>
		/// <param name="tableRow">Table row to insert field dat</param>
		/// <param name="fieldText">Field to insert</param>
		void InsertFieldAtRowStart(TableRow tableRow, string fieldText)
		{
			Contract.Requires(tableRow != null);
			Contract.Requires(fieldText != null);

			SdtElement contentControl = CreateEvmeDexFieldElement(fieldText);

			// A missing first cell or paragraph is created, so the insertion point always exists.
			TableCell firstCell = GetFirstCell(tableRow);
			Paragraph firstPara = GetFirstParagraph(firstCell);
			InsertFieldAtParaStart(contentControl, firstPara);
		}

		/// <summary>Returns the first cell of a table row, appending a new cell if the row has none</summary>
		/// <param name="row">Table row to search</param>
		TableCell GetFirstCell(TableRow row)
		{
			OpenXmlElement ele = row.FirstChild;
			while (ele != null && !(ele is TableCell))
				ele = ele.NextSibling();
			if (ele is TableCell)
				return (TableCell)ele;

			TableCell cell = new TableCell();
			row.AppendChild(cell);
			return cell;
		}

		/// <summary>Returns the first paragraph of an element, appending a new paragraph if there is none</summary>
		/// <param name="paraParent">Element to search</param>
		Paragraph GetFirstParagraph(OpenXmlElement paraParent)
		{
			OpenXmlElement ele = paraParent.FirstChild;
			while (ele != null && !(ele is Paragraph))
				ele = ele.NextSibling();
			if (ele is Paragraph)
				return (Paragraph)ele;

			Paragraph para = new Paragraph();
			paraParent.AppendChild(para);
			return para;
		}

		/// <summary>Inserts a field after a table</summary>
		/// <param name="table">Table element to insert the field after</param>
		/// <param name="fieldText">Field to insert</param>
		void InsertFieldAfterTable(OpenXmlElement table, string fieldText)
		{
			Contract.Requires(table != null);
			Contract.Requires(fieldText != null);

			SdtElement contentControl = CreateEvmeDexFieldElement(fieldText);

			// Uses the paragraph right after the table when there is one, otherwise inserts a new
			// empty paragraph after the table.
			OpenXmlElement sib = table.NextSibling();
			if(!(sib is Paragraph))
			{
				sib = new Paragraph();
				table.InsertAfterSelf(sib);
			}

			InsertFieldAtParaStart(contentControl, (Paragraph)sib);
		}

		/// <summary>Inserts a placeholder control at the start of a paragraph</summary>
		/// <param name="control">Element to insert</param>
		/// <param name="para">Paragraph to insert the control in</param>
		/// <remarks>
		/// https://www.lucidchart.com/techblog/2016/07/07/gentle-introduction-developing-microsoft-word-plugins-open-xml/
		/// https://stackoverflow.com/questions/16668690/how-to-get-any-docx-text-using-openxml-word-api
		/// </remarks>
		void InsertFieldAtParaStart(SdtElement control, Paragraph para)
		{
			// Paragraph properties must stay the paragraph's first child in WordprocessingML, so
			// the control goes right after them, otherwise at index 0.
			OpenXmlElement firstChild = para.FirstChild;
			if(firstChild is ParagraphProperties)
				para.InsertAfter(control, firstChild);
			else
				para.InsertAt(control, 0);
		}

        public void Dispose()
        {
            // Releases the package owned by m_file.
            m_file.Dispose();
        }

        public bool IsFieldAtParagraphStart()
        {
			// True when the paragraph at the current position has no entity content before that
			// position.
			Paragraph para = GetPara(m_curPos);
			return !ParaContainsEntityContentBeforePos(para, m_curPos);
        }

        public bool IsFieldAtParagraphEnd()
        {
			Paragraph para = GetPara(m_curPos);

			// Works on a copy so m_curPos stays on the field start while the field end is located.
			DocxFormProcMkr endMkr = new DocxFormProcMkr(m_curPos);
			MoveToFieldEnd11(endMkr);

			return !ParaHasEntityContentAfter(endMkr, para);
        }

		/// <summary>
		/// Always MSWordTemplateX, whatever was opened.
		/// </summary>
		public EvmeDex.Platform.Utility.FileType FileType { get { return FileType.MSWordTemplateX; } }

		internal override WordprocessingDocument Doc
		{
			get
			{
				// Null until Open has loaded or created a package.
				return m_file.Doc;
			}
		}

		public override bool GetNextField11()
		{
			try
			{
				if (Doc == null)
					return false;

				// Field scanning is refused while contiguous delete mode is active; the exception
				// is caught below and reported.
				if (m_inContiguousDelMode)
					throw new Exception("Unexpected contiguous delete mode state.");

				m_bAtField = FindNextFieldAndRemoveEscapedChevrons();
				// The repository gets the new position whether or not a field was found.
				m_mkrRepository.UpdateMarkerPos(m_curPos);
				return m_bAtField;
			}
			catch(Exception ex)
			{
				SetError(ex.Message);
			}
			return false;
		}

		bool FindNextFieldAndRemoveEscapedChevrons()
		{
			// Find the next HD field or escaped chevron. If we find an escaped chevron,
			// remove the escaped chevron and search again.
			bool foundField = FindNextFieldOrEscapedChevron(out bool foundEscapedChevron);
			if (foundField)
			{
				// Each pass advances m_curPos over one character and deletes it, then searches
				// again from there, until the hit is not an escaped chevron.
				while (foundEscapedChevron)
				{
					char ch;
					ReadNextChar(ref m_curPos, out ch);
					DeleteCurChar();
					foundField = FindNextFieldOrEscapedChevron(out foundEscapedChevron);
				}
				// A field start with no right chevron after it is reported as not found.
				if (foundField && !HasClosingChevron())
					return false;
			}
			return foundField;
		}

		bool FindNextFieldOrEscapedChevron(out bool foundEscapedChevron)
		{
			// Searches from m_curPos with escaped-chevron detection on and no bounding node.
			FindFieldInfo info = new FindFieldInfo
			{
				_skipCurChevron = false,
				_curDestOnly = false,
				_findBoundaries = false,
				_findEscapedChevrons = true,
				_processText = null,
				_boundingNode = null
			};

			bool foundField = FindNextField11(m_curPos, ref info);
			// Set only when a hit was found and that hit is an escaped chevron.
			foundEscapedChevron = foundField && info._foundEscapedChevron;
			return foundField;
		}

		// This method is based DocxBaseFormProc.FindNextField independent of document boundaries.
		bool HasClosingChevron()
		{
			// Reads forward on a copy so m_curPos does not move; stops at the first right chevron
			// or when ReadNextChar returns false.
			DocxFormProcMkr delMkr = new DocxFormProcMkr(m_curPos);
			char ch;
			do
			{
			} while (ReadNextChar(ref delMkr, out ch) && ch != Util.TEXT_RIGHT_CHEV);

			if (ch != Util.TEXT_RIGHT_CHEV)
				return false;
			return true;
		}

		#endregion
	}
}

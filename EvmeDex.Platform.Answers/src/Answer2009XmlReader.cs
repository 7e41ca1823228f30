/*
 * Loads an answer set from XML into an AnswerCollection. A static entry point wraps the caller's
 * XmlReader in a new instance and then walks the document with that one shared reader: first the
 * AnswerSet element, then each Answer, then the single value element inside it, recursing into
 * repeat and database values. Each typed value element is turned into a Value object, often by
 * flattening its children into a delimited string and then splitting that string again. Every
 * helper leaves the reader on the next Element or EndElement, or at end of input, and the next
 * step depends on that. Sync and async paths mirror each other step for step.
 */
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using System;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Answers
{
	/// <summary>
	/// Reads Answer files that were created by EvmeDex 6.1 service release 5 and later
	/// </summary>
	/// <remarks>
	/// Important! There is a one-to-one relationship between xml elements (e.g. "answerXML") and methods in this
	/// object (e.g. ReadXml()). Methods which don't have a direct relationship to xml elements are preceded with
	/// two underscores (e.g. __GetAttr()). Use this pattern for items backing boolean properties specifically
	/// (e.g. use __IsDataSet() not IsDataSet()).
	/// </remarks>

	public class Answer2009XmlReader
	{
		/// <summary>
		/// The one reader shared by every method. Each helper assumes it is on the node the
		/// previous helper left it at. It is never closed here, so the caller still owns it.
		/// </summary>
		private XmlReader _reader;
		/// <summary>
		/// Written between the title, file name and description of each clause selection. It holds
		/// the same string as ANS_MMC_TOKEN, which is why BuildCLValFromDelimStr can split clause
		/// text on ANS_MMC_TOKEN.
		/// </summary>
		static string CLAUSE_SEL_DELIM = "<^>";
		/// <summary>
		/// Separates multiple-choice selections in the flattened string that BuildMCValFromDelimStr
		/// splits and BuildDelimStrFromMCVal builds.
		/// </summary>
		static string ANS_MMC_TOKEN = "<^>";

		/// <summary>
		/// Loads answers from an XML file created by Native into an existing Answers file object
		/// </summary>
		/// <param name="reader">Reader from which to read XML</param>
		/// <param name="collection">AnswerCollection into which to load answers</param>
		public static void ReadXml(XmlReader reader, AnswerCollection collection)
		{
			// The instance holds only the reader, so each call builds a fresh one and nothing
			// carries over between loads.
			new Answer2009XmlReader(reader).ReadXml(collection);
		}

		/// <summary>
		/// Loads answers from an XML file created by Native into an existing Answers file object
		/// </summary>
		/// <param name="reader">Reader from which to read XML</param>
		/// <param name="collection">AnswerCollection into which to load answers</param>
		public static async Task ReadXmlAsync(XmlReader reader, AnswerCollection collection)
		{
			await new Answer2009XmlReader(reader).ReadXmlAsync(collection).ConfigureAwait(false);
		}

		/// <summary>
		/// Unlike ReadXml, this does no initial Read. The caller must already have read the reader
		/// at least once. If the reader is still in its Initial state, the parsing loop never runs
		/// and the format exception is thrown.
		/// </summary>
		internal static void ReadXmlFragment(XmlReader reader, AnswerCollection collection)
		{
			new Answer2009XmlReader(reader).ReadXmlFragment(collection);
		}

		/// <summary>
		/// Async form of ReadXmlFragment. It has the same precondition: the reader must already be
		/// past its Initial state.
		/// </summary>
		internal static async Task ReadXmlFragmentAsync(XmlReader reader, AnswerCollection collection)
		{
			await new Answer2009XmlReader(reader).ReadXmlFragmentAsync(collection).ConfigureAwait(false);
		}

		#region private methods

		/// <summary>Internal constructor</summary>
		/// <param name="xmlReader">XmlReader for reading XML</param>
		private Answer2009XmlReader(XmlReader xmlReader)
		{
			// The reader is stored as given; its position at this point is whatever the calling
			// entry point leaves it at.
			_reader = xmlReader;
		}

		/// <summary>Reads attributes on "AnswerSet" element</summary>
		private void ReadAnswerSetAttributes(AnswerCollection collection, out bool useMangledNames)
		{
			useMangledNames = false;
			// Attributes are walked one by one, so their order in the file does not matter. A
			// later duplicate overwrites an earlier one.
			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					// skip over any xmlns attributes
					if (_reader.Prefix == "xmlns" && _reader.LocalName == "" && _reader.Value == "")
						continue;

					// Only attributes without a prefix are used. Any other prefixed attribute
					// falls through every branch and is ignored.
					if (string.IsNullOrEmpty(_reader.Prefix) && _reader.LocalName == "title")
						collection.Title = Util.EnforceCRLF(_reader.Value);
					else if (string.IsNullOrEmpty(_reader.Prefix) && _reader.LocalName == "version")
						collection.Version = _reader.Value;
					else if (string.IsNullOrEmpty(_reader.Prefix) && _reader.LocalName == "save")
					{
						// the "save" attribute is ignored
					}
					else if (string.IsNullOrEmpty(_reader.Prefix) && _reader.LocalName == "useMangledNames")
						useMangledNames = Util.StrToBool(_reader.Value, false);
				}
				while (_reader.MoveToNextAttribute());
				// Returns from the attribute nodes to the element, so the following
				// ReadToNextElement and LocalName checks act on the element itself.
				_reader.MoveToElement();
			}
		}

		/// <summary>Reads attributes on "Answer" element</summary>
		private void ReadXmlAnswerAttributes(out string name, out bool isDontSave, out bool isUserExtendable)
		{
			// These defaults hold when an attribute is absent. For example, a missing
			// userExtendible leaves isUserExtendable true. A missing name leaves it null, and that
			// null is passed to Util.JSToHDVarName and to the Answer constructor.
			name = null;
			isDontSave = false;
			isUserExtendable = true;

			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					if (string.IsNullOrEmpty(_reader.Prefix))
					{
						// isDontSave becomes true only when save is exactly "false". A value such
						// as "False" or "0" leaves it false.
						if (_reader.LocalName == "name")
							name = _reader.Value;
						else if (_reader.LocalName == "save")
							isDontSave = (_reader.Value == "false");
						else if (_reader.LocalName == "userExtendible")
							isUserExtendable = Util.StrToBool(_reader.Value, false);
					}
				}
				while (_reader.MoveToNextAttribute());
				// Restores the reader to the Answer element before ReadXmlAnswer moves on to its
				// child value element.
				_reader.MoveToElement();
			}
		}

		private void ReadXmlValueAttributes(out bool unans, out bool userModifiable)
		{
			// These defaults apply to every value element read by ReadXmlValue, including nested
			// repeat entries and database columns.
			unans = false;
			userModifiable = true;

			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					if (string.IsNullOrEmpty(_reader.Prefix))
					{
						if (_reader.LocalName == "unans")
							unans = Util.StrToBool(_reader.Value, false);
						else if (_reader.LocalName == "userModifiable")
							userModifiable = Util.StrToBool(_reader.Value, false);
					}
				}
				while (_reader.MoveToNextAttribute());
				_reader.MoveToElement();
			}
		}

		private void ReadXmlClauseSelAttributes(out string title, out string filename, out string description)
		{
			// Missing attributes become empty strings rather than null. This keeps the appended
			// clause string well formed, with three fields per selection.
			title = filename = description = string.Empty;

			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					if (string.IsNullOrEmpty(_reader.Prefix))
					{
						if (_reader.LocalName == "title")
							title = Util.EnforceCRLF(_reader.Value);
						else if (_reader.LocalName == "fileName")
							filename = _reader.Value;
						else if (_reader.LocalName == "description")
							description = Util.EnforceCRLF(_reader.Value);
					}
				}
				while (_reader.MoveToNextAttribute());
				_reader.MoveToElement();
			}
		}

		private void ReadXmlDataBaseColumnAttributes(out string name)
		{
			// A column without a name attribute is read with an empty name, and it is still
			// appended if it produces a value.
			name = string.Empty;

			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					if (string.IsNullOrEmpty(_reader.Prefix) && _reader.LocalName == "name")
						name = _reader.Value;
				}
				while (_reader.MoveToNextAttribute());
				_reader.MoveToElement();
			}
		}

		private void ReadXmlDocTextAttributes(out string fmt)
		{
			// An empty fmt matches neither the "rtf" nor the "docx" prefix test, so the document
			// text is read as FileType.UnknownFileType.
			fmt = string.Empty;

			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					if (string.IsNullOrEmpty(_reader.Prefix) && _reader.LocalName == "fmt")
						fmt = _reader.Value;
				}
				while (_reader.MoveToNextAttribute());
				_reader.MoveToElement();
			}
		}

		/// <summary>
		/// A failure on the very first Read is reported as an unknown file format. Failures after
		/// that surface from ReadXmlFragment as an unknown XML format instead.
		/// </summary>
		private void ReadXml(AnswerCollection collection)
		{
			try
			{
				// Moves the reader out of its Initial state so ReadState becomes Interactive.
				// Without this, the loop in ReadXmlFragment would never start.
				_reader.Read();
			}
			catch
			{
				throw new AnswerXmlSerializationException(Properties.Resources.ANX_UNKNOWN_FILE_FORMAT);
			}
			ReadXmlFragment(collection);
		}

		/// <summary>
		/// Async twin of ReadXml, with the same first-read error translation.
		/// </summary>
		private async Task ReadXmlAsync(AnswerCollection collection)
		{
			try
			{
				await _reader.ReadAsync().ConfigureAwait(false);
			}
			catch
			{
				throw new AnswerXmlSerializationException(Properties.Resources.ANX_UNKNOWN_FILE_FORMAT);
			}
			await ReadXmlFragmentAsync(collection).ConfigureAwait(false);
		}

		private void ReadXmlFragment(AnswerCollection collection)
		{
			bool ok = false;

			// The collection is cleared before parsing starts. If a format exception is thrown
			// later, the collection holds only the answers inserted before the failure.
			collection.Reset();

			// The loop stops once ok is set or the reader leaves the Interactive state. End of
			// input without reaching a finished AnswerSet therefore falls through to the exception
			// below.
			while (!ok && _reader.ReadState == ReadState.Interactive)
			{
				switch (_reader.NodeType)
				{
					case XmlNodeType.Element:
						// Only an AnswerSet with no namespace and no prefix is recognised. Any
						// other element is stepped over one node at a time with Read rather than
						// Skip, so an AnswerSet nested inside some wrapper element is still found.
						if (_reader.NamespaceURI == "" && _reader.Prefix == "" && _reader.LocalName == "AnswerSet") // <AnswerSet>
						{
							// attributes on the <AnswerSet> element:
							ReadAnswerSetAttributes(collection, out bool useMangledNames);
							// move to next element (hopefully <Answer>)
							ReadToNextElement();
							// At end of input NodeType is None. This happens for a self-closing
							// root AnswerSet, which counts as a successful, empty load.
							if (_reader.NodeType == XmlNodeType.None)
							{
								// there are no <Answer> elements, so we're done
								ok = true;
							}
							else
							{
								// read <Answer> elements until we get to the end of the <AnswerSet> element
								while (_reader.NodeType == XmlNodeType.Element && _reader.ReadState == ReadState.Interactive && _reader.Prefix == "" && _reader.LocalName == "Answer") // <Answer>
								{
									// Each call consumes one whole Answer element and leaves the
									// reader on the next sibling or on </AnswerSet>. The loop
									// stops at the first node that is not an Answer element.
									ReadXmlAnswer(collection, useMangledNames);
								}

								// If something other than </AnswerSet> stopped the loop, ok stays
								// false and the outer loop resumes from that node. Any later
								// Answer elements are then passed over node by node without being
								// loaded, until the </AnswerSet> case below sets ok.
								if (_reader.NodeType == XmlNodeType.EndElement && _reader.NamespaceURI == "" && _reader.Prefix == "" && _reader.LocalName == "AnswerSet")
								{
									// we're at the end of the answer set
									ok = true;
								}
							}
						}
						else
							_reader.Read();
						break;

					// This case is reached after a non-Answer child interrupted the Answer loop,
					// or when an AnswerSet is entered with no Answer loop having run.
					case XmlNodeType.EndElement:
						// </AnswerSet>
						if (_reader.NamespaceURI == "" && _reader.Prefix == "" && _reader.LocalName == "AnswerSet")
							ok = true;
						_reader.Read();
						break;

					default:
						_reader.Read();
						break;
				}
			}

			if (!ok)
				throw new AnswerXmlSerializationException(Properties.Resources.ANX_UNKNOWN_XML_FORMAT);
		}


		/// <summary>
		/// Async mirror of ReadXmlFragment, with the same reset, loop and success rules.
		/// </summary>
		private async Task ReadXmlFragmentAsync(AnswerCollection collection)
		{
			bool ok = false;

			collection.Reset();

			while (!ok && _reader.ReadState == ReadState.Interactive)
			{
				switch (_reader.NodeType)
				{
					case XmlNodeType.Element:
						if (_reader.NamespaceURI == "" && _reader.Prefix == "" && _reader.LocalName == "AnswerSet") // <AnswerSet>
						{
							// attributes on the <AnswerSet> element:
							ReadAnswerSetAttributes(collection, out bool useMangledNames);
							// move to next element (hopefully <Answer>)
							await ReadToNextElementAsync();
							// The same end-of-input test as the sync path; a self-closing root
							// AnswerSet loads as empty.
							if (_reader.NodeType == XmlNodeType.None)
							{
								// there are no <Answer> elements, so we're done
								ok = true;
							}
							else
							{
								// read <Answer> elements until we get to the end of the <AnswerSet> element
								while (_reader.NodeType == XmlNodeType.Element && _reader.ReadState == ReadState.Interactive && _reader.Prefix == "" && _reader.LocalName == "Answer") // <Answer>
								{
									await ReadXmlAnswerAsync(collection, useMangledNames);
								}

								if (_reader.NodeType == XmlNodeType.EndElement && _reader.NamespaceURI == "" && _reader.Prefix == "" && _reader.LocalName == "AnswerSet")
								{
									// we're at the end of the answer set
									ok = true;
								}
							}
						}
						else
							await _reader.ReadAsync();
						break;

					case XmlNodeType.EndElement:
						// </AnswerSet>
						if (_reader.NamespaceURI == "" && _reader.Prefix == "" && _reader.LocalName == "AnswerSet")
							ok = true;
						await _reader.ReadAsync();
						break;

					default:
						await _reader.ReadAsync();
						break;
				}
			}

			if (!ok)
				throw new AnswerXmlSerializationException(Properties.Resources.ANX_UNKNOWN_XML_FORMAT);
		}



		/// <summary>
		/// Reads one Answer element: its attributes, its single value child and its end tag. It
		/// inserts an Answer only when a value and a defined type came back.
		/// </summary>
		private void ReadXmlAnswer(AnswerCollection collection, bool useMangledNames)
		{
			Value val = null;

			ReadXmlAnswerAttributes(out string name, out bool isDontSave, out bool isUserExtendable);

			// Name conversion happens before the name is passed to ReadXmlValue, so nested repeat
			// values are created under the converted name too.
			if (useMangledNames)
				// EvmeDex JavaScript methods (.Text, .Num, etc) can end up in variable names, so we have to convert them back to EvmeDex-acceptable values
				name = Util.JSToHDVarName(name);

			// Moves from the Answer element to its first child, which ReadXmlValue expects to be
			// the value element.
			ReadToNextElement();

			ValType ansType;
			val = ReadXmlValue(name, out ansType);
			// This only consumes </Answer> if the reader is actually on it. Otherwise it does
			// nothing and the reader stays put for the caller's loop test.
			ReadEndElement(prefix: "", localName: "Answer"); // </Answer>
			// An unknown value element that is not marked unans yields null, and a repeat with no
			// usable children leaves the type Undefined. In both cases nothing is inserted.
			if (val != null && ansType != ValType.Undefined)
			{
				Answer newAns = new Answer(name, ansType, val);

				if (isDontSave)
					newAns.SetDontSave();

				// Records whether the loaded value was a real answer: an UnansweredValue makes
				// this false.
				newAns.SetWasAnsweredOnLoad(val.Type() != ValType.Unanswered);

				newAns.IsUserExtendible = isUserExtendable;

				collection.Insert(newAns);
			}
		}

		/// <summary>
		/// The type is passed in a ValueRef because C# async methods cannot take out parameters.
		/// ReadXmlValueAsync fills it in.
		/// </summary>
		private async Task ReadXmlAnswerAsync(AnswerCollection collection, bool useMangledNames)
		{
			ValueRef<ValType> ansType = new ValueRef<ValType>();

			ReadXmlAnswerAttributes(out string name, out bool isDontSave, out bool isUserExtendable);

			if (useMangledNames)
				// EvmeDex JavaScript methods (.Text, .Num, etc) can end up in variable names, so we have to convert them back to EvmeDex-acceptable values
				name = Util.JSToHDVarName(name);

			await ReadToNextElementAsync();

			Value val = await ReadXmlValueAsync(name, ansType);
			await ReadEndElementAsync(prefix: "", localName: "Answer"); // </Answer>
			if (val != null && ansType.Value != ValType.Undefined)
			{
				Answer newAns = new Answer(name, ansType.Value, val);

				if (isDontSave)
					newAns.SetDontSave();

				newAns.SetWasAnsweredOnLoad(val.Type() != ValType.Unanswered);

				newAns.IsUserExtendible = isUserExtendable;

				collection.Insert(newAns);
			}
		}

		/// <summary>
		/// Splits a delimited selection string into a MultipleChoiceValue. Example:
		/// "A&lt;^&gt;B&lt;^&gt;" finds the first delimiter at 1 and adds "A". nStart becomes 4,
		/// the next delimiter is at 5, and "B" is added. nStart becomes 8, which equals the length,
		/// so nothing is left over.
		/// </summary>
		private static MultipleChoiceValue BuildMCValFromDelimStr(String szVarName, String szSels)
		{
			MultipleChoiceValue myMCVal;
			int nFirstBreak;

			// if delimiter is not found in the string, then we have
			// an MMC with only one selection in it
			if ((nFirstBreak = szSels.IndexOf(ANS_MMC_TOKEN)) < 0)
				myMCVal = new MultipleChoiceValue(szVarName, szSels);
			else
			{
				int nBreak, nStart = 0;

				myMCVal = new MultipleChoiceValue();

				// Each pass adds the text before the current delimiter and then searches again
				// just past it. Two adjacent delimiters therefore add an empty choice.
				while (nFirstBreak >= 0)
				{
					String szCurSel = szSels.Substring(nStart, nFirstBreak - nStart);
					myMCVal.AddChoice(szCurSel, false);
					nStart = nFirstBreak + ANS_MMC_TOKEN.Length;
					nBreak = szSels.IndexOf(ANS_MMC_TOKEN, nStart);
					nFirstBreak = nBreak;
				}

				// Text after the last delimiter is kept as a final choice. A string ending in a
				// delimiter, as ReadXmlValue produces, adds nothing here.
				if (nStart < szSels.Length)
				{
					String szCurSel = szSels.Substring(nStart);
					myMCVal.AddChoice(szCurSel, false);
				}
			}
			return myMCVal;
		}

		/// <summary>
		/// The inverse of BuildMCValFromDelimStr, except that no delimiter follows the last choice.
		/// For example, choices "A" and "B" give "A&lt;^&gt;B", and no choices give an empty
		/// string.
		/// </summary>
		private static void BuildDelimStrFromMCVal(MultipleChoiceValue pMCVal, out string szDst)
		{
			int nNumSels = pMCVal.GetNumChoices();
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < nNumSels; i++)
			{
				string szCurSel = pMCVal.GetChoice(i);
				sb.Append(szCurSel);
				if ((i + 1) < nNumSels)
					sb.Append(ANS_MMC_TOKEN);
			}

			szDst = sb.ToString();
		}

		/// <summary>
		/// Reads title, path and description triples, each field followed by the delimiter, into
		/// library entries. Example: "T&lt;^&gt;F&lt;^&gt;D&lt;^&gt;" gives one entry with title T,
		/// path F and description D. A string with no delimiter yields an empty ClauseLibValue.
		/// </summary>
		private static ClauseLibValue BuildCLValFromDelimStr(String szCLFilename, String szSels)
		{
			String sz;
			ClauseLibValue myCLVal = new ClauseLibValue();
			int nNextTok = szSels.IndexOf(ANS_MMC_TOKEN);

			int nPos = 0;
			while (nNextTok >= 0)
			{
				LibEntry pLE = new LibTemplate();

				sz = szSels.Substring(nPos, nNextTok - nPos);
				pLE.SetTitle(sz);

				nPos = nNextTok + ANS_MMC_TOKEN.Length;
				// If a triple is cut short, the loop breaks before the Append below. The partial
				// entry is dropped, and so is anything after it.
				if ((nNextTok = szSels.IndexOf(ANS_MMC_TOKEN, nPos)) < 0)
					break;

				sz = szSels.Substring(nPos, nNextTok - nPos);
				pLE.SetPathname(sz);

				nPos = nNextTok + ANS_MMC_TOKEN.Length;
				if ((nNextTok = szSels.IndexOf(ANS_MMC_TOKEN, nPos)) < 0)
					break;

				sz = szSels.Substring(nPos, nNextTok - nPos);
				pLE.SetDescription(sz);

				nPos = nNextTok + ANS_MMC_TOKEN.Length;
				nNextTok = szSels.IndexOf(ANS_MMC_TOKEN, nPos);

				// An entry is added only after all three fields were found. The next delimiter
				// search has already run, so the loop continues with the following triple.
				myCLVal.GetFolder().Append(pLE);
				pLE = null;
			}

			return myCLVal;
		}

		/// <summary>
		/// bUnans wins over type: an unanswered value is created whatever the type. Types with no
		/// branch here, such as DMY and Unanswered, return null.
		/// </summary>
		private static Value CreateValue(String szName, ValType type, String szValue, bool bUnans, bool bUserModifiable, FileType docTextFileType = FileType.UnknownFileType)
		{
			Value pVal = null;

			if (bUnans)
				pVal = new UnansweredValue();
			else
			{
				switch (type)
				{
					case ValType.DMY:
						break;
					case ValType.Text:
						pVal = new TextValue(szValue);
						break;
					case ValType.Date:
						pVal = new DateValue(szValue);
						break;
					case ValType.Number:
						pVal = new NumberValue(szValue);
						break;
					case ValType.TrueFalse:
						pVal = new TrueFalseValue(szValue);
						break;
					case ValType.MultipleChoice:
						pVal = BuildMCValFromDelimStr(szName, szValue);
						break;
					case ValType.ClauseLibrary:
						pVal = BuildCLValFromDelimStr(szName, szValue);
						break;
					case ValType.DocText:
						{
							string szFileType = string.Empty;
							int nStartRtfText = 0;

							// A leading bracketed tag is split off. For "[docx]abc", end stops at
							// 5, szFileType becomes "docx" and nStartRtfText becomes 6. If there
							// is no closing bracket, both stay at their defaults.
							if ((szValue.Length > 0) && (szValue[0] == '['))
							{
								int end = 1;
								for (; end < szValue.Length && szValue[end] != ']'; end++)
									;

								if (end < szValue.Length && szValue[end] == ']')
								{
									nStartRtfText = end + 1;
									szFileType = szValue.Substring(1, end - 1);
								}
							}

							// Applies only when the fmt attribute said docx but the text does not
							// start with an RTF header. The type then follows the bracket tag
							// alone, and anything other than "docx" falls back to unknown.
							if (docTextFileType == FileType.MSWordDocumentX && !szValue.StartsWith(@"{\rtf1"))
							{
								// Some Native 2009 answer files contain DOCX Rich Text "Base64" encoded in the regular
								// non-Base64 encoded .AnsTxt format as opposed to the Base64 encoded .AnsB64 format
								docTextFileType = FileType.UnknownFileType;
								if (szFileType == "docx")
									docTextFileType = FileType.MSWordDocumentX;
							}

							DocTextValue pDocVal = null;
							if (docTextFileType == FileType.MSWordDocumentX)
							{
								// Only the text after the bracket tag is Base64-decoded and then
								// decompressed. Invalid Base64 makes Convert.FromBase64String
								// throw a FormatException, which is not caught here.
								byte[] compressedBytes = Convert.FromBase64String(szValue.Substring(nStartRtfText));
								byte[] bytes = Answer2009XmlDefs.Uncompress(compressedBytes);
								pDocVal = new DocTextValue(bytes, bytes.Length, docTextFileType);
							}
							else
							{
								// In this branch the whole string, including any bracket tag, is
								// converted to bytes; the tag is only recorded separately below.
								byte[] bytes = Util.WideToAnsi(szValue);
								pDocVal = new DocTextValue(bytes, bytes.Length, docTextFileType);
							}

							pDocVal.SetFileTypeStr(szFileType);
							pVal = pDocVal;
							break;
						}
					default:
						break;
				}
			}

			if (pVal != null)
				pVal.IsUserModifiable = bUserModifiable;

			return pVal;
		}

		/// <summary>
		/// Dispatches on the current element's local name. The reader must be on the value element
		/// itself, because its attributes are read first. It returns the Value or null, reports the
		/// answer type through ansType, and leaves the reader on the next Element or EndElement.
		/// </summary>
		private Value ReadXmlValue(string szName, out ValType ansType)
		{
			String szValue;
			Value pVal = null;
			FileType docTextFileType = FileType.UnknownFileType;

			ansType = ValType.Undefined;

			ReadXmlValueAttributes(out bool unans, out bool userModifiable);
			if (_reader.LocalName == "TextValue") // <TextValue>
			{
				szValue = Util.EnforceCRLF(ReadElementContent());
				ansType = ValType.Text;
				pVal = CreateValue(szName, ansType, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "NumValue") // <NumValue>
			{
				szValue = ReadElementContent();
				ansType = ValType.Number;
				pVal = CreateValue(szName, ansType, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "DateValue") // <DateValue>
			{
				szValue = ReadElementContent();
				ansType = ValType.Date;
				pVal = CreateValue(szName, ansType, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "TFValue") // <TFValue>
			{
				szValue = ReadElementContent();
				ansType = ValType.TrueFalse;
				pVal = CreateValue(szName, ansType, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "MCValue") // <MCValue>
			{
				StringBuilder sb = new StringBuilder();
				ReadToNextElement();
				// ReadElementContent advances to the following element, so the loop ends at
				// </MCValue> or at the first non-SelValue child. For example, SelValues A and B
				// build "A<^>B<^>".
				while (_reader.LocalName == "SelValue") // <SelValue>
				{
					szValue = ReadElementContent();
					sb.Append(szValue);
					sb.Append(ANS_MMC_TOKEN);
				}
				ReadEndElement(prefix: "", localName: "MCValue"); // </MCValue>

				szValue = sb.ToString();
				ansType = ValType.MultipleChoice;
				pVal = CreateValue(szName, ansType, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "ClauseLibValue") // <ClauseLibValue>
			{
				StringBuilder sb = new StringBuilder();
				ReadToNextElement();
				// Clause data comes from the attributes. The element content is read only to
				// advance the reader, and its text is replaced after the loop.
				while (_reader.LocalName == "ClauseSelValue") // <ClauseSelValue>
				{
					string szTitle, szFileName, szDesc;

					ReadXmlClauseSelAttributes(out szTitle, out szFileName, out szDesc);

					sb.Append(szTitle);
					sb.Append(CLAUSE_SEL_DELIM);
					sb.Append(szFileName);
					sb.Append(CLAUSE_SEL_DELIM);
					sb.Append(szDesc);
					sb.Append(CLAUSE_SEL_DELIM);
					szValue = ReadElementContent();
				}
				ReadEndElement(prefix: "", localName: "ClauseLibValue"); // </ClauseLibValue>

				szValue = sb.ToString();
				ansType = ValType.ClauseLibrary;
				pVal = CreateValue(szName, ansType, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "DBValue") // <DBValue>
			{
				DatabaseValue pDBVal = new DatabaseValue();
				ReadToNextElement();
				// Each column holds its own value element, read recursively under the column name.
				// Columns are always read through to the end, even when unans discards them, so
				// the reader stays in position.
				while (_reader.LocalName == "DBColumn") // <DBColumn>
				{
					String szColName;
					Value pColVal;

					ReadXmlDataBaseColumnAttributes(out szColName);

					ReadToNextElement();

					ValType colType;
					pColVal = ReadXmlValue(szColName, out colType);
					if (pColVal != null)
						pDBVal.AppendCol(szColName, pColVal);

					ReadEndElement(prefix: "", localName: "DBColumn"); // </DBColumn>
				}
				ReadEndElement(prefix: "", localName: "DBValue"); // </DBValue>

				if (unans)
					pVal = new UnansweredValue();
				else
					pVal = pDBVal;

				ansType = ValType.ClauseLibrary;
			}
			else if (_reader.LocalName == "RptValue") // <RptValue>
			{
				RepeatValue pRepVal = new RepeatValue();

				if (!_reader.IsEmptyElement)
				{
					ReadToNextElement();
					// Reads child value elements until the reader reaches a non-element, normally
					// </RptValue>. The answer type is taken from the first non-null child whose
					// type is not Repeat. For example, NumValue, NumValue gives Number, while a
					// repeat with only nested repeats stays Undefined.
					while (_reader.NodeType == XmlNodeType.Element && _reader.ReadState == ReadState.Interactive)
					{
						ValType newAnsType;

						pVal = ReadXmlValue(szName, out newAnsType);
						if (pVal != null)
						{
							pRepVal.Add(pVal);

							if (ansType == ValType.Undefined && newAnsType != ValType.Repeat)
								ansType = newAnsType;
						}
					}
					ReadEndElement(prefix: "", localName: "RptValue"); // </RptValue>
				}
				else
					ReadToNextElement();

				// pVal was reused for the children above and is replaced here by the collected
				// repeat value.
				pVal = pRepVal;
			}
			else if (_reader.LocalName == "DocTextValue") // <DocTextValue>
			{
				string filetype;
				ReadXmlDocTextAttributes(out filetype);
				// Prefix matches, so any fmt beginning with "rtf" or "docx" is accepted;
				// everything else stays unknown.
				if (filetype.StartsWith("rtf"))
					docTextFileType = FileType.RichTextDocument;
				else if (filetype.StartsWith("docx"))
					docTextFileType = FileType.MSWordDocumentX;

				szValue = Util.EnforceCRLF(ReadElementContent());
				ansType = ValType.DocText;
				pVal = CreateValue(szName, ansType, szValue, unans, userModifiable, docTextFileType);
			}
			else
			{
				/* Unknown XML element */
				szValue = ReadElementContent();
				// Unanswered has no branch in CreateValue, so this yields null unless unans is
				// set. The content is still consumed so the reader moves on.
				pVal = CreateValue(szName, ValType.Unanswered, szValue, unans, userModifiable);
			}

			// This repeats the flag for values built by CreateValue and also sets it on database,
			// repeat and unanswered database values, which CreateValue never sees.
			if (pVal != null)
				pVal.IsUserModifiable = userModifiable;

			return pVal;
		}

		/// <summary>
		/// Async twin of ReadXmlValue. ansType is a ValueRef in place of an out parameter, and it
		/// is reset to Undefined on entry.
		/// </summary>
		private async Task<Value> ReadXmlValueAsync(string szName, ValueRef<ValType> ansType)
		{
			FileType docTextFileType = FileType.UnknownFileType;

			ansType.Value = ValType.Undefined;

			ReadXmlValueAttributes(out bool unans, out bool userModifiable);
			Value pVal;
			string szValue;
			if (_reader.LocalName == "TextValue") // <TextValue>
			{
				szValue = Util.EnforceCRLF(await ReadElementContentAsync());
				ansType.Value = ValType.Text;
				pVal = CreateValue(szName, ansType.Value, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "NumValue") // <NumValue>
			{
				szValue = await ReadElementContentAsync();
				ansType.Value = ValType.Number;
				pVal = CreateValue(szName, ansType.Value, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "DateValue") // <DateValue>
			{
				szValue = await ReadElementContentAsync();
				ansType.Value = ValType.Date;
				pVal = CreateValue(szName, ansType.Value, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "TFValue") // <TFValue>
			{
				szValue = await ReadElementContentAsync();
				ansType.Value = ValType.TrueFalse;
				pVal = CreateValue(szName, ansType.Value, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "MCValue") // <MCValue>
			{
				StringBuilder sb = new StringBuilder();
				await ReadToNextElementAsync();
				while (_reader.LocalName == "SelValue") // <SelValue>
				{
					szValue = await ReadElementContentAsync();
					sb.Append(szValue);
					sb.Append(ANS_MMC_TOKEN);
				}
				await ReadEndElementAsync(prefix: "", localName: "MCValue"); // </MCValue>

				szValue = sb.ToString();
				ansType.Value = ValType.MultipleChoice;
				pVal = CreateValue(szName, ansType.Value, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "ClauseLibValue") // <ClauseLibValue>
			{
				StringBuilder sb = new StringBuilder();
				await ReadToNextElementAsync();
				while (_reader.LocalName == "ClauseSelValue") // <ClauseSelValue>
				{
					ReadXmlClauseSelAttributes(out string szTitle, out string szFileName, out string szDesc);

					sb.Append(szTitle);
					sb.Append(CLAUSE_SEL_DELIM);
					sb.Append(szFileName);
					sb.Append(CLAUSE_SEL_DELIM);
					sb.Append(szDesc);
					sb.Append(CLAUSE_SEL_DELIM);
					szValue = await ReadElementContentAsync();
				}
				await ReadEndElementAsync(prefix: "", localName: "ClauseLibValue"); // </ClauseLibValue>

				szValue = sb.ToString();
				ansType.Value = ValType.ClauseLibrary;
				pVal = CreateValue(szName, ansType.Value, szValue, unans, userModifiable);
			}
			else if (_reader.LocalName == "DBValue") // <DBValue>
			{
				DatabaseValue pDBVal = new DatabaseValue();

				// One ValueRef is shared by all columns. Each recursive call resets it on entry,
				// so a value left from an earlier column does not carry over.
				ValueRef<ValType> columnType = new ValueRef<ValType>();

				await ReadToNextElementAsync();
				while (_reader.LocalName == "DBColumn") // <DBColumn>
				{
					ReadXmlDataBaseColumnAttributes(out string szColName);

					await ReadToNextElementAsync();

					Value pColVal = await ReadXmlValueAsync(szColName, columnType);
					if (pColVal != null)
						pDBVal.AppendCol(szColName, pColVal);

					await ReadEndElementAsync(prefix: "", localName: "DBColumn"); // </DBColumn>
				}
				await ReadEndElementAsync(prefix: "", localName: "DBValue"); // </DBValue>

				if (unans)
					pVal = new UnansweredValue();
				else
					pVal = pDBVal;

				ansType.Value = ValType.ClauseLibrary;
			}
			else if (_reader.LocalName == "RptValue") // <RptValue>
			{
				// Shared across entries in the same way; each recursive call resets it to
				// Undefined before setting the child's type.
				ValueRef<ValType> columnType = new ValueRef<ValType>();
				RepeatValue pRepVal = new RepeatValue();

				if (!_reader.IsEmptyElement)
				{
					await ReadToNextElementAsync();
					while (_reader.NodeType == XmlNodeType.Element && _reader.ReadState == ReadState.Interactive)
					{
						pVal = await ReadXmlValueAsync(szName, columnType);
						if (pVal != null)
						{
							pRepVal.Add(pVal);

							if (ansType.Value == ValType.Undefined && columnType.Value != ValType.Repeat)
								ansType.Value = columnType.Value;
						}
					}
					await ReadEndElementAsync(prefix: "", localName: "RptValue"); // </RptValue>
				}
				else
					await ReadToNextElementAsync();

				pVal = pRepVal;
			}
			else if (_reader.LocalName == "DocTextValue") // <DocTextValue>
			{
				ReadXmlDocTextAttributes(out string filetype);
				if (filetype.StartsWith("rtf"))
					docTextFileType = FileType.RichTextDocument;
				else if (filetype.StartsWith("docx"))
					docTextFileType = FileType.MSWordDocumentX;

				szValue = Util.EnforceCRLF(await ReadElementContentAsync());
				ansType.Value = ValType.DocText;
				pVal = CreateValue(szName, ansType.Value, szValue, unans, userModifiable, docTextFileType);
			}
			else
			{
				/* Unknown XML element */
				szValue = await ReadElementContentAsync();
				pVal = CreateValue(szName, ValType.Unanswered, szValue, unans, userModifiable);
			}

			if (pVal != null)
				pVal.IsUserModifiable = userModifiable;

			return pVal;
		}

		/// <summary>
		/// The do-while always advances at least once, so calling it on an element moves past that
		/// element's start tag. It stops on the next Element or EndElement, or when reading leaves
		/// the Interactive state.
		/// </summary>
		private void ReadToNextElement()
		{
			do
			{
				_reader.Read();
			}
			while (_reader.ReadState == ReadState.Interactive && (_reader.NodeType != XmlNodeType.Element && _reader.NodeType != XmlNodeType.EndElement));
		}

		/// <summary>
		/// Async form of ReadToNextElement with the same at-least-one-step rule.
		/// </summary>
		private async Task ReadToNextElementAsync()
		{
			do
			{
				await _reader.ReadAsync();
			}
			while (_reader.ReadState == ReadState.Interactive && (_reader.NodeType != XmlNodeType.Element && _reader.NodeType != XmlNodeType.EndElement));
		}

		/// <summary>Read the string value of the element and move to the next</summary>
		private string ReadElementContent()
		{
			string ret;

			// A self-closing element has no content to read, so the code just steps to the next
			// element. Otherwise ReadElementContentAsString consumes the start tag, the text and
			// the end tag. A child element inside the content makes that call throw.
			if (!_reader.IsEmptyElement)
			{
				ret = _reader.ReadElementContentAsString();
				// goto the next element
				while (_reader.ReadState == ReadState.Interactive && _reader.NodeType != XmlNodeType.Element && _reader.NodeType != XmlNodeType.EndElement)
					_reader.Read();
			}
			else
			{
				ret = string.Empty;
				ReadToNextElement();
			}
			return ret;
		}

		/// <summary>
		/// Async mirror of ReadElementContent, with the same empty-element branch and the same
		/// final position.
		/// </summary>
		private async Task<string> ReadElementContentAsync()
		{
			string ret;

			if (!_reader.IsEmptyElement)
			{
				ret = await _reader.ReadElementContentAsStringAsync();
				// goto the next element
				while (_reader.ReadState == ReadState.Interactive && _reader.NodeType != XmlNodeType.Element && _reader.NodeType != XmlNodeType.EndElement)
					await _reader.ReadAsync();
			}
			else
			{
				ret = string.Empty;
				await ReadToNextElementAsync();
			}
			return ret;
		}

		/// <summary>
		/// ReadInnerXml returns the markup between the tags and moves past the end tag. The loop
		/// then skips whitespace and comments up to the next Element or EndElement.
		/// </summary>
		private string ReadUnknownElementContent()
		{
			string ret = _reader.ReadInnerXml();

			// goto the next element
			while (_reader.ReadState == ReadState.Interactive && (_reader.NodeType != XmlNodeType.Element && _reader.NodeType != XmlNodeType.EndElement))
				_reader.Read();

			return ret;
		}

		private async Task<string> ReadUnknownElementContentAsync()
		{
			string ret = await _reader.ReadInnerXmlAsync();

			// goto the next element
			while (_reader.ReadState == ReadState.Interactive && (_reader.NodeType != XmlNodeType.Element && _reader.NodeType != XmlNodeType.EndElement))
				await _reader.ReadAsync();

			return ret;
		}

		/// <summary>
		/// Like ReadUnknownElementContent, but ReadOuterXml includes the element's own start and
		/// end tags in the returned markup.
		/// </summary>
		private string ReadUnknownElement()
		{
			string ret = _reader.ReadOuterXml();

			// goto the next element
			while (_reader.ReadState == ReadState.Interactive && (_reader.NodeType != XmlNodeType.Element && _reader.NodeType != XmlNodeType.EndElement))
				_reader.Read();

			return ret;
		}

		private async Task<string> ReadUnknownElementAsync()
		{
			string ret = await _reader.ReadOuterXmlAsync();

			// goto the next element
			while (_reader.ReadState == ReadState.Interactive && (_reader.NodeType != XmlNodeType.Element && _reader.NodeType != XmlNodeType.EndElement))
				await _reader.ReadAsync();

			return ret;
		}

		/// <summary>
		/// After Skip, the loop returns as soon as it meets an EndElement, otherwise it stops at
		/// the next Element. Either way the reader ends on an Element or EndElement.
		/// </summary>
		private void SkipElementContent()
		{
			if (!_reader.IsEmptyElement)
			{
				_reader.Skip();
				// goto the next element				
				while (_reader.ReadState == ReadState.Interactive && _reader.NodeType != XmlNodeType.Element)
				{
					if (_reader.NodeType == XmlNodeType.EndElement)
						return;
					_reader.Read();
				}
			}
			else
				ReadToNextElement();
		}

		private async Task SkipElementContentAsync()
		{
			if (!_reader.IsEmptyElement)
			{
				await _reader.SkipAsync();
				// goto the next element
				while (_reader.ReadState == ReadState.Interactive && _reader.NodeType != XmlNodeType.Element && _reader.NodeType != XmlNodeType.EndElement)
					await _reader.ReadAsync();
			}
			else
				await ReadToNextElementAsync();
		}

		/// <summary>
		/// Consumes the named end tag only if the reader is exactly on it. In every other case it
		/// does nothing, so callers can call it unconditionally.
		/// </summary>
		private void ReadEndElement(string prefix, string localName)
		{
			if (_reader.NodeType == XmlNodeType.EndElement && _reader.ReadState == ReadState.Interactive && _reader.Prefix == prefix && _reader.LocalName == localName)
			{
				/* Move to the next element */
				_reader.ReadEndElement();
				while (_reader.ReadState == ReadState.Interactive && (_reader.NodeType != XmlNodeType.Element && _reader.NodeType != XmlNodeType.EndElement))
					_reader.Read();
			}
		}

		/// <summary>
		/// MoveToContentAsync leaves an EndElement where it is, so the check passes on the matched
		/// end tag. ReadAsync then steps past it, and the loop advances to the next Element or
		/// EndElement.
		/// </summary>
		private async Task ReadEndElementAsync(string prefix, string localName)
		{
			if (_reader.NodeType == XmlNodeType.EndElement && _reader.ReadState == ReadState.Interactive && _reader.Prefix == prefix && _reader.LocalName == localName)
			{
				/* Move to the next element */
				if (await _reader.MoveToContentAsync() != XmlNodeType.EndElement)
				{
					throw new InvalidOperationException();
				}
				await _reader.ReadAsync();
				while (_reader.ReadState == ReadState.Interactive && (_reader.NodeType != XmlNodeType.Element && _reader.NodeType != XmlNodeType.EndElement))
					await _reader.ReadAsync();
			}
		}
		#endregion
	}
}

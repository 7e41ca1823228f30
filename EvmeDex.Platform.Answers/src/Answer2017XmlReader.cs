/*
 * Turns an XmlReader positioned on an answerSet element into an AnswerCollection of typed answers.
 * A private instance holds the reader and the target collection, so every helper advances the same
 * cursor. The set's title and version are copied onto the collection, then each child element is
 * dispatched by local name to a reader for its value kind, with "repeat" elements nesting values
 * recursively. Each helper is entered on an element's start tag and moves the reader past that
 * element before returning, which the calling loops depend on to find the next node.
 */
using EvmeDex.Platform.Answers.Properties;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Xml;

namespace EvmeDex.Platform.Answers
{
	public class Answer2017XmlReader
	{
		/// <summary>
		/// Creates a new collection, fills it from the reader and returns it; if the reader is not
		/// on an answerSet in the expected namespace, the returned collection is empty.
		/// </summary>
		public static AnswerCollection ReadXmlDocument(XmlReader reader)
		{
			var collection = new AnswerCollection();
			new Answer2017XmlReader(reader, collection).ReadXmlDocument();
			return collection;
		}

		/// <summary>
		/// Adds answers to an existing collection without moving to content first, so the reader
		/// must already be on the answerSet start tag.
		/// </summary>
		internal static void ReadXmlFragment(XmlReader reader, AnswerCollection collection)
		{
			new Answer2017XmlReader(reader, collection).ReadXmlFragment();
		}

		/// <summary>
		/// Answer-level attributes; ReadAnswerAttributes starts them as an empty name, save on and
		/// user-extendible on, so a missing attribute keeps those values.
		/// </summary>
		private struct AnswerAttributes
		{
			public string _name;
			public bool _save;
			public bool _isUserExtendible;
		}
		/// <summary>
		/// Value-level attributes; ReadValueAttributes starts them as modifiable and not nil.
		/// </summary>
		private class ValueAttributes
		{
			public bool _isUserModifiable;
			public bool _isNil;
		}
		/// <summary>
		/// Record field attributes, adding the field name to the value attributes.
		/// </summary>
		private class EntryAttributes:ValueAttributes
		{
			public string _name;
		}

		private readonly XmlReader _reader;
		private readonly AnswerCollection _collection;

		private Answer2017XmlReader(XmlReader reader, AnswerCollection collection)
		{
			_reader = reader;
			_collection = collection;
		}

		/// <summary>
		/// MoveToContent skips a declaration, whitespace and comments so the root element becomes
		/// the current node before the answerSet test.
		/// </summary>
		private void ReadXmlDocument()
		{
			_reader.MoveToContent();
			ReadXmlFragment();
		}

		private void ReadXmlFragment()
		{
			// All four checks must hold or nothing is read; a root with another name or namespace
			// leaves the collection unchanged and throws nothing.
			if (_reader.ReadState == ReadState.Interactive
				&& _reader.NodeType == XmlNodeType.Element
				&& _reader.LocalName == "answerSet"
				&& _reader.NamespaceURI == "http://www.evmedex.com/schemas/answer_set/2017")
			{
				ReadAnswerSetAttributes();
				// An empty <answerSet/> has no end tag, so the loop is skipped rather than reading
				// past the set.
				if (!_reader.IsEmptyElement)
				{
					while (_reader.Read())
					{
						// The end tag is matched by local name only, which stops the loop at this
						// set's closing tag.
						if (_reader.NodeType == XmlNodeType.EndElement &&
							_reader.LocalName == "answerSet")
						{
							break;
						}
						if (_reader.NodeType == XmlNodeType.Element)
						{
							var answer = ReadXmlAnswer();
							// An answer element with no value child yields null and is not
							// inserted.
							if (answer != null)
							{
								_collection.Insert(answer);
							}
						}
					}
				}
			}
		}

		private void ReadAnswerSetAttributes()
		{
			// Attributes other than title and version are ignored; MoveToElement returns the
			// cursor to the start tag so IsEmptyElement is meaningful afterwards.
			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					if (_reader.LocalName == "title")
					{
						_collection.Title = _reader.Value.EnforceCRLF();
					}
					else if (_reader.LocalName == "version")
					{
						_collection.Version = _reader.Value;
					}
				} while (_reader.MoveToNextAttribute());
				_reader.MoveToElement();
			}
		}

		private Answer ReadXmlAnswer()
		{
			// Each answer kind pairs a ValType with a reader for its value element; list kinds
			// wrap the scalar reader in ReadXmlListValues with a factory that builds the matching
			// list value.
			switch (_reader.LocalName)
			{
				case "textAnswer":
					return ReadXmlAnswer("textAnswer", ValType.Text,
						ReadXmlTextValue);
				case "textListAnswer":
					return ReadXmlAnswer("textListAnswer", ValType.TextList,
						() => ReadXmlListValues("values",
														   ReadXmlTextValue, values => new TextListValue(values)));
				case "numberAnswer":
					return ReadXmlAnswer("numberAnswer", ValType.Number,
						ReadXmlNumberValue);
				case "numberListAnswer":
					return ReadXmlAnswer("numberListAnswer", ValType.NumberList,
						() => ReadXmlListValues("values",
														   ReadXmlNumberValue, values => new NumberListValue(values)));
				case "dateAnswer":
					return ReadXmlAnswer("dateAnswer", ValType.Date,
						ReadXmlDateValue);
				case "dateListAnswer":
					return ReadXmlAnswer("dateListAnswer", ValType.DateList,
						() => ReadXmlListValues("values",
														   ReadXmlDateValue, values => new DateListValue(values)));
				case "trueFalseAnswer":
					return ReadXmlAnswer("trueFalseAnswer", ValType.TrueFalse,
						ReadXmlTrueFalseValue);
				case "trueFalseListAnswer":
					return ReadXmlAnswer("trueFalseListAnswer",
						ValType.TrueFalseList,
						() => ReadXmlListValues("values",
														   ReadXmlTrueFalseValue,
														   values => new TrueFalseListValue(values)));
				case "multipleChoiceAnswer":
					return ReadXmlMultipleChoiceAnswer();
				case "recordAnswer":
					return ReadXmlAnswer("recordAnswer", ValType.Record,
						ReadXmlRecordValue);
				case "recordListAnswer":
					return ReadXmlAnswer("recordListAnswer", ValType.RecordList,
						() => ReadXmlListValues("values",
														   ReadXmlRecordValue,
														   values => new RecordListValue(values)));
				case "imageAnswer":
					return ReadXmlAnswer("imageAnswer", ValType.Image,
						ReadXmlImageValue);
				// Any unrecognised child of answerSet stops the whole read with an exception.
				default:
					throw new AnswerXmlInvalidAnswerTypeException("Invalid node encountered at. " + _reader.LocalName +
							  " was not expected.");
			}
		}

		/// <summary>
		/// Reads one answer element given its tag, its type and a callback that consumes one value
		/// element.
		/// </summary>
		private Answer ReadXmlAnswer(string tag, ValType answerType, Func<Value> readXmlValue)
		{
			var attributes = ReadAnswerAttributes();
			Value value = null;
			if (!_reader.IsEmptyElement)
			{
				while (_reader.Read())
				{
					// When several value children appear, each later one replaces the earlier, so
					// the last wins.
					if (_reader.NodeType == XmlNodeType.Element)
					{
						value = readXmlValue();
					}
					// Checked after the value read in the same pass because the callback leaves
					// the reader on the next node, which may already be this answer's end tag; a
					// further Read would skip it.
					if (_reader.NodeType == XmlNodeType.EndElement
						&& _reader.LocalName == tag)
					{
						break;
					}
				}
			}
			if (value != null)
			{
				var answer = new Answer(attributes._name, answerType, value);
				if (!attributes._save)
				{
					answer.SetDontSave();
				}
				// Only a false attribute is applied; a true or absent attribute leaves the
				// answer's own setting.
				if (!attributes._isUserExtendible)
				{
					answer.IsUserExtendible = attributes._isUserExtendible;
				}
				return answer;
			}
			return null;
		}

		/// <summary>
		/// Handles a "value" element or a "repeat" of them; any other name throws.
		/// </summary>
		private Value ReadXmlTextValue()
		{
			if (_reader.LocalName == "value")
			{
				var attributes = ReadValueAttributes();
				string value = string.Empty;
				// ReadElementContentAsString returns an empty string for <value/> and moves past
				// the element, so empty text is a valid TextValue.
				value = _reader.ReadElementContentAsString();
				Value v;
				// A nil value still has its content consumed so the reader stays aligned, but the
				// text is discarded.
				if (attributes._isNil)
				{
					v = new UnansweredValue();
				}
				else
				{
					v = new TextValue(value.EnforceCRLF());
				}
				v.IsUserModifiable = attributes._isUserModifiable;
				return v;
			}
			if (_reader.LocalName == "repeat")
			{
				return ReadXmlRepeatedValues(ReadXmlTextValue);
			}
			throw new AnswerXmlInvalidAnswerTypeException("Invalid node encountered. " + _reader.LocalName + " was not expected.");
		}

		private Value ReadXmlNumberValue()
		{
			if (_reader.LocalName == "value")
			{
				var attributes = ReadValueAttributes();
				double? value = null;
				// An empty element has no content to parse, so Read alone steps past it and value
				// stays null.
				if (!_reader.IsEmptyElement)
				{
					value = _reader.ReadElementContentAsDouble();
				}
				else
				{
					_reader.Read();
				}
				Value v;
				if (attributes._isNil)
				{
					v = new UnansweredValue();
				}
				else
				{
					// Empty is allowed only with nil set; a non-nil empty number is an error.
					if (!value.HasValue)
						throw new AnswerXmlSerializationException(string.Format(Resources.ANX_UNEXPECTED_EMPTY_ELEMENT, "value"));
					v = new NumberValue(value.Value);
				}
				v.IsUserModifiable = attributes._isUserModifiable;
				return v;
			}
			if (_reader.LocalName == "repeat")
			{
				return ReadXmlRepeatedValues(ReadXmlNumberValue);
			}
			throw new AnswerXmlInvalidAnswerTypeException("Invalid node encountered. " + _reader.LocalName + " was not expected.");
		}

		private Value ReadXmlDateValue()
		{
			if (_reader.LocalName == "value")
			{
				var attributes = ReadValueAttributes();
				DateTime? value = null;
				if (!_reader.IsEmptyElement)
				{
					// Parses with XmlReader's date conversion, which throws on malformed text.
					value = _reader.ReadElementContentAsDateTime();
				}
				else
				{
					_reader.Read();
				}
				Value v;
				if (attributes._isNil)
				{
					v = new UnansweredValue();
				}
				else
				{
					if (!value.HasValue)
						throw new AnswerXmlSerializationException(string.Format(Resources.ANX_UNEXPECTED_EMPTY_ELEMENT, "value"));
					v = new DateValue(value.Value);
				}
				v.IsUserModifiable = attributes._isUserModifiable;
				return v;
			}
			if (_reader.LocalName == "repeat")
			{
				return ReadXmlRepeatedValues(ReadXmlDateValue);
			}
			throw new AnswerXmlInvalidAnswerTypeException("Invalid node encountered. " + _reader.LocalName + " was not expected.");
		}

		private Value ReadXmlTrueFalseValue()
		{
			if (_reader.LocalName == "value")
			{
				var attributes = ReadValueAttributes();
				bool? value = null;
				if (!_reader.IsEmptyElement)
				{
					// XmlReader's boolean conversion accepts true, false, 1 and 0 and throws on
					// other text.
					value = _reader.ReadElementContentAsBoolean();
				}
				else
				{
					_reader.Read();
				}
				Value v;
				if (attributes._isNil)
				{
					v = new UnansweredValue();
				}
				else
				{
					if (!value.HasValue)
						throw new AnswerXmlSerializationException(string.Format(Resources.ANX_UNEXPECTED_EMPTY_ELEMENT, "value"));
					v = new TrueFalseValue(value.Value);
				}
				v.IsUserModifiable = attributes._isUserModifiable;
				return v;
			}
			if (_reader.LocalName == "repeat")
			{
				return ReadXmlRepeatedValues(ReadXmlTrueFalseValue);
			}
			throw new AnswerXmlInvalidAnswerTypeException("Invalid node encountered. " + _reader.LocalName + " was not expected.");
		}

		/// <summary>
		/// Same shape as the generic answer reader, but the value reader needs the answer's name to
		/// build a MultipleChoiceValue.
		/// </summary>
		private Answer ReadXmlMultipleChoiceAnswer()
		{
			var attributes = ReadAnswerAttributes();
			Value value = null;
			if (!_reader.IsEmptyElement)
			{
				while (_reader.Read())
				{
					if (_reader.NodeType == XmlNodeType.Element)
					{
						value = ReadXmlMultipleChoiceValue(attributes._name);
					}
					if (_reader.NodeType == XmlNodeType.EndElement && _reader.LocalName == "multipleChoiceAnswer")
					{
						break;
					}
				}
			}
			if (value != null)
			{
				var answer = new Answer(attributes._name, ValType.MultipleChoice, value);
				if (!attributes._save)
				{
					answer.SetDontSave();
				}
				if (!attributes._isUserExtendible)
				{
					answer.IsUserExtendible = attributes._isUserExtendible;
				}
				return answer;
			}
			return null;
		}

		private Value ReadXmlMultipleChoiceValue(string answerName)
		{
			if (_reader.LocalName == "value")
			{
				var attributes = ReadValueAttributes();
				// Collects each selection's text in document order.
				var selections = new HDStringTable();
				if (!_reader.IsEmptyElement)
				{
					while (_reader.Read())
					{
						// An inner while is needed because ReadElementContentAsString leaves the
						// reader on the next node; for
						// <selection>a</selection><selection>b</selection> the second selection is
						// already current, and an outer Read would skip it.
						while (_reader.NodeType == XmlNodeType.Element)
						{
							if (_reader.LocalName == "selection")
							{
								var value = _reader.ReadElementContentAsString();
								selections.AppendString(value);
							}
							else
							{
								// Only selection children are allowed inside a multiple-choice
								// value.
								throw new AnswerXmlSerializationException(string.Format(Resources.ANX_UNKNOWN_VALUE_TYPE, _reader.LocalName));
							}
						}
						if (_reader.NodeType == XmlNodeType.EndElement && _reader.LocalName == "value")
							break;
					}
					// Consumes the value end tag the loop stopped on, leaving the reader on the
					// following node as callers expect.
					_reader.ReadEndElement();
				}
				else
				{
					_reader.Read();
				}
				Value v;
				if (attributes._isNil)
				{
					v = new UnansweredValue();
				}
				else
				{
					// A non-nil value with no selections still becomes a MultipleChoiceValue with
					// an empty table, unlike the record reader, which rejects an empty value.
					v = new MultipleChoiceValue(answerName, selections);
				}
				v.IsUserModifiable = attributes._isUserModifiable;
				return v;
			}
			if (_reader.LocalName == "repeat")
			{
				// The lambda carries answerName into each repeated item.
				return ReadXmlRepeatedValues(() => ReadXmlMultipleChoiceValue(answerName));
			}
			throw new AnswerXmlInvalidAnswerTypeException("Invalid node encountered. " + _reader.LocalName + " was not expected.");
		}

		private Value ReadXmlRecordValue()
		{
			if (_reader.LocalName == "value")
			{
				// read record attributes
				var isNil = ReadRecordValueAttributes(); // read element contents
				// Record fields are kept in document order.
				var values = new List<RecordFieldValue>();
				if (!_reader.IsEmptyElement)
				{
					while (_reader.Read())
					{
						// As with selections, each entry reader leaves the reader on the next
						// node, so consecutive field elements are read without an outer Read in
						// between.
						while (_reader.NodeType == XmlNodeType.Element)
						{
							RecordFieldValue fieldValue = null;
							// Field kinds are text, number, date and trueFalse; any other name
							// throws.
							switch (_reader.LocalName)
							{
								case "text":
									fieldValue = ReadXmlTextEntry();
									break;
								case "number":
									fieldValue = ReadXmlNumberEntry();
									break;
								case "date":
									fieldValue = ReadXmlDateEntry();
									break;
								case "trueFalse":
									fieldValue = ReadXmlTrueFalseEntry();
									break;
								default:
									throw new AnswerXmlSerializationException(string.Format(Resources.ANX_UNKNOWN_VALUE_TYPE, _reader.LocalName));
							}
							if (fieldValue != null)
								values.Add(fieldValue);
						}
						if (_reader.NodeType == XmlNodeType.EndElement &&
							_reader.LocalName == "value")
						{
							break;
						}
					}
					// Consumes the record's value end tag so the reader rests on the following
					// node.
					_reader.ReadEndElement();
				}
				else
				{
					_reader.Read();
				}
				// if this is a nil value, ignore the content of the element
				Value v;
				// Nil wins even when fields were read; those fields are dropped.
				if (isNil)
				{
					v = new UnansweredValue();
				}
				else
				{
					// if this is not a nil value, it must not be empty
					if (values.Count == 0)
						throw new AnswerXmlSerializationException(string.Format(Resources.ANX_UNEXPECTED_EMPTY_ELEMENT, "value"));
					v = new RecordValue(values);
				}
				return v;
			}
			if (_reader.LocalName == "repeat")
			{
				return ReadXmlRepeatedValues(ReadXmlRecordValue);
			}
			throw new AnswerXmlInvalidAnswerTypeException("Invalid node encountered. " + _reader.LocalName + " was not expected.");
		}

		private Value ReadXmlImageValue()
		{
			if (_reader.LocalName == "value")
			{
				// The element's text must parse as a GUID unless nil is set.
				var attributes = ReadValueAttributes(); // read element contents
				string value = string.Empty;
				value = _reader.ReadElementContentAsString();
				Value v;
				if (attributes._isNil)
				{
					v = new UnansweredValue();
				}
				else
				{
					// An empty element gives an empty string, which fails the parse and throws.
					if (!Guid.TryParse(value, out var imageId))
						throw new AnswerXmlSerializationException("The image variable value is expected to be a GUID but found: " + value);
					v = new ImageValue(imageId);
				}
				v.IsUserModifiable = attributes._isUserModifiable;
				return v;
			}
			if (_reader.LocalName == "repeat")
			{
				return ReadXmlRepeatedValues(ReadXmlImageValue);
			}
			throw new AnswerXmlInvalidAnswerTypeException("Invalid node encountered. " + _reader.LocalName + " was not expected.");
		}

		/// <summary>
		/// Reads one text field inside a record; an empty element yields an empty string rather
		/// than an error.
		/// </summary>
		private RecordFieldValue ReadXmlTextEntry()
		{
			var attributes = ReadRecordEntryAttributes();
			string value = string.Empty;
			if (!_reader.IsEmptyElement)
			{
				value = _reader.ReadElementContentAsString();
			}
			else
			{
				_reader.Read();
			}
			// The TextValue passed here is replaced just below by either the parsed text or an
			// unanswered value.
			var entry = new RecordFieldValue(attributes._name, new TextValue());
			if (attributes._isNil)
			{
				entry.Value = new UnansweredValue();
			}
			else
			{
				entry.Value = new TextValue(value.EnforceCRLF());
			}
			entry.Value.IsUserModifiable = attributes._isUserModifiable;
			return entry;
		}

		/// <summary>
		/// Reads one number field; an empty non-nil field throws, naming the "number" element in
		/// the message.
		/// </summary>
		private RecordFieldValue ReadXmlNumberEntry()
		{
			var attributes = ReadRecordEntryAttributes();
			double? value = null;
			if (!_reader.IsEmptyElement)
			{
				value = _reader.ReadElementContentAsDouble();
			}
			else
			{
				_reader.Read();
			}
			var entry = new RecordFieldValue(attributes._name, new NumberValue());
			if (attributes._isNil)
			{
				entry.Value = new UnansweredValue();
			}
			else
			{
				if (!value.HasValue)
					throw new AnswerXmlSerializationException(
						string.Format(Resources.ANX_UNEXPECTED_EMPTY_ELEMENT, "number"));
				entry.Value = new NumberValue(value.Value);
			}
			entry.Value.IsUserModifiable = attributes._isUserModifiable;
			return entry;
		}

		/// <summary>
		/// Reads one date field; an empty non-nil field throws, naming "date".
		/// </summary>
		private RecordFieldValue ReadXmlDateEntry()
		{
			var attributes = ReadRecordEntryAttributes();
			DateTime? value = null;
			if (!_reader.IsEmptyElement)
			{
				value = _reader.ReadElementContentAsDateTime();
			}
			else
			{
				_reader.Read();
			}
			var entry = new RecordFieldValue(attributes._name, new DateValue());
			if (attributes._isNil)
			{
				entry.Value = new UnansweredValue();
			}
			else
			{
				if (!value.HasValue)
					throw new AnswerXmlSerializationException(
						string.Format(Resources.ANX_UNEXPECTED_EMPTY_ELEMENT, "date"));
				entry.Value = new DateValue(value.Value);
			}
			entry.Value.IsUserModifiable = attributes._isUserModifiable;
			return entry;
		}

		/// <summary>
		/// Reads one trueFalse field; an empty non-nil field throws, naming "trueFalse".
		/// </summary>
		private RecordFieldValue ReadXmlTrueFalseEntry()
		{
			var attributes = ReadRecordEntryAttributes();
			bool? value = null;
			if (!_reader.IsEmptyElement)
			{
				value = _reader.ReadElementContentAsBoolean();
			}
			else
			{
				_reader.Read();
			}
			var entry = new RecordFieldValue(attributes._name, new TrueFalseValue());
			if (attributes._isNil)
			{
				entry.Value = new UnansweredValue();
			}
			else
			{
				if (!value.HasValue)
					throw new AnswerXmlSerializationException(
						string.Format(Resources.ANX_UNEXPECTED_EMPTY_ELEMENT, "trueFalse"));
				entry.Value = new TrueFalseValue(value.Value);
			}
			entry.Value.IsUserModifiable = attributes._isUserModifiable;
			return entry;
		}

		/// <summary>
		/// Reads a list element named by tag, reading each child with readXmlValue and passing them
		/// to buildListValue; a "repeat" wraps further lists recursively.
		/// </summary>
		private Value ReadXmlListValues(string tag, Func<Value> readXmlValue, Func<IEnumerable<Value>, Value> buildListValue)
		{
			if (_reader.LocalName == tag)
			{
				var attributes = ReadValueAttributes();
				var values = new List<Value>();
				// IsEmptyElement must be captured before Read, because afterwards it describes the
				// next node rather than this list.
				var isElementEmpty = _reader.IsEmptyElement;
				_reader.Read();
				if (!isElementEmpty)
				{
					// MoveToContent skips whitespace and comments between children; the loop ends
					// on the list's end tag, which ReadEndElement then consumes.
					while (_reader.MoveToContent() == XmlNodeType.Element)
					{
						// Each child reader must move past its element, or this loop would read
						// the same element again.
						values.Add(readXmlValue());
					}
					_reader.ReadEndElement();
				}

				// A nil list yields an unanswered value even if children were read; otherwise
				// <values/> gives an empty list.
				Value v = attributes._isNil ? new UnansweredValue() : buildListValue(values);
				v.IsUserModifiable = attributes._isUserModifiable;
				return v;
			}
			if (_reader.LocalName == "repeat")
			{
				return ReadXmlRepeatedValues(() => ReadXmlListValues(tag, readXmlValue, buildListValue));
			}
			throw new AnswerXmlInvalidAnswerTypeException("Invalid node encountered. " + _reader.LocalName + " was not expected.");
		}

		/// <summary>
		/// Builds a RepeatValue from each child of the current repeat element; for
		/// &lt;repeat&gt;&lt;value&gt;a&lt;/value&gt;&lt;value&gt;b&lt;/value&gt;&lt;/repeat&gt;
		/// under the text reader it holds two TextValues.
		/// </summary>
		private Value ReadXmlRepeatedValues(Func<Value> readXmlValue)
		{
			// An empty repeat has no end tag, so one Read steps past it and an empty RepeatValue
			// is returned.
			if (_reader.IsEmptyElement)
			{
				_reader.Read();
				return new RepeatValue();
			}
			var values = new RepeatValue();
			_reader.Read();
			while (_reader.MoveToContent() == XmlNodeType.Element)
			{
				// The item reader may meet another "repeat", which nests a RepeatValue inside this
				// one.
				var value = readXmlValue();
				// Null items are skipped rather than stored.
				if (value != null)
				{
					values.Add(value);
				}
			}
			_reader.ReadEndElement();
			return values;
		}

		/// <summary>
		/// Reads name, save and userExtendible from the current answer element and returns the
		/// cursor to the element.
		/// </summary>
		private AnswerAttributes ReadAnswerAttributes()
		{
			var attributes = new AnswerAttributes
			{
				_name = string.Empty,
				_save = true,
				_isUserExtendible = true
			};

			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					if (_reader.LocalName == "name")
					{
						attributes._name = _reader.Value;
					}
					else if (_reader.LocalName == "save")
					{
						// Only the exact text "false" turns saving off; "0", "False" or any other
						// text keeps it on.
						if (_reader.Value == "false")
						{
							attributes._save = false;
						}
						else
						{
							attributes._save = true;
						}
					}
					else if (_reader.LocalName == "userExtendible")
					{
						// Unlike save, this uses XmlConvert, so "0" also means false and text it
						// cannot convert throws.
						attributes._isUserExtendible = XmlConvert.ToBoolean(_reader.Value);
					}
				} while (_reader.MoveToNextAttribute());
				_reader.MoveToElement();
			}

			return attributes;
		}

		/// <summary>
		/// Reads userModifiable and the XML Schema instance nil flag; nil is recognised only in
		/// that namespace, so a nil attribute without it is ignored.
		/// </summary>
		private ValueAttributes ReadValueAttributes()
		{
			var attributes = new ValueAttributes
			{
				_isNil = false,
				_isUserModifiable = true
			};


			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					if (_reader.LocalName == "userModifiable")
					{
						attributes._isUserModifiable = XmlConvert.ToBoolean(_reader.Value);
					}
					else if (_reader.LocalName == "nil" &&
						_reader.NamespaceURI == "http://www.w3.org/2001/XMLSchema-instance")
					{
						attributes._isNil = XmlConvert.ToBoolean(_reader.Value);
					}
				} while (_reader.MoveToNextAttribute());
				_reader.MoveToElement();
			}
			return attributes;
		}

		/// <summary>
		/// Reads the value attributes of the current record value from the underlying reader and determines if this is a nil record value.
		/// The current node must be a Record value, otherwise results are undefined.
		/// This method will reset the current node position of the underlying reader.
		/// </summary>
		private bool ReadRecordValueAttributes()
		{
			var isNil = false;
			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					if (_reader.LocalName == "nil" &&
						_reader.NamespaceURI == "http://www.w3.org/2001/XMLSchema-instance")
					{
						isNil = XmlConvert.ToBoolean(_reader.Value);
					}
				} while (_reader.MoveToNextAttribute());
				_reader.MoveToElement();
			}
			return isNil;
		}

		/// <summary>
		/// Reads name, userModifiable and nil for one record field, starting from an empty name,
		/// modifiable and not nil.
		/// </summary>
		private EntryAttributes ReadRecordEntryAttributes()
		{
			var attributes = new EntryAttributes()
			{
				_name = string.Empty,
				_isNil = false,
				_isUserModifiable = true,
			};


			if (_reader.MoveToFirstAttribute())
			{
				do
				{
					if (_reader.LocalName == "name")
					{
						attributes._name = _reader.Value;
					}
					// The name test does not short-circuit this chain, but a name attribute cannot
					// also match these names, so each attribute sets at most one field.
					if (_reader.LocalName == "userModifiable")
					{
						attributes._isUserModifiable = XmlConvert.ToBoolean(_reader.Value);
					}
					else if (_reader.LocalName == "nil" &&
							 _reader.NamespaceURI == "http://www.w3.org/2001/XMLSchema-instance")
					{
						attributes._isNil = XmlConvert.ToBoolean(_reader.Value);
					}
				} while (_reader.MoveToNextAttribute());
				_reader.MoveToElement();
			}
			return attributes;
		}
	}
}

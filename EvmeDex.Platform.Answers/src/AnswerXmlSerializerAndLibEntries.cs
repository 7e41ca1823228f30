using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Immutable;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Language;

namespace EvmeDex.Platform.Answers
{
	/// <summary>
	/// Converts answer collections to and from XML. Writing defaults to the 2017 schema, and
	/// reading picks 2009 or 2017 from the root element.
	/// </summary>
	public static class AnswerXmlSerializer
	{
		private static XmlSchemaSet s_schemaSet;
		private static XmlReaderSettings s_readerSettings;
		private static XmlReaderSettings s_readerSettingsAsync;
		private static XmlWriterSettings s_writerSettings;
		private static XmlWriterSettings s_writerSettingsAsync;
		static AnswerXmlSerializer()
		{
			// Both schemas share one set, so a single validating reader settings object can accept
			// either version of file.
			s_schemaSet = new XmlSchemaSet();
			s_schemaSet.Add(Answer2009XmlDefs.AnswerSchema);
			s_schemaSet.Add(Answer2017XmlDefs.AnswerSchema);
			s_readerSettings = new XmlReaderSettings() {
				Async = false,
				ValidationType = ValidationType.Schema,
				Schemas = s_schemaSet,
				IgnoreComments = true,
				IgnoreProcessingInstructions = true,
				IgnoreWhitespace = false,
				DtdProcessing = DtdProcessing.Ignore
			};
			// Clone copies the validation settings so the async variant differs only in its Async
			// flag.
			s_readerSettingsAsync = s_readerSettings.Clone();
			s_readerSettingsAsync.Async = true;
			// Writer settings are shared by every writer below. CheckCharacters is off, so
			// characters that XML does not allow are passed to the output without a check.
			s_writerSettings = new XmlWriterSettings() {
				Async = false,
				ConformanceLevel = ConformanceLevel.Document,
				CheckCharacters = false,
				Encoding = new UTF8EncodingEx(),
				Indent = true,
				IndentChars = "\t"
			};
			s_writerSettingsAsync = s_writerSettings.Clone();
			s_writerSettingsAsync.Async = true;
		}

		/// <summary>
		/// Built on first use and cached for the process. Later changes to the writer never alter a
		/// string that has already been produced.
		/// </summary>
		private static readonly Lazy<string> s_emptyAnswer2009Xml = new Lazy<string>(() =>
		{
			var sb = new StringBuilder();
			using (var sw = new StringWriter(sb))
				SerializeAnswerCollection(sw, new AnswerCollection(), write2017Schema: false);
			return sb.ToString();
		});
		private static readonly Lazy<string> s_emptyAnswer2017Xml = new Lazy<string>(() =>
		{
			var sb = new StringBuilder();
			using (var sw = new StringWriter(sb))
				SerializeAnswerCollection(sw, new AnswerCollection(), true);
			return sb.ToString();
		});

		public static string EmptyAnswer2009Xml { get => s_emptyAnswer2009Xml.Value; }
		public static string EmptyAnswer2017Xml { get => s_emptyAnswer2017Xml.Value; }
		public static void SerializeAnswerCollection(Stream output, AnswerCollection collection, bool saveAllAnswers = false, bool? write2017Schema = null) => WriteXml(output, collection, saveAllAnswers, write2017Schema);
		/// <summary>
		/// This file overload defaults to the 2009 schema (false), while the other overloads
		/// default to null, which becomes 2017.
		/// </summary>
		public static void SerializeAnswerCollection(string outputFileName, AnswerCollection collection, bool saveAllAnswers = false, bool? write2017Schema = false) => WriteXml(outputFileName, collection, saveAllAnswers, write2017Schema);
		public static void SerializeAnswerCollection(StringBuilder output, AnswerCollection collection, bool saveAllAnswers = false, bool? write2017Schema = null) => WriteXml(output, collection, saveAllAnswers, write2017Schema);
		public static void SerializeAnswerCollection(TextWriter output, AnswerCollection collection, bool saveAllAnswers = false, bool? write2017Schema = null) => WriteXml(output, collection, saveAllAnswers, write2017Schema);
		public static void DeserializeAnswerCollection(Stream input, AnswerCollection collection) => ReadXml(input, collection);
		public static void DeserializeAnswerCollection(string inputUri, AnswerCollection collection) => ReadXml(inputUri, collection);
		public static void DeserializeAnswerCollection(TextReader input, AnswerCollection collection) => ReadXml(input, collection);
		public static AnswerCollection DeserializeAnswerCollection(Stream input) => ReadXml(input);
		public static AnswerCollection DeserializeAnswerCollection(string inputUri) => ReadXml(inputUri);
		public static AnswerCollection DeserializeAnswerCollection(TextReader input) => ReadXml(input);

		static void WriteXml(Stream output, AnswerCollection collection, bool saveAllAnswers, bool? write2017Schema)
		{
			// validate parameters.
			if (output == null)
				throw new ArgumentNullException("output");
			if (!output.CanWrite)
				throw new ArgumentException(Properties.Resources.ANX_STREAM_CANNOT_WRITE, "output");
			if (collection == null)
				throw new ArgumentNullException("collection");

			// create the output writer
			using (XmlWriter answerWriter = XmlWriter.Create(output, s_writerSettings))
			{
				// A null schema choice means 2017. The caller's argument is changed only inside
				// this method.
				if (write2017Schema == null)
					write2017Schema = true;
				if (write2017Schema.Value)
					Answer2017XmlWriter.WriteAnswerCollection(answerWriter, collection, saveAllAnswers);
				else
					Answer2009XmlWriter.WriteXml(answerWriter, collection, collection.Values, saveAllAnswers);
			}
		}

		static void WriteXml(string outputFileName, AnswerCollection collection, bool saveAllAnswers, bool? write2017Schema)
		{
			// validate parameters.
			if (String.IsNullOrEmpty(outputFileName))
				throw new ArgumentNullException("outputFileName");
			if (collection == null)
				throw new ArgumentNullException("collection");

			// create the output writer
			using (XmlWriter answerWriter = XmlWriter.Create(outputFileName, s_writerSettings))
			{
				if (write2017Schema == null)
					write2017Schema = true;
				if (write2017Schema.Value)
					Answer2017XmlWriter.WriteAnswerCollection(answerWriter, collection, saveAllAnswers);
				else
					Answer2009XmlWriter.WriteXml(answerWriter, collection, collection.Values, saveAllAnswers);
			}
		}

		static void WriteXml(StringBuilder output, AnswerCollection collection, bool saveAllAnswers, bool? write2017Schema)
		{
			// validate parameters.
			if (output == null)
				throw new ArgumentNullException("output");
			if (collection == null)
				throw new ArgumentNullException("collection");

			// create the output writer
			using (XmlWriter answerWriter = XmlWriter.Create(output, s_writerSettings))
			{
				if (write2017Schema == null)
					write2017Schema = true;
				if (write2017Schema.Value)
					Answer2017XmlWriter.WriteAnswerCollection(answerWriter, collection, saveAllAnswers);
				else
					Answer2009XmlWriter.WriteXml(answerWriter, collection, collection.Values, saveAllAnswers);
			}
		}

		static void WriteXml(TextWriter output, AnswerCollection collection, bool saveAllAnswers, bool? write2017Schema)
		{
			// validate parameters.
			if (output == null)
				throw new ArgumentNullException("output");
			if (collection == null)
				throw new ArgumentNullException("collection");

			// create the XmlWriter around the TextWriter
			using (XmlWriter answerWriter = XmlWriter.Create(output, s_writerSettings))
			{
				if (write2017Schema == null)
					write2017Schema = true;
				if (write2017Schema.Value)
					Answer2017XmlWriter.WriteAnswerCollection(answerWriter, collection, saveAllAnswers);
				else
					Answer2009XmlWriter.WriteXml(answerWriter, collection, collection.Values, saveAllAnswers);
			}
		}


		/// <summary>
		/// Overloads that take a bare answer sequence pass a null collection to the schema writers.
		/// </summary>
		static void WriteXml(Stream output, IEnumerable<Answer> answers, bool saveAllAnswers, bool? write2017Schema)
		{
			// validate parameters.
			if (output == null)
				throw new ArgumentNullException("output");
			if (!output.CanWrite)
				throw new ArgumentException(Properties.Resources.ANX_STREAM_CANNOT_WRITE, "output");
			if (answers == null)
				throw new ArgumentNullException("answers");

			// create the output writer
			using (XmlWriter answerWriter = XmlWriter.Create(output, s_writerSettings))
			{
				if (write2017Schema == null)
					write2017Schema = true;
				if (write2017Schema.Value)
					Answer2017XmlWriter.WriteAnswers(answerWriter, null, answers, saveAllAnswers);
				else
					Answer2009XmlWriter.WriteXml(answerWriter, null, answers, saveAllAnswers);
			}
		}

		static void WriteXml(string outputFileName, IEnumerable<Answer> answers, bool saveAllAnswers, bool? write2017Schema)
		{
			// validate parameters.
			if (String.IsNullOrEmpty(outputFileName))
				throw new ArgumentNullException("outputFileName");
			if (answers == null)
				throw new ArgumentNullException("answers");

			// create the output writer
			using (XmlWriter answerWriter = XmlWriter.Create(outputFileName, s_writerSettings))
			{
				if (write2017Schema == null)
					write2017Schema = true;
				if (write2017Schema.Value)
					Answer2017XmlWriter.WriteAnswers(answerWriter, null, answers, saveAllAnswers);
				else
					Answer2009XmlWriter.WriteXml(answerWriter, null, answers, saveAllAnswers);
			}
		}

		static void WriteXml(StringBuilder output, IEnumerable<Answer> answers, bool saveAllAnswers, bool? write2017Schema)
		{
			// validate parameters.
			if (output == null)
				throw new ArgumentNullException("output");
			if (answers == null)
				throw new ArgumentNullException("answers");

			// create the output writer
			using (XmlWriter answerWriter = XmlWriter.Create(output, s_writerSettings))
			{
				if (write2017Schema == null)
					write2017Schema = true;
				if (write2017Schema.Value)
					Answer2017XmlWriter.WriteAnswers(answerWriter, null, answers, saveAllAnswers);
				else
					Answer2009XmlWriter.WriteXml(answerWriter, null, answers, saveAllAnswers);
			}
		}

		/// <summary>
		/// Reads XML into an answer collection, autodetecting the schema version.
		/// </summary>
		/// <param name="input">A Stream for reading XML.</param>
		/// <param name="collection">An AnswerCollection that will store the read answers.</param>
		static void ReadXml(Stream input, AnswerCollection collection)
		{
			// validate parameters
			if (input == null)
				throw new ArgumentNullException("input");
			if (collection == null)
				throw new ArgumentNullException("collection");

			// keep a copy of the XML for the exception
			string originalXml;
			// The stream is left open (leaveOpen true) so it can be rewound and parsed again, with
			// the encoding the XML declares. A stream that cannot seek is parsed from the captured
			// text, which is also used to fill exceptions.
			using (var sr = new StreamReader(input, Encoding.UTF8, true, 1024, true))
				originalXml = sr.ReadToEnd();
			if (input.CanSeek)
				input.Position = 0;

			// create an XML reader for the input
			using (XmlReader answerReader = input.CanSeek ? XmlReader.Create(input, s_readerSettings) : XmlReader.Create(new StringReader(originalXml), s_readerSettings))
			{
				ReadXml(answerReader, collection, originalXml);
			}
		}

		/// <summary>
		/// Reads XML into an answer collection, autodetecting the schema version.
		/// </summary>
		/// <param name="input">A Stream containing XML.</param>
		/// <returns></returns>
		static AnswerCollection ReadXml(Stream input)
		{
			// create a new answer collection and call the other ReadXml(XmlReader, ...)
			AnswerCollection collection = new AnswerCollection();
			// The collection is created before the null check, so a null input still throws before
			// any reading starts.
			if (input == null)
				throw new ArgumentNullException("input");
			using (XmlReader answerReader = XmlReader.Create(input, s_readerSettings))
			{
				// An empty original-XML string is passed on, so exceptions from this overload
				// carry no copy of the input.
				ReadXml(answerReader, collection, String.Empty);
			}
			return collection;
		}

		/// <summary>
		/// Reads XML into an answer collection, autodetecting the schema version.
		/// </summary>
		/// <param name="inputUri">An URI pointing to a serialized answer XML file.</param>
		/// <param name="collection">An AnswerCollection that will store the read answers.</param>
		static void ReadXml(string inputUri, AnswerCollection collection)
		{
			// validate parameters
			if (String.IsNullOrEmpty(inputUri))
				throw new ArgumentNullException("inputUri");
			if (collection == null)
				throw new ArgumentNullException("collection");

			// create an XML reader for the input
			using (XmlReader answerReader = XmlReader.Create(inputUri, s_readerSettings))
			{
				ReadXml(answerReader, collection, String.Empty);
			}
		}

		/// <summary>
		/// Reads XML into an answer collection, autodetecting the schema version.
		/// </summary>
		/// <param name="inputUri">An URI pointing to a serialized answer XML file.</param>
		static AnswerCollection ReadXml(string inputUri)
		{
			// create an answer collection and call another ReadXml()
			AnswerCollection collection = new AnswerCollection();
			if (String.IsNullOrEmpty(inputUri))
				throw new ArgumentNullException("inputUri");

			// create an XML reader for the input
			using (XmlReader answerReader = XmlReader.Create(inputUri, s_readerSettings))
			{
				ReadXml(answerReader, collection, String.Empty);
			}
			return collection;
		}

		/// <summary>
		/// Reads XML into an answer collection, autodetecting the schema version.
		/// </summary>
		/// <param name="input">A TextReader reading XML.</param>
		/// <param name="collection">An AnswerCollection that will store the read answers.</param>
		/// <exception cref="ArgumentNullException"><paramref name="input"/> is <see langword="null"/> or
		/// <paramref name="collection"/> is <see langword="null"/>.</exception>
		/// <exception cref="AnswerXmlSerializationException">An error occurred while reading the XML.</exception>
		static void ReadXml(TextReader input, AnswerCollection collection)
		{
			// Validate parameters.
			if (input == null)
				throw new ArgumentNullException("input");
			if (collection == null)
				throw new ArgumentNullException("collection");

			// keep a copy of the XML for the exception
			string originalXml = input.ReadToEnd();
			input = new StringReader(originalXml);

			// create the XML reader around the text reader
			using (XmlReader answerReader = XmlReader.Create(input, s_readerSettings))
			{
				ReadXml(answerReader, collection, originalXml);
			}
		}

		/// <summary>
		/// Reads XML into an answer collection, autodetecting the schema version.
		/// </summary>
		/// <param name="input">A TextReader reading XML.</param>
		/// <exception cref="ArgumentNullException"><paramref name="input"/> is <see langword="null"/>.</exception>
		/// <exception cref="AnswerXmlSerializationException">An error occurred while reading the XML.</exception>
		static AnswerCollection ReadXml(TextReader input)
		{
			// create an answer collection and call another ReadXml()
			AnswerCollection collection = new AnswerCollection();
			if (input == null)
				throw new ArgumentNullException("input");
			using (XmlReader answerReader = XmlReader.Create(input, s_readerSettings))
			{
				ReadXml(answerReader, collection, String.Empty);
			}
			return collection;
		}

		/// <summary>
		/// Every public read path ends here. Existing answers are discarded before the schema
		/// version is detected.
		/// </summary>
		static void ReadXml(XmlReader reader, AnswerCollection collection, string originalXml)
		{
			// reinitialize collection
			collection.Reset();

			// skip any XML declarations or comments; load answers from XML
			try
			{
				// MoveToContent skips the declaration, whitespace and comments to reach the root.
				// Validation errors raised this early are wrapped as an unknown format.
				XmlNodeType nodeType = reader.MoveToContent();
				if (nodeType != XmlNodeType.Element)
					throw new AnswerXmlSerializationException(string.Format("Content node type {0} is not an element.", nodeType));
			}
			catch (Exception e)
			{
				throw new AnswerXmlSerializationException(Properties.Resources.ANX_UNKNOWN_FILE_FORMAT + ": Error getting content node", e, originalXml);
			}

			// The 2017 format is recognised by a lowercase root name plus its namespace.
			if (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.LocalName == "answerSet" && reader.NamespaceURI == Answer2017XmlDefs.NamespaceUri)
			{
				try
				{
					Answer2017XmlReader.ReadXmlFragment(reader, collection);
				}
				catch (Exception e)
				{
					throw new AnswerXmlSerializationException("An error occurred while parsing Schema 2017 XML answers", e, originalXml);
				}
			}
			else if (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.LocalName == "AnswerSet")
			{
				try
				{
					Answer2009XmlReader.ReadXmlFragment(reader, collection);
				}
				catch (Exception e)
				{
					throw new AnswerXmlSerializationException("An error occurred while parsing Schema 2009 XML answers", e, originalXml);
				}
			}
			else
				throw new AnswerXmlSerializationException(Properties.Resources.ANX_UNKNOWN_FILE_FORMAT + ": answer XML is not in Schema 2009 or 2014 formats.", null, originalXml);
		}
	}
}

namespace EvmeDex.Platform.Answers
{
	// Class to represent a library entry, which is a library folder or a library template.
	// This library browser/chooser doesn't do version anaylsis files.
	public class LibEntry
	{
		private string _title;
		private string _description;
		private string _anyAttributes;
		private string _anyElements;
		private int _level;
		private LibFolder _parent;
		private int _iconOverlayIndex;
		protected bool _locked;
		protected string _pathname; // pathname or URL
		protected uint _iD; // locally unique ID to help find items more quickly

		protected static uint DwIDCounter;

		/// <summary>
		/// Each new entry takes the next value of a shared static counter as its ID. The counter is
		/// neither locked nor checked for wraparound.
		/// </summary>
		public LibEntry()
		{
			_title = string.Empty;
			_description = string.Empty;
			_anyAttributes = string.Empty;
			_anyElements = string.Empty;
			_level = -1;
			_parent = null;
			_iconOverlayIndex = -1;
			_locked = false;
			_pathname = string.Empty;
			_iD = DwIDCounter;
			DwIDCounter++;

			return;
		}

		/// <summary>
		/// The copy keeps the source's ID, so both entries report the same ID. It starts with no
		/// parent and unlocked, whatever the source's state.
		/// </summary>
		public LibEntry(LibEntry other)
		{
			_title = other.GetTitle();
			_description = other.GetDescription();
			_anyAttributes = other._anyAttributes;
			_anyElements = other._anyElements;
			_level = other.GetLevel();
			_parent = null;
			_iconOverlayIndex = other._iconOverlayIndex;
			_locked = false;
			_pathname = other.GetPathname();
			_iD = other._iD;

			return;
		}

		public LibEntry(string title, string pathname)
		{
			_title = title;
			_description = string.Empty;
			_anyAttributes = string.Empty;
			_anyElements = string.Empty;
			_level = -1;
			_parent = null;
			_iconOverlayIndex = -1;
			_locked = false;
			_pathname = pathname;
			_iD = DwIDCounter;
			DwIDCounter++;

			return;
		}

		// Is this lib entry a template?
		public virtual bool IsTpl()
		{
			return true;
		}

		// Accept visitors of the (composite) libs.
		public virtual bool AcceptVisitor(ILibVisitor visitor)
		{
			return false;
		}

		// Get the library entry's title;
		public string GetTitle()
		{
			return _title;
		}

		// Set the library entry's title;
		public void SetTitle(string title)
		{
			_title = title;

			return;
		}

		// Get the library entry's description;
		public string GetDescription()
		{
			return _description;
		}

		// Set the library entry's description;
		public void SetDescription(string description)
		{
			_description = description;

			return;
		}

		// Get the library entry's pathname or URL
		public string GetPathname()
		{
			return _pathname;
		}

		// Set the library entry's pathname or URL;
		public void SetPathname(string pathname)
		{
			_pathname = pathname;

			return;
		}

		// Get the library entry's locked state;
		public bool GetLocked()
		{
			return _locked;
		}

		// Set the library entry's locked state;
		public void SetLocked(bool locked)
		{
			_locked = locked;

			return;
		}

		// How deeply nested is this entry?
		public int GetLevel()
		{
			return _level;
		}

		// Set how deeply nested this entry is.
		public void SetLevel(int level)
		{
			_level = level;

			return;
		}

		// Who is my parent?
		public LibFolder GetParent()
		{
			return _parent;
		}

		// Set my parent.
		public void SetParent(LibFolder parent)
		{
			_parent = parent;

			return;
		}

		// Are we directly or indirectly decendants of the folded?
		public bool IsDescendentOf(LibFolder folder)
		{
			// get the folder, if any
			if (folder == null)
				return false; // not a descendent

			// loop through to the top level (no parent folder)
			for (LibFolder libFolder = GetParent(); libFolder != null; libFolder = libFolder.GetParent())
			{
				if (libFolder == folder)
					return true; // this is a descendent
			}

			// couldn't find it below the folder
			return false;
		}

		// Get item's overlay image index in the image list to use.
		public int GetOverlayIndex()
		{
			return _iconOverlayIndex;
		}

		public void SetOverlayIndex(int index)
		{
			_iconOverlayIndex = index;
			return;
		}

		// Get ID.
		public uint GetID()
		{
			return _iD;
		}

		// Set ID.
		public void SetID(uint newVal)
		{
			_iD = newVal;

			return;
		}

		// Add an unknown attribute tag from the XML file
		public void AddAnyAttribute(string szName, string szValue)
		{
			// don't add empty names (that shouldn't happen in the XML)
			if (string.IsNullOrEmpty(szName))
				return;

			// Unknown attributes are stored as ready-made name="value" text joined by spaces. The
			// value is not escaped.
			if (!string.IsNullOrEmpty(_anyAttributes))
				_anyAttributes += " ";
			_anyAttributes += szName;
			_anyAttributes += "=\"";
			_anyAttributes += szValue;
			_anyAttributes += "\"";

			return;
		}

		// Answer whether there are any attributes or not.
		public bool HasAnyAttributes()
		{
			return !string.IsNullOrEmpty(_anyAttributes);
		}

		// Get what's in the entry's list of unknown attributes.
		public string GetAnyAttributes()
		{
			return _anyAttributes;
		}

		// Add an unknown element tag from the XML file
		public void AddAnyElement(string szElement)
		{
			// don't add empty names (that shouldn't happen in the XML)
			if (string.IsNullOrEmpty(szElement))
				return;

			// Unknown elements are joined with a newline and two tabs, giving indented raw XML.
			if (!string.IsNullOrEmpty(_anyElements))
				_anyElements += "\r\n\t\t";
			_anyElements += szElement;

			return;
		}

		// Answer whether there are any elements or not.
		public bool HasAnyElements()
		{
			return !string.IsNullOrEmpty(_anyElements);
		}

		// Get what's in the entry's list of unknown elements.
		public string GetAnyElements()
		{
			return _anyElements;
		}
	} // end class libentry

	// A folder in the library browser/chooser
	public class LibFolder : LibEntry
	{
		private bool _open;
		private bool _filled;
		private List<LibEntry> _dlist = new List<LibEntry>();

		public LibFolder()
		{
			_open = false;
			_filled = false;

			return;
		}

		/// <summary>
		/// This is a deep copy. Each child is cloned according to its IsTpl result and re-parented
		/// to the new folder.
		/// </summary>
		public LibFolder(LibFolder other) : base(other)
		{
			// Recursively copy the children.
			foreach (LibEntry entryOrg in other.GetDlist())
			{
				LibEntry entry;
				// An entry whose IsTpl is true must be a LibTemplate, or the cast throws.
				if (entryOrg.IsTpl())
					entry = new LibTemplate((LibTemplate)entryOrg);
				else
					entry = new LibFolder((LibFolder)entryOrg);
				entry.SetParent(this);
				_dlist.Add(entry);
			}
			_open = false;
			_filled = false;

			return;
		}

		public LibFolder(string title, string pathname) : base(title, pathname)
		{
			_open = false;
			_filled = false;

			return;
		}

		// Is this lib entry a template?
		public override bool IsTpl()
		{
			return false;
		}

		// Accept visitors of the (composite) libs.
		public override bool AcceptVisitor(ILibVisitor visitor)
		{
			// Visit myself (depth first).
			if (!visitor.VisitFolder(this))
				return false;

			// Have the children visit.
			foreach (LibEntry entry in _dlist)
			{
				if (!entry.AcceptVisitor(visitor))
					return false;
			}
			return true;
		}

		// Is this folder open?
		public bool GetOpen()
		{
			return _open;
		}

		// Set whether this folder is open or not.
		public void SetOpen(bool open)
		{
			_open = open;

			return;
		}

		public void InsertAt(LibEntry atEntry, LibEntry entry, bool insertAfter = true)
		{
			Util.NotImplemented();
			return;
		}

		// Apend a LibEntry into this folder;
		public void Append(LibEntry entry)
		{
			_dlist.Add(entry);
			entry.SetParent(this);

			return;
		}

		public LibEntry Remove(LibEntry entry)
		{
			Util.NotImplemented();
			return null;
		}

		// Get the list's children.
		public List<LibEntry> GetDlist()
		{
			return _dlist;
		}

		public static LibFolder ReadFolder(string filename, out int resCode)
		{
			Util.NotImplemented();
			resCode = 0;
			return null;
		}

		public bool Fill()
		{
			Util.NotImplemented();
			return false;
		}

		// Fill or not fill.
		public void SetFilled(bool bFilled)
		{
			_filled = bFilled;

			return;
		}
	} // end class libfolder

} // end namespace

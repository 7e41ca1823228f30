/*
 * Holds one WordprocessingDocument together with the stream that backs it. The document is created
 * new in memory, copied from a file into memory, opened on a caller's stream, or rebuilt from
 * flat-package XML. Edits go through Doc. Parts registered with AddPartToSave have their root
 * elements saved before WriteTo or Save writes the package out, or before DetachStream hands it
 * back. Streams this class created are disposed here, while a caller's stream is skipped. The
 * opening and writing methods catch exceptions, keep the message in Error and report false.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Settings = DocumentFormat.OpenXml.Wordprocessing.Settings;
using Compatibility = DocumentFormat.OpenXml.Wordprocessing.Compatibility;
using CompatibilitySetting = DocumentFormat.OpenXml.Wordprocessing.CompatibilitySetting;
using CompatSettingNameValues = DocumentFormat.OpenXml.Wordprocessing.CompatSettingNameValues;
using MarkupCompatibilityAttributes = DocumentFormat.OpenXml.MarkupCompatibilityAttributes;
using System.IO;
using System.Xml.Linq;
using System.IO.Packaging;
using System.Linq;
using System.Xml;

using EvmeDex.Platform.FormProc;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public class DocxFile : IDisposable
	{
		private WordprocessingDocument _doc;
		private Stream _stream;
		/// <summary>
		/// Set only when the caller supplied the stream; comparing against it keeps Close, WriteTo
		/// and Dispose from disposing a stream this class does not own.
		/// </summary>
		private Stream _callerStream;
		private bool _editable;

		/// <summary>
		/// Builds an empty editable document in memory with main, style and settings parts. The
		/// file name is empty, so Save returns false until a document is opened from a named file.
		/// </summary>
		public bool New()
		{
			try
			{
				_stream = new MemoryStream();
				_doc = WordprocessingDocument.Create( _stream, WordprocessingDocumentType.Document, true );
				_fileName = "";
				_editable = true;
				_doc.AddMainDocumentPart();
				_doc.MainDocumentPart.AddNewPart<StyleDefinitionsPart>();
				_doc.MainDocumentPart.AddNewPart<DocumentSettingsPart>();

				_doc.MainDocumentPart.Document = new Document();
				_doc.MainDocumentPart.DocumentSettingsPart.Settings = CreateDocSettings();
				_doc.MainDocumentPart.StyleDefinitionsPart.Styles = new Styles();
			}
			catch ( Exception ex )
			{
				_error = ex.Message;
				return false;
			}

			return true;
		}

		public bool Open( string fileName, bool editable )
		{
			try
			{
				// The file is copied into memory and closed at once; the sharing flags let other
				// processes keep reading, writing or deleting it, and edits reach disk only
				// through Save or WriteTo.
				using ( var fileStream = System.IO.File.Open( fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete ) )
				{
					// A MemoryStream's capacity is an int, so larger files are rejected with an
					// IOException, which the catch below turns into a false result.
					if ( fileStream.Length > int.MaxValue )
						throw new IOException( String.Format( "{0} is too large to be loaded into memory", fileName ) );
					else
					{
						_stream = new MemoryStream( (int)fileStream.Length );
						fileStream.CopyTo( _stream );
					}
				}
				_doc = WordprocessingDocument.Open( _stream, editable );
				_fileName = fileName;
				_editable = editable;

				// The pre-processor runs over the newly opened document before the call returns,
				// and an exception from it fails the open.
				DocxPreProcessor docPreProcessor = new DocxPreProcessor();
				docPreProcessor.ProcessFile( this );
			}
			catch ( Exception ex )
			{
				_stream = null;
				_doc = null;
				_fileName = null;
				_error = ex.Message;
				return false;
			}

			return true;
		}

		public bool Open( Stream source )
		{
			try
			{
				// A stream that cannot be written opens the document read-only; the stream is also
				// remembered as the caller's.
				_editable = source.CanWrite;
				_stream = _callerStream = source;
				_doc = WordprocessingDocument.Open( _stream, _editable );
				_fileName = string.Empty;

				DocxPreProcessor docPreProcessor = new DocxPreProcessor();
				docPreProcessor.ProcessFile( this );
			}
			catch ( Exception ex )
			{
				_stream = null;
				_doc = null;
				_fileName = null;
				_error = ex.Message;
				return false;
			}
			return true;
		}

		public bool OpenXml( string xml, bool editable )
		{
			try
			{
				_editable = editable;
				// Flat XML is expanded into a new package on a fresh MemoryStream, which is
				// flushed before the document is opened on it; the file name is left unchanged and
				// the pre-processor is not run.
				XDocument newDoc = XDocument.Load( new StringReader( xml ) );
				_stream = new MemoryStream();
				Package newPackage = Package.Open( _stream, FileMode.Create );
				FlatToOpc( newDoc, newPackage );
				newPackage.Flush();
				_doc = WordprocessingDocument.Open( newPackage );
			}
			catch ( Exception ex )
			{
				_error = ex.Message;
				_doc = null;
			}

			return _doc != null;
		}

		public bool Save()
		{
			// Only documents opened from a named file have a name here, so New and stream-opened
			// documents return false.
			if ( _fileName.Length == 0 ) return false;
			return WriteTo( _fileName );
		}

		private void SaveParts()
		{
			// Each registered part's root element is written back to its part, and the registry is
			// then emptied, so a part has to be registered again after each save.
			foreach ( var pair in _partsToSave )
			{
				if ( pair.Key.RootElement != null )
					pair.Key.RootElement.Save();
			}
			_partsToSave.Clear();
		}

		public void AddPartToSave( OpenXmlPart part )
		{
			// The dictionary serves as a set: its values are null, and registering a part twice
			// keeps one entry.
			if ( !_partsToSave.ContainsKey( part ) )
			{
				_partsToSave.Add( part, null );
			}
		}

		public bool WriteTo( string fileName )
		{
			if ( _stream == null || _doc == null ) return false;
			try
			{
				// Disposing the document flushes pending changes into _stream, so this must come
				// before the copy; afterwards no document is open, and further edits need New or
				// Open.
				SaveParts();
				_doc.Dispose();
				_doc = null;

				// FileMode.Create overwrites any existing file, and the copy starts from position
				// 0 so the whole package is written.
				using ( FileStream file = new FileStream( fileName, FileMode.Create ) )
				{
					_stream.Position = 0;
					_stream.CopyTo( file );
				}
				if ( _stream != _callerStream ) _stream.Dispose();
				_stream = null;
				_fileName = null;
			}
			catch ( Exception ex )
			{
				_error = ex.Message;
				return false;
			}

			return true;
		}

		public void Close()
		{
			// Does nothing when no document is open; parts registered with AddPartToSave are not
			// saved on this path.
			if ( _doc != null )
			{
				_doc.Close();
				_doc = null;
				if ( _stream != null )
				{
					if ( _stream != _callerStream ) _stream.Dispose();
					_stream = null;
				}
				_fileName = null;
			}
		}

		// Be sure to call savedParts.Clear() when you are done with all the parts.
		private void SavePartTree( OpenXmlPart rootPart, HashSet<OpenXmlPart> savedParts )
		{
			// The visited set stops recursion on parts reachable through several relationships,
			// such as shared parts or cycles. Each part's root element is saved once, and then its
			// children are walked depth-first.
			if ( savedParts.Contains( rootPart ) )
				return;

			savedParts.Add( rootPart );
			OpenXmlPartRootElement rootElement = rootPart.RootElement;
			if ( rootElement != null )
				rootElement.Save();

			foreach ( IdPartPair part in rootPart.Parts )
			{
				SavePartTree( part.OpenXmlPart, savedParts );
			}
		}

		public WordprocessingDocument Doc
		{
			get { return _doc; }
		}

		public string FileName
		{
			get { return _fileName; }
		}

		public string Error
		{
			get { return _error; }
		}

		public bool HasError
		{
			get { return _error.Length > 0; }
		}

		public static void FlatToOpc( XDocument doc, Package package )
		{
			// Runs in two passes: all content parts are created first and relationships after,
			// because part-level relationships look up their source part with GetPart, which needs
			// that part to exist.
			XNamespace xnsPkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
			XNamespace xnsRel = "http://schemas.openxmlformats.org/package/2006/relationships";
			foreach ( var item in
					  doc.Root.Elements().
					  Where( p => (string)p.Attribute( xnsPkg + "contentType" ) != "application/vnd.openxmlformats-package.relationships+xml" ) )
			{
				String path = (string)item.Attribute( xnsPkg + "name" );
				String contentType = (string)item.Attribute( xnsPkg + "contentType" );
				// Content types ending in xml, such as '...document.main+xml', are copied from the
				// first child of xmlData; any other type is base64 text from binaryData, with line
				// breaks removed before decoding.
				if ( contentType.EndsWith( "xml" ) )
				{
					Uri uri = new Uri( path, UriKind.Relative );
					using ( Stream str = package.CreatePart( uri, contentType, CompressionOption.SuperFast ).GetStream( FileMode.Create ) )
					using ( XmlWriter xw = XmlWriter.Create( str ) )
						item.Element( xnsPkg + "xmlData" ).Elements().First().WriteTo( xw );
				}
				else
				{
					Uri uri = new Uri( path, UriKind.Relative );
					using ( Stream str = package.CreatePart( uri, contentType, CompressionOption.SuperFast ).GetStream( FileMode.Create ) )
					using ( BinaryWriter bw = new BinaryWriter( str ) )
					{
						char[] char_array = ((string)item.Element( xnsPkg + "binaryData" )).Where( c => c != '\r' && c != '\n' ).ToArray();
						byte[] byte_array = Convert.FromBase64CharArray( char_array, 0, char_array.Length );
						bw.Write( byte_array );
					}
				}
			}
			foreach ( var item in doc.Root.Elements() )
			{
				String path = (string)item.Attribute( xnsPkg + "name" );
				String contentType = (string)item.Attribute( xnsPkg + "contentType" );
				if ( contentType == "application/vnd.openxmlformats-package.relationships+xml" )
				{
					// Package-level relationships live in /_rels/.rels, and every other .rels part
					// belongs to a source part found from its path.
					if ( path == "/_rels/.rels" )
					{
						foreach ( XElement rel in item.Descendants( xnsRel + "Relationship" ) )
						{
							String id = (String)rel.Attribute( "Id" );
							String type = (String)rel.Attribute( "Type" );
							String target = (String)rel.Attribute( "Target" );
							// External targets are absolute URIs, and all other targets are
							// relative ones.
							if ( (String)rel.Attribute( "TargetMode" ) == "External" )
								package.CreateRelationship( new Uri( target, UriKind.Absolute ), TargetMode.External, type, id );
							else
								package.CreateRelationship( new Uri( target, UriKind.Relative ), TargetMode.Internal, type, id );
						}
					}
					else
					{
						// Example: '/word/_rels/document.xml.rels' gives the directory '/word',
						// the file '/document.xml.rels' and the part name '/document.xml', so the
						// source part is '/word/document.xml'.
						String directoryName = path.Substring( 0, path.IndexOf( "/_rels" ) );
						String relsFileName = path.Substring( path.LastIndexOf( '/' ) );
						String mainPartName = relsFileName.Substring( 0, relsFileName.IndexOf( ".rels" ) );
						PackagePart mainPart = package.GetPart( new Uri( directoryName + mainPartName, UriKind.Relative ) );
						foreach ( XElement rel in item.Descendants( xnsRel + "Relationship" ) )
						{
							String id = (String)rel.Attribute( "Id" );
							String type = (String)rel.Attribute( "Type" );
							String target = (String)rel.Attribute( "Target" );
							if ( (String)rel.Attribute( "TargetMode" ) == "External" )
								mainPart.CreateRelationship( new Uri( target, UriKind.Absolute ), TargetMode.External, type, id );
							else
								mainPart.CreateRelationship( new Uri( target, UriKind.Relative ), TargetMode.Internal, type, id );
						}
					}
				}
			}
		}

		private Settings CreateDocSettings()
		{
			// Settings for new documents: markup-compatibility namespaces with w14 marked
			// ignorable, plus four compatibility settings under one URI.
			Settings settings1 = new Settings() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = @"w14" } };
			settings1.AddNamespaceDeclaration( @"mc", @"http://schemas.openxmlformats.org/markup-compatibility/2006" );
			settings1.AddNamespaceDeclaration( @"o", @"urn:schemas-microsoft-com:office:office" );
			settings1.AddNamespaceDeclaration( @"r", @"http://schemas.openxmlformats.org/officeDocument/2006/relationships" );
			settings1.AddNamespaceDeclaration( @"m", @"http://schemas.openxmlformats.org/officeDocument/2006/math" );
			settings1.AddNamespaceDeclaration( @"v", @"urn:schemas-microsoft-com:vml" );
			settings1.AddNamespaceDeclaration( @"w10", @"urn:schemas-microsoft-com:office:word" );
			settings1.AddNamespaceDeclaration( @"w", @"http://schemas.openxmlformats.org/wordprocessingml/2006/main" );
			settings1.AddNamespaceDeclaration( @"w14", @"http://schemas.microsoft.com/office/word/2010/wordml" );
			settings1.AddNamespaceDeclaration( @"sl", @"http://schemas.openxmlformats.org/schemaLibrary/2006/main" );

			Compatibility compatibility1 = new Compatibility();
			CompatibilitySetting compatibilitySetting1 = new CompatibilitySetting() { Name = CompatSettingNameValues.CompatibilityMode, Uri = @"http://schemas.microsoft.com/office/word", Val = @"14" };
			CompatibilitySetting compatibilitySetting2 = new CompatibilitySetting() { Name = CompatSettingNameValues.OverrideTableStyleFontSizeAndJustification, Uri = @"http://schemas.microsoft.com/office/word", Val = @"1" };
			CompatibilitySetting compatibilitySetting3 = new CompatibilitySetting() { Name = CompatSettingNameValues.EnableOpenTypeFeatures, Uri = @"http://schemas.microsoft.com/office/word", Val = @"1" };
			CompatibilitySetting compatibilitySetting4 = new CompatibilitySetting() { Name = CompatSettingNameValues.DoNotFlipMirrorIndents, Uri = @"http://schemas.microsoft.com/office/word", Val = @"1" };

			compatibility1.Append( compatibilitySetting1 );
			compatibility1.Append( compatibilitySetting2 );
			compatibility1.Append( compatibilitySetting3 );
			compatibility1.Append( compatibilitySetting4 );
			settings1.Append( compatibility1 );

			return settings1;
		}

		#region IDisposable Support
		/// <summary>
		/// Saves the registered parts and the document, then gives the rewound stream to the
		/// caller, who owns it from then on. This object keeps neither the document nor the stream,
		/// so a later Dispose leaves the stream alone. Returns null when nothing is open.
		/// </summary>
		public Stream DetachStream()
		{
			if ( _stream == null || _doc == null ) return null;
			SaveParts();
			_doc.Save();
			_doc.Dispose();
			_doc = null;
			Stream returnStream = _stream;
			returnStream.Position = 0;
			_stream = null;
			return returnStream;
		}

		private bool _disposedValue = false; // To detect redundant calls

		protected virtual void Dispose( bool disposing )
		{
			// The flag makes repeated Dispose calls no-ops; a caller-supplied stream is left open.
			if ( !_disposedValue )
			{
				if ( disposing )
				{
					if ( _doc != null )
					{
						_doc.Dispose();
						_doc = null;
					}
					if ( _stream != null )
					{
						if ( _stream != _callerStream ) _stream.Dispose();
						_stream = null;
					}
				}

				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose( true );
		}
		#endregion

		/// <summary>
		/// Empty until a caught exception stores its message; HasError tests its length.
		/// </summary>
		private string _error = "";
		private string _fileName = "";
		private Dictionary<OpenXmlPart, Object> _partsToSave = new Dictionary<OpenXmlPart, Object>();
	}
}

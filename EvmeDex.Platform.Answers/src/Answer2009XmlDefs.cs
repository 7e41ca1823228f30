/*
 * Holds the element and attribute names and the file version of the 2009 XML answer format. It
 * loads that format's XSD from an embedded resource once, on first use, and gzip-compresses or
 * decompresses byte arrays. Nothing touches the assembly resources until a caller reads
 * AnswerSchema. Compress and Uncompress do not use the schema and keep no state.
 */
using EvmeDex.Platform.Answers.Properties;
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Xml.Schema;

namespace EvmeDex.Platform.Answers
{
	public static class Answer2009XmlDefs
	{
		// Namespace URI and Prefix
		public const string NsPrefix					= "";
		public const string NamespaceUri				= "";
		/// <summary>
		/// GetManifestResourceStream matches this exact name, so it must agree with the name under
		/// which the XSD is embedded in the assembly.
		/// </summary>
		public const string SchemaResourceName			= "EvmeDex.Platform.Answers.AnswerSet_2009.xsd";

		/// <summary>
		/// PublicationOnly lets concurrent first callers each run the loader and keeps whichever
		/// result is published first; an exception is not cached, so a failed load is tried again
		/// on the next access.
		/// </summary>
		private static Lazy<XmlSchema> s_answerSchema = new Lazy<XmlSchema>(() =>
		{
			using (Stream schemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(SchemaResourceName))
			{
				// The handler turns any reported schema problem, warning or error, into an
				// exception that wraps the original and escapes from Value.
				XmlSchema schema = XmlSchema.Read(schemaStream, (s, e) => { throw new Exception(Resources.ANX_INVALID_XSD, e.Exception); });

				// Setting this after Read makes locally declared elements namespace-qualified,
				// whatever form the XSD file itself states.
				schema.ElementFormDefault = XmlSchemaForm.Qualified;
				return schema;
			}
		}, LazyThreadSafetyMode.PublicationOnly);

		public static XmlSchema AnswerSchema => s_answerSchema.Value;


		// Elements and Attributes
		public const string ANX_ANSWERSET			= @"AnswerSet";
		public const string ANX_TITLE				= @"title";
		public const string ANX_VERSION				= @"version";
		public const string ANX_USEMANGLEDNAMES		= @"useMangledNames";

		public const string ANX_ANSWER				= @"Answer";
		public const string ANX_NAME				= @"name";
		public const string ANX_SAVE				= @"save";
		public const string ANX_SAVE_TRUE			= @"true";
		public const string ANX_SAVE_FALSE			= @"false";
		public const string ANX_SAVE_NOCHANGE		= @"nochange";
		public const string ANX_UNANS				= @"unans";
		public const string ANX_USEREXTENDIBLE		= @"userExtendible";
		public const string ANX_USERMODIFIABLE		= @"userModifiable";

		public const string ANX_TEXTVAL				= @"TextValue";
		public const string ANX_NUMBERVAL			= @"NumValue";
		public const string ANX_DATEVAL				= @"DateValue";
		public const string ANX_TFVAL				= @"TFValue";
		public const string ANX_MCVAL				= @"MCValue";
		
		public const string ANX_MCVAL_SEL			= @"SelValue";
		
		public const string ANX_CLAUSELIBVAL		= @"ClauseLibValue";
		public const string ANX_CLAUSESELVAL		= @"ClauseSelValue";

		public const string ANX_DBVAL				= @"DBValue";
		public const string ANX_DBCOL				= @"DBColumn";
		public const string ANX_RPTVAL				= @"RptValue";
		public const string ANX_DOCTEXTVAL			= @"DocTextValue";


		// Clause Library and Selection mappings
		public const string ANX_CL_TITLE			= @"title";
		public const string ANX_CL_FILENAME			= @"fileName";
		public const string ANX_CL_DESCRIPTION		= @"description";
		public const string ANX_FMT					= @"fmt";
		public const string ANX_FMT_RTF				= @"rtf";
		public const string ANX_FMT_TXT				= @"txt";
		public const string ANX_FMT_WP6				= @"wp6";
		public const string ANX_FMT_DOCX			= @"docx";
		public const string ANX_FMT_UNK				= @"unk";

		public const string XML_ANS_FILE_VERSION	= @"1.1";


		/// <summary>
		/// Compress data (gzip).
		/// </summary>
		/// <param name="data">The plaintext data.</param>
		/// <returns>The gzip compressed data.</returns>
		public static byte[] Compress(byte[] data)
		{
			// using gzip
			var orgStream = new MemoryStream(data, false);
			var compStream = new MemoryStream();
			byte[] rtn;

			// Disposing the GZipStream flushes the remaining compressed data and the gzip trailer
			// into compStream, so ToArray must come after this block; ToArray still works on the
			// closed MemoryStream.
			using (var gzStream = new GZipStream(compStream, CompressionMode.Compress))
			{
				orgStream.CopyTo(gzStream);
			}

			rtn = compStream.ToArray();
			// In the gzip header, byte 8 is the extra-flags field and byte 9 the operating-system
			// field; they are rewritten only when they hold exactly these two values, and the
			// compressed body and trailer are left as they are.
			if (rtn[8] == 4 && rtn[9] == 0)
			{
				// adjust the gzip header's extra flags and OS bytes
				rtn[8] = 0;
				rtn[9] = 11;
			}

			return rtn;
		}

		/// <summary>
		/// Uncompress compressed data (gzip).
		/// </summary>
		/// <param name="data">The "compressed" gzip data.</param>
		/// <returns>The gzip data uncompressed.</returns>
		public static byte[] Uncompress(byte[] data)
		{
			var origStream = new MemoryStream(data, false);
			var uncompStream = new MemoryStream();

			// Disposing gzStream also closes origStream, while uncompStream stays open for
			// ToArray; input that is not valid gzip makes CopyTo throw.
			using (var gzStream = new GZipStream(origStream, CompressionMode.Decompress))
			{
				gzStream.CopyTo(uncompStream);
			}

			return uncompStream.ToArray();
		}
	}
}

/*
 * Converts parser errors between their transfer form and the database Error entity with its
 * ordered stack-entry rows. When saving, each stack entry becomes a compact XML string plus its
 * type name, field number and position, with an ordinal taken from its list position. When
 * loading, rows are sorted by that ordinal and each XML string is deserialized, so only the XML
 * carries an entry's content back.
 */
using EvmeDex.Platform.Database.Models;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace EvmeDex.Platform.Database.Extensions
{
    public static partial class ErrorExtensions
    {
        #region Helpers

        /// <summary>
        /// Returns null for null, empty or whitespace input, and also when the XML deserializes to
        /// something other than a ParserStackEntryDTO.
        /// </summary>
        public static ParserStackEntryDTO DeserializeParserStackEntryDTO(string stackEntry)
        {
            var serializer = new XmlSerializer(typeof(ParserStackEntryDTO));
            if (string.IsNullOrWhiteSpace(stackEntry))
            {
                return null;
            }
            using (var reader = new StringReader(stackEntry))
            {
                return serializer.Deserialize(reader) as ParserStackEntryDTO;
            }
        }

        /// <summary>
        /// Writes the entry with no XML declaration and no indentation, giving a single-line
        /// fragment that DeserializeParserStackEntryDTO reads back.
        /// </summary>
        public static string SerializeParserStackEntryDTO(ParserStackEntryDTO stackEntryDTO)
        {
            StringBuilder sb = new StringBuilder();
            var serializer = new XmlSerializer(typeof(ParserStackEntryDTO));
            using (var writer = XmlWriter.Create(new StringWriter(sb), new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = false }))
            {
                serializer.Serialize(writer, stackEntryDTO);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The row for one stack entry: its position in the error's stack, the entry's kind, its field
        /// number and position where the entry has them, and the entry itself as XML.
        /// </summary>
        private static ErrorStackEntry ToErrorStackEntry(ParserStackEntryDTO stackEntryDTO, int ordinal)
        {
            var entry = new ErrorStackEntry
            {
                Ordinal = ordinal,
                Type = stackEntryDTO.GetType().Name,
                ParseContextStack = SerializeParserStackEntryDTO(stackEntryDTO)
            };
            // Copies the field number and position out of the known entry types. The graphical
            // entry has only a position, and any other type leaves both unset, so only the XML
            // holds its data.
            switch (stackEntryDTO)
            {
                case GraphicalTemplateParserStackEntryDTO g: entry.FieldPosition = g.FieldPosition; break;
                case TextTemplateParserStackEntryDTO t: entry.FieldNumber = t.FieldNumber; entry.FieldPosition = t.FieldPosition; break;
                case ClauseParserStackEntryDTO c: entry.FieldNumber = c.FieldNumber; entry.FieldPosition = c.FieldPosition; break;
                case ComponentScriptParserStackEntryDTO s: entry.FieldNumber = s.FieldNumber; entry.FieldPosition = s.FieldPosition; break;
                case ComponentTextParserStackEntryDTO x: entry.FieldNumber = x.FieldNumber; entry.FieldPosition = x.FieldPosition; break;
            }
            return entry;
        }

        #endregion
        #region To DTO
        // Convert Error Object to DTO.
        public static ParserErrorInfoDTO ToParserErrorInfo(this Error error)
        {
            // Ordering by Ordinal restores the order the entries had in ErrorStack when
            // ToErrorObject saved them, whatever order the rows load in.
            return new ParserErrorInfoDTO()
            {
                Error = error.ErrorMsg,
                ErrorStack = error.StackEntries.OrderBy(es => es.Ordinal).Select(es => es.ToParserStackEntry()).ToList()
            };
        }
        #endregion
        #region To Db object
        // Convert DTO Object to Error Object.
        public static Error ToErrorObject(this ParserErrorInfoDTO errorDTO)
        {
            // A null message is stored as an empty string.
            string msg = errorDTO.Error ?? string.Empty;

            Error error = new Error
            {
                ErrorMsg = msg
            };
            // Ordinals start at zero and follow list order, so a three-entry stack gets 0, 1 and
            // 2.
            int pos = 0;
            foreach (var se in errorDTO.ErrorStack)
            {
                var stackEntry = ToErrorStackEntry(se, pos++);
                error.StackEntries.Add(stackEntry);
            }

            return error;
        }

        /// <summary>
        /// Only the XML column is read back; the Type, FieldNumber and FieldPosition columns play
        /// no part here.
        /// </summary>
        public static ParserStackEntryDTO ToParserStackEntry(this ErrorStackEntry stackEntry)
        {
            return DeserializeParserStackEntryDTO(stackEntry.ParseContextStack);
        }

        #endregion
    }
}

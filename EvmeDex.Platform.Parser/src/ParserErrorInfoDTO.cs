using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Data transfer object shell for ParserError - so it can be serialized.
    /// </summary>
    public class ParserErrorInfoDTO
    {
        /// <summary>
        /// Public no-arg constructor.
        /// </summary>
        public ParserErrorInfoDTO()
        {
            // Keeps the message non-null for a default DTO, matching the empty message of a
            // default ParserErrorInfo.
            this.Error = string.Empty;
            // A default DTO must hold a real list: ToParserErrorInfo enumerates ErrorStack and
            // would fail on null, and deserializers can add items to it.
            this.ErrorStack = new List<ParserStackEntryDTO>();
        }

        /// <summary>
        /// Primary constructor.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="errorStack">The stack of parser state at the time of the error.</param>
        public ParserErrorInfoDTO(string message, IEnumerable<ParserStackEntryDTO> errorStack)
        {
            // The message is stored under Error, not Message, so that is the element or member
            // name the serialized form uses.
            this.Error = message;
            // Copies into a new list, so the caller's sequence, often a lazy Select, is enumerated
            // once here and not kept.
            this.ErrorStack = new List<ParserStackEntryDTO>(errorStack);
        }

        /// <summary>
        /// The error message.
        /// </summary>
        public string Error { get; set; }
        
        /// <summary>
        /// The stack of parser state at the time of the error.
        /// </summary>
        public virtual List<ParserStackEntryDTO> ErrorStack { get; set; }

        /// <summary>
        /// Create a ParserErrorInfo from the current ParserErrorInfoDTO.
        /// </summary>
        /// <returns>A new ParserErrorInfo instance.</returns>
        public ParserErrorInfo ToParserErrorInfo() =>
            new ParserErrorInfo(this.Error, this.ErrorStack.Select(pse => pse.ToParserStackEntry()));
    }
}

using EvmeDex.Platform.Components;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Represents fielded parser error info that was produced by a Fielded Text Parser (FTParser).
    /// </summary>
    public class ParserErrorInfo
    {
        /// <summary>
        /// Public no-arg constructor.
        /// </summary>
        public ParserErrorInfo()
        {
            // Empty, not null, so a default instance can be converted to a DTO and back without a
            // null check on either field.
            this.Message = string.Empty;
            // A default ImmutableArray would throw on Select in ToParserErrorInfoDTO, so the
            // initialized Empty array is required here.
            this.ErrorStack = ImmutableArray<ParserStackEntry>.Empty;
        }

        /// <summary>
        /// Primary constructor.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="parserStack">The stack of parser state at the time of the error.</param>
        public ParserErrorInfo(string message, IEnumerable<ParserStackEntry> parserStack)
        {
            this.Message = message;
            // CreateRange copies the entries at construction, so later changes to the source
            // sequence do not alter ErrorStack; a null parserStack fails here.
            this.ErrorStack = ImmutableArray.CreateRange<ParserStackEntry>(parserStack);
        }

        /// <summary>
        /// The error message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The stack of parser state at the time of the error.
        /// </summary>
        public ImmutableArray<ParserStackEntry> ErrorStack { get; }

        /// <summary>
        /// Create a ParserErrorInfoDTO from the current ParserErrorInfo.
        /// </summary>
        /// <returns>A new ParserErrorInfoDTO instance.</returns>
        public ParserErrorInfoDTO ToParserErrorInfoDTO() =>
            new ParserErrorInfoDTO(this.Message, this.ErrorStack.Select(pse => pse.ToParserStackEntryDTO()));
    }
}

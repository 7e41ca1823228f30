using EvmeDex.Platform.Parser;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Represents the result of attempting to find and replace refs in a template, returned from a variable service. This object is not remoting- or serialization-safe. The variable service is responsible for marshaling this object to the EvmeDex Developer process and rehydrating it. Useful methods are provided to handle this behavior.
    /// </summary>
    public sealed class FindReplaceRefsResult
    {

        /// <summary>
        /// Constructs a new FindReplaceRefsResult representing a successful operation on the template at <paramref name="templateFilePath"/>.
        /// </summary>
        /// <param name="templateFilePath">The file path of the template this result represents.</param>
        public FindReplaceRefsResult(string templateFilePath)
            : this(templateFilePath, Enumerable.Empty<ParserErrorInfo>(), Enumerable.Empty<string>())
        { }

        /// <summary>
        /// Constructs a new FindReplaceRefsResult representing a failed operation.
        /// </summary>
        /// <param name="templateFilePath">The file path of the template this result represents.</param>
        /// <param name="errorMessage">The error message representing the failure.</param>
        public FindReplaceRefsResult(string templateFilePath, string errorMessage)
            : this(templateFilePath, new ParserErrorInfo[] { new ParserErrorInfo(errorMessage, Enumerable.Empty<ParserStackEntry>()) }, Enumerable.Empty<string>())
        { }

        /// <summary>
        /// Constructs a new FindReplaceRefsResult representing a failed operation.
        /// </summary>
        /// <param name="templateFilePath">The file path of the template this result represents.</param>
        /// <param name="parserErrors">The errors encountered while attempting the replacement.</param>
        public FindReplaceRefsResult(string templateFilePath, IEnumerable<ParserErrorInfo> parserErrors)
            : this(templateFilePath, parserErrors, Enumerable.Empty<string>())
        { }

        /// <summary>
        /// Constructs a new FindReplaceRefsResult representing a successful operation.
        /// </summary>
        /// <param name="templateFilePath">The file path of the template this result represents.</param>
        /// <param name="mcFormats">The MC formats encountered while attempting the replacement.</param>
        public FindReplaceRefsResult(string templateFilePath, IEnumerable<string> mcFormats)
            : this(templateFilePath, Enumerable.Empty<ParserErrorInfo>(), mcFormats)
        { }

        /// <summary>
        /// Constructs a new FindReplaceRefsResult representing either a successful or failed operation.
        /// </summary>
        /// <param name="templateFilePath">The file path of the template this result represents.</param>
        /// <param name="parserErrors">The errors encountered while attempting the replacement, if any.</param>
        /// <param name="mcFormats">The MC formats encountered while attempting the replacement, if any.</param>
        public FindReplaceRefsResult(string templateFilePath, IEnumerable<ParserErrorInfo> parserErrors, IEnumerable<string> mcFormats)
        {
            // An empty path is rejected as well as a null one, and both raise
            // ArgumentNullException rather than ArgumentException.
            if (string.IsNullOrEmpty(templateFilePath)) throw new ArgumentNullException(nameof(templateFilePath));
            // Errors must not be null, but mcFormats is not checked here, so a null mcFormats
            // fails inside ImmutableArray.CreateRange with that library's own exception.
            if (parserErrors == null) throw new ArgumentNullException(nameof(parserErrors));
            this.TemplateFilePath = templateFilePath;
            // The inputs are copied into immutable arrays, so later changes to the caller's
            // sequences never reach this result.
            this.ParserErrors = ImmutableArray.CreateRange(parserErrors);
            // The DTO round trip passes its MCFormats list straight through, so a DTO whose list
            // was set to null cannot be rehydrated.
            this.MCFormats = ImmutableArray.CreateRange(mcFormats);
        }

        /// <summary>
        /// The file path of the template this result represents.
        /// </summary>
        public string TemplateFilePath { get; }

        /// <summary>
        /// True if the operation failed; false otherwise.
        /// </summary>
        public bool HasError { get { return this.ParserErrors.Count() > 0; } }

        /// <summary>
        /// The errors encountered while attempting the replacement, if any.
        /// </summary>
        public ImmutableArray<ParserErrorInfo> ParserErrors { get; }

        /// <summary>
        /// The MC formats encountered while attempting the replacement, if any.
        /// </summary>
        public ImmutableArray<string> MCFormats { get; }

        /// <summary>
        /// Gets a copy of the current object as a data transfer object for the purpose of data transport.
        /// </summary>
        /// <returns>A copy of the current object in the form of a data transfer object.</returns>
        public FindReplaceRefsResultDTO ToFindReplaceRefsResultDTO()
        {
            // The DTO gets fresh lists, so editing them after conversion leaves this result
            // untouched. Each error is converted one by one, so a failure in ToParserErrorInfoDTO
            // aborts the whole copy.
            return new FindReplaceRefsResultDTO()
            {
                TemplateFilePath = this.TemplateFilePath,
                ParserErrors = new List<ParserErrorInfoDTO>(this.ParserErrors.Select(e => e.ToParserErrorInfoDTO())),
                MCFormats = new List<string>(this.MCFormats)
            };
        }

    }
}

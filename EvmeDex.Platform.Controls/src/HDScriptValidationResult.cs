/*
 * Bundles a validation error with its editor and the time of the request.
 */
using System;

namespace EvmeDex.Platform.Controls
{
    public class HDScriptValidationResult
    {
        public HDScriptEditor Editor { get; set; }

        public DateTime RequestTimeStamp { get; set; }

        public HDScriptValidationError Error { get; set;}
    }
}

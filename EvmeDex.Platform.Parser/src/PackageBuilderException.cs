/*
 * Carries the error messages from package building; a null collection is rejected with
 * ArgumentNullException.
 */
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Parser
{
    public class PackageBuilderException : Exception
    {
        public PackageBuilderException(IEnumerable<string> errors)
        {
            Errors = errors ?? throw new ArgumentNullException(nameof(errors));
        }

        public IEnumerable<string> Errors { get; }
    }
}

/*
 * Joins a sequence of errors into multi-line log text, one prefixed, escaped message per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser {
        public static class ErrorInfoExtensions {
        public static string ToLogEntry(this IEnumerable<ErrorInfo> errors, string prefix = "") {
            if (errors == null) throw new ArgumentNullException(nameof(errors));
            
            // Each line is the prefix, " --- ", then the escaped message; a trailing newline is
            // always appended, so an empty sequence yields just a newline.
            return string.Join(Environment.NewLine, errors.Select(e => prefix + " --- " + Json.Escape(e.Message, false))) + Environment.NewLine;
        }
    }
}

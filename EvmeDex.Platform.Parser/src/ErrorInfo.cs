/*
 * Holds a parse error message together with a filtered copy of the parser context stack that was
 * active when the error arose. The constructors keep only template, clause, variable-list and
 * component contexts. Top is therefore the last kept entry, and FieldNumber, ComponentName and
 * TopAsStackEntry all read from it. Equality checks the message first and then compares the stored
 * stacks with ==, while hashing uses the message alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
    public class ErrorInfo : IEquatable<ErrorInfo>
    {
        /// <summary>
        /// The last entry is treated as the innermost context, and the list is not changed after
        /// construction.
        /// </summary>
        private readonly ReadOnlyList<ParseContext> _parserStack;

        public ErrorInfo(string message)
            : this(message, Enumerable.Empty<ParseContext>())
        {
        }

        public ErrorInfo(string message, IEnumerable<ParseContext> parserStack)
        {
            // A null stack is rejected, but a null message becomes empty, so Message is never null
            // and GetHashCode can rely on it.
            if (parserStack == null)
            {
                throw new ArgumentNullException("parserStack");
            }

            Message = message ?? String.Empty;
            // Only these six context types are kept, and all others are dropped. If none of the
            // input entries match, the list is empty and Top returns null.
            _parserStack = new ReadOnlyList<ParseContext>(parserStack.Where(pc => pc.ContextType == ParseContextType.GraphicTmpl
                                                                                  || pc.ContextType == ParseContextType.TextTmpl
                                                                                  || pc.ContextType == ParseContextType.Clause
                                                                                  || pc.ContextType == ParseContextType.VariableList
                                                                                  || pc.ContextType == ParseContextType.ComponentScript
                                                                                  || pc.ContextType == ParseContextType.ComponentText));
        }

        /// <summary>
        /// Copies the given ErrorInfo, making a fresh copy of its stack.
        /// If newItemFilePath is non-null, the copy of its stack will use this path instead of the original's stack path
        /// </summary>
        public ErrorInfo(ErrorInfo other, string newItemFilePath = null)
        {
            if (ReferenceEquals(other, null))
            {
                throw new ArgumentNullException("other");
            }

            Message = other.Message;
            // The stack is not filtered again here because the source was already filtered on
            // construction. Each entry is passed through DeepCopy with newItemFilePath.
            _parserStack = new ReadOnlyList<ParseContext>(other._parserStack.Select(pc => pc.DeepCopy(newItemFilePath)));
        }

        public string Message { get; }
        public IEnumerable<ParseContext> ParserStack => _parserStack;
        /// <summary>
        /// Returns null when the filtered stack is empty.
        /// </summary>
        public ParseContext Top => _parserStack.LastOrDefault();
        public ParserStackEntry TopAsStackEntry
        {
            get
            {
                var top = Top;
                // Returns null instead of converting when no context was kept.
                return top != null ? CParser.ToParserStackEntry(top) : null;
            }
        }

        public int FieldNumber => GetFieldNumber(Top);

        static public int GetFieldNumber(ParseContext parseContext)
        {
            // Only text contexts yield a field number. Any other context, or null, fails the
            // as-cast and gives 0.
            var textContext = parseContext as TextParseContext;
            if (textContext == null)
            {
                return 0;
            }
            var start = new int[2];
            // The context fills a two-slot array, and only the first slot is returned as the field
            // number.
            textContext.GetTextContextArray(start, 2);
            return start[0];
        }

        public string ComponentName
        {
            get
            {
                var curr = Top;
                if (curr == null)
                {
                    return string.Empty;
                }
                // The casts rely on ContextType matching the concrete class. Template and clause
                // contexts fall to the default case and give an empty string.
                switch (curr.ContextType)
                {
                    case ParseContextType.VariableList:
                        return ((VariableListParseContext)curr).GetCompName();
                    case ParseContextType.ComponentScript:
                        return ((CompScriptParseContext)curr).GetCompName();
                    case ParseContextType.ComponentText:
                        return ((CompTextParseContext)curr).GetCompName();
                    default:
                        return string.Empty;
                }
            }
        }

        public override string ToString()
        {
            return Message;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ErrorInfo);
        }

        public bool Equals(ErrorInfo other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Messages must match exactly before the stacks are compared.
            if (Message != other.Message)
            {
                return false;
            }

            return _parserStack == other._parserStack;
        }

        public override int GetHashCode()
        {
            // Objects that are equal must share a message, so hashing the message alone keeps
            // equal objects in the same bucket.
            return Message.GetHashCode();
        }

        public static bool Equals(ErrorInfo a, ErrorInfo b)
        {
            // Two nulls count as equal, and a null never equals a non-null instance.
            return !ReferenceEquals(a, null) ? a.Equals(b) : ReferenceEquals(b, null);
        }

        public static bool operator ==(ErrorInfo a, ErrorInfo b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(ErrorInfo a, ErrorInfo b)
        {
            return !Equals(a, b);
        }
    }
}

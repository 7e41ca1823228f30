/*
 * Answers whether each merge-field setting still holds its default value: an empty string, zero,
 * or left alignment. It also reads a Variable's default field width, fill character and alignment,
 * falling back to zero, '\0' and left when no variable is given. Two aggregate checks combine the
 * single-setting predicates.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Services {
    public sealed class AdvancedMergeFieldService : IAdvancedMergeFieldService {
        private const char EmptyFillChar = '\0';

        public bool IsDefaultFormat(string f) {
            return f == string.Empty;
        }

        public bool IsDefaultUnAnsText(string t) {
            return t == string.Empty;
        }

        public bool IsDefaultFieldWidth(int w) {
            return w == 0;
        }

        /// <summary>
        /// The parameter is an int, so a char such as a variable's DefFillChar converts implicitly,
        /// and '\0' counts as the default.
        /// </summary>
        public bool IsDefaultFillChar(int c) {
            return c == 0;
        }

        public bool IsDefaultAlignment(TextualField.Align a) {
            return a == TextualField.Align.Left;
        }

        public bool IsDefaultAlignment(MergeAlignment a) {
            return a == MergeAlignment.Left;
        }

        public bool IsDefaultFontName(string f) {
            return f == string.Empty;
        }

        public int DefaultFieldWidthEx(Variable v) {
            if (v == null) {
                return 0;
            }
            return v.DefFieldWidth;
        }

        public char DefaultFillCharacter(Variable v) {
            if (v == null) {
                return EmptyFillChar;
            }
            return v.DefFillChar;
        }

        public TextualField.Align DefaultAlignment(Variable v) {
            if (v == null) {
                return TextualField.Align.Left;
            }
            // The variable's MergeAlignment goes through ConvertAlignment, so any value other than
            // Right comes back as Left.
            return ConvertAlignment(v.DefAlignment);
        }

        /// <summary>
        /// Right is the only value that maps to Right; every other MergeAlignment value, including
        /// Center-like values if present, yields Left.
        /// </summary>
        public TextualField.Align ConvertAlignment(MergeAlignment a) {
            TextualField.Align result = TextualField.Align.Left;
            if (a == MergeAlignment.Right) {
                result = TextualField.Align.Right;
            }
            return result;
        }

        /// <summary>
        /// v must be non-null, since its properties are read directly. This differs from
        /// VariableHasNonDefaultFieldProperties only in ignoring DefFormat.
        /// </summary>
        public bool VariableHasNonDefaultAdvancedProperties(Variable v) {
            return !IsDefaultUnAnsText(v.DefUnansText) || !IsDefaultFieldWidth(v.DefFieldWidth) || !IsDefaultFillChar(v.DefFillChar) || !IsDefaultAlignment(v.DefAlignment);
        }

        public bool VariableHasNonDefaultFieldProperties(Variable v) {
            return !IsDefaultFormat(v.DefFormat) || !IsDefaultUnAnsText(v.DefUnansText) || !IsDefaultFieldWidth(v.DefFieldWidth) || !IsDefaultFillChar(v.DefFillChar) || !IsDefaultAlignment(v.DefAlignment);
        }
    }
}

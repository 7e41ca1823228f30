/*
 * Builds a plain-text dump of named values for diagnostics. The static Q overloads turn strings,
 * chars, flags, collections and enum values into display text, and show null as the word null. The
 * Add overloads pair a field name with that text and pass it to AddRaw, which writes name=value
 * items onto the current line. Items on one line are joined by ", ", each line starts with Indent
 * tabs, and NewLine ends the line. ToString returns everything appended so far, since the builder
 * is never cleared.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Hd = EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Utility {
    public class DumpBuilder {
        #region Formatting functions (Q is for quote)
        public static string Q(string s) {
            return s == null ? "null" : Util.InQuotes(Json.Escape(s));
        }
        public static string Q(char ch) {
            return ch == '\0' ? "'\\0'" : "'" + Json.Escape(ch.ToString()) + "'";
        }
        public static string Q(bool b) {
            return b ? "true" : "false";
        }
        public static string Q(DateTime? dt) {
            return dt == null ? "null" : dt.ToString();
        }
        /// <summary>
        /// Prefixes the element count so null and empty arrays print differently: null gives "null"
        /// and an empty array gives "[Length=0]". For {"a","b"} the result is "[Length=2, ", then
        /// Q("a"), ", ", Q("b") and "]".
        /// </summary>
        public static string Q(string[] a) {
            if (a == null)
                return "null";

            StringBuilder sb = new StringBuilder();
            sb.Append("[Length=" + a.Length);

            for (int i = 0; i < a.Length; ++i) {
                sb.Append(", ");
                sb.Append(Q(a[i]));
            }

            sb.Append("]");
            return sb.ToString();
        }
        public static string Q(List<string> list) {
            if (list == null)
                return "null";

            StringBuilder sb = new StringBuilder();
            sb.Append("[Count=" + list.Count);

            for (int i = 0; i < list.Count; ++i) {
                sb.Append(", ");
                sb.Append(Q(list[i]));
            }

            sb.Append("]");
            return sb.ToString();
        }
        /// <summary>
        /// Unlike the array and list forms, this prints no count, because the sequence is walked
        /// only once. The first flag keeps ", " off the first item, and an empty sequence gives
        /// "[]".
        /// </summary>
        public static string Q(IEnumerable<string> list) {
            if (list == null)
                return "null";

            StringBuilder sb = new StringBuilder();
            bool first = true;

            sb.Append("[");
            foreach (var s in list) {
                if (!first) {
                    sb.Append(", ");
                }
                first = false;
                sb.Append(Q(s));
            }

            sb.Append("]");
            return sb.ToString();
        }
        /// <summary>
        /// Keys are escaped but not passed through Q, while values go through Q, so a null value
        /// prints as null. Pairs appear in the dictionary's own enumeration order.
        /// </summary>
        public static string Q(Dictionary<string, string> dict) {
            if (dict == null)
                return "null";

            StringBuilder sb = new StringBuilder();
            sb.Append("{Count=" + dict.Count);

            foreach (var kvp in dict) {
                sb.Append(", ");
                sb.Append(Json.Escape(kvp.Key));
                sb.Append("=");
                sb.Append(Q(kvp.Value));
            }

            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Joins flag names with "|", writing the separator only before the second and later names.
        /// </summary>
        static void Append(StringBuilder sb, string s) {
            if (sb.Length > 0)
                sb.Append("|");
            sb.Append(s);
        }

        public static string Q(HF_FLDTYPE ft) {
            switch (ft) {
                case HF_FLDTYPE.EDIT:     return "Edit";
                case HF_FLDTYPE.CHECKBOX: return "Checkbox";
                case HF_FLDTYPE.RESOURCE: return "Resource";
                case HF_FLDTYPE.CONTROL:  return "Control";
                default:                  return "unknown";
            }
        }

        /// <summary>
        /// Each set flag adds its name in a fixed order, so EDIT and CONTROL together give
        /// "{Edit|Control}" and no known flag gives "{}". Bits other than these four are dropped.
        /// </summary>
        public static string Q(HF_FLDTYPES ft) {
            StringBuilder sb = new StringBuilder();

            if ((ft & HF_FLDTYPES.EDIT) != 0)
                Append(sb, "Edit");

            if ((ft & HF_FLDTYPES.CHECKBOX) != 0)
                Append(sb, "Checkbox");

            if ((ft & HF_FLDTYPES.RESOURCE) != 0)
                Append(sb, "Resource");

            if ((ft & HF_FLDTYPES.CONTROL) != 0)
                Append(sb, "Control");

            return "{" + sb.ToString() + "}";
        }

        public static string Q(HF_DSPTYPE dt) {
            switch (dt) {
                case HF_DSPTYPE.TEXT:            return "Text";
                case HF_DSPTYPE.IMAGE:           return "Image";
                case HF_DSPTYPE.BARCODE:         return "Barcode";
                case HF_DSPTYPE.STRIKETHROUGH:   return "Strike-through";
                case HF_DSPTYPE.CIRCLED:         return "Circled";
                default:                         return "unknown";
            }
        }

        public static string Q(HF_DSPTYPES dt) {
            StringBuilder sb = new StringBuilder();

            if ((dt & HF_DSPTYPES.TEXT) != 0)
                Append(sb, "Text");

            if ((dt & HF_DSPTYPES.IMAGE) != 0)
                Append(sb, "Image");

            if ((dt & HF_DSPTYPES.BARCODE) != 0)
                Append(sb, "Barcode");

            if ((dt & HF_DSPTYPES.STRIKETHROUGH) != 0)
                Append(sb, "Strike-through");

            if ((dt & HF_DSPTYPES.CIRCLED) != 0)
                Append(sb, "Circled");

            return "{" + sb.ToString() + "}";
        }
        #endregion Formatting functions

        /// <summary>
        /// _lineLength counts the characters written on the current line, tabs included. Zero marks
        /// a line with nothing on it yet, which tells AddRaw to write the indent.
        /// </summary>
        StringBuilder _sb;
        int _lineLength;

        public DumpBuilder(int indent = 0) {
            _sb = new StringBuilder();
            _lineLength = 0;
            this.Indent = indent;
        }

        public int Indent { get; set; }

        #region Add() functions
        /// <summary>
        /// Emits a line break only after something has been written, so early calls add no blank
        /// lines. It always resets _lineLength, so the next item starts with the indent.
        /// </summary>
        public void NewLine() {
            if (_sb.Length > 0) {
                _sb.AppendLine();
            }
            _lineLength = 0;
        }

        /// <summary>
        /// On a fresh line the Indent tabs go first and _lineLength becomes Indent. The ", "
        /// separator is written only when the line already holds more than the indent, so an empty
        /// first item leaves no separator before the next one.
        /// </summary>
        public void AddRaw(string s) {
            if (_lineLength == 0) {
                _sb.Append('\t', Indent);
                _lineLength = Indent;
            }
            else if (_lineLength > Indent) {
                _sb.Append(", ");
                _lineLength += 2;
            }

            _sb.Append(s);
            _lineLength += s.Length;
        }

        /// <summary>
        /// Goes through the one-argument AddRaw for the escaped name so the indent and separator
        /// rules run once. It then writes "=" and the already formatted value directly, adding the
        /// value's length plus one for "=" to _lineLength.
        /// </summary>
        public void AddRaw(string name, string s) {
            AddRaw(Json.Escape(name));
            _sb.Append("=");
            _sb.Append(s);
            _lineLength += (s.Length + 1);
        }

        public void Add(string name, string text) {
            AddRaw(name, Q(text));
        }

        public void Add(string name, char ch) {
            AddRaw(name, Q(ch));
        }

        public void Add(string name, bool b) {
            AddRaw(name, Q(b));
        }

        public void Add(string name, short i) {
            AddRaw(name, i.ToString());
        }

        public void Add(string name, int i) {
            AddRaw(name, i.ToString());
        }

        /// <summary>
        /// Numbers use ToString without a culture, so the decimal mark follows the current culture.
        /// </summary>
        public void Add(string name, double d) {
            AddRaw(name, d.ToString());
        }

        public void Add(string name, DateTime? dt) {
            AddRaw(name, Q(dt));
        }

        public void Add(string name, string[] s) {
            AddRaw(name, Q(s));
        }

        public void Add(string name, Dictionary<string, string> dict) {
            AddRaw(name, Q(dict));
        }
        #endregion Add() functions

        public override string ToString() {
            return _sb.ToString();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace EvmeDex.Platform.Utility
{

    public static partial class Util
    {

        /// <summary>
        /// Returns the path and filename for the currently-executing assembly.
        /// </summary>
        public static string GetExecutingAssemblyFilePath()
        {
            // Going through UriBuilder turns a file: code base into a local path, so escaped
            // characters such as %20 become plain characters.
            UriBuilder builder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return builder.Uri.LocalPath;
        }

        /// <summary>
        /// Returns the folder (ending without '\') for the currently-executing assembly.
        /// </summary>
        /// <returns>The folder (ending without '\') for the currently-executing assembly.</returns>
        public static string GetCurrentAssemblyFolder()
        {
            return System.IO.Path.GetDirectoryName(GetCurrentAssemblyFilePath());
        }

        /// <summary>
        /// Returns the "project" folder of the currently-executing assembly.  If the current assembly
        /// is executing within a development folder, this will return the folder containing the project files.
        /// E.g. if the folder "[SolutionFolder]\ProjFolder\bin\Debug" contains the executable, this returns
        /// "[SolutionFolder]\ProjFolder". 
        /// Ending slash removed.
        /// </summary>
        /// <returns>The project folder.</returns>
        public static string GetCurrentAssemblyProjectFolder()
        {
            return TrimFolder(GetCurrentAssemblyFolder());
        }

        /// <summary>
        /// Returns the "solution" folder of the currently-executing assembly.  If the current assembly
        /// is executing within a development folder, this will return the folder containing the solution files.
        /// E.g. if the folder "[SolutionFolder]\ProjFolder\bin\Debug" contains the executable, this returns
        /// "[SolutionFolder]". 
        /// Ending slash removed.
        /// </summary>
        /// <returns>The solution folder.</returns>
        public static string GetCurrentAssemblySolutionFolder()
        {
            string projectName = "\\" + System.IO.Path.GetFileNameWithoutExtension(GetCurrentAssemblyFilePath());
            string projFolder = GetCurrentAssemblyProjectFolder();
            // The project name is taken from the assembly file name. The project folder is cut
            // back only when its last segment matches that name, and otherwise it is returned
            // unchanged.
            return projFolder.EndsWith(projectName) ? projFolder.Substring(0, projFolder.Length - projectName.Length) : projFolder;
        }

        /// <summary>
        /// Returns the "short name" of the current assembly.
        /// E.g. if <Assembly project name> is 'GLib', the display name will be 
        /// 'GLib, Version=1.0.4678.29417, Culture=neutral, processorArchitecture=MSIL', and this function 
        /// will return 'GLib'.
        /// </summary>
        public static string GetCurrentAssemblyName()
        {
            string fullName = Assembly.GetExecutingAssembly().FullName;
            int commaPos = fullName.IndexOf(',');
            // A comma at index 0 would give an empty name, so in that case the full name is
            // returned unchanged.
            return commaPos > 0 ? fullName.Substring(0, commaPos) : fullName;
        }

        /// <summary>
        /// Returns true if the folder path ends with "\bin\Debug" or "\bin\Release" (ignoring a trailing '\').
        /// </summary>
        public static bool IsDevelopmentFolder(string folder)
        {
            // Ignore trailing backslash
            string fldr = folder;
            if (string.IsNullOrEmpty(folder))
                return false;
            // Forward slashes are normalised and trailing backslashes dropped, so
            // "C:/x/bin/Debug/" also matches. The comparison is case-sensitive, so "\bin\debug"
            // does not match.
            fldr = folder.Replace("/", @"\").TrimEnd('\\');
            return fldr.EndsWith(@"\bin\Debug") || fldr.EndsWith(@"\bin\Release");
        }

        private static string TrimFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return folder;

            // After forward slashes are normalised, only "...\Debug" or "...\Release" is stripped,
            // along with a "\bin" segment directly before it. A path without that ending is
            // returned exactly as it was given.
            string fldr = folder.Replace("/", @"\");
            
            // Remove possible ending backslash
            if (folder.EndsWith(@"\"))
                fldr = fldr.Substring(0, folder.Length-1);

            // If the trailing portion of the path is .[]\bin\[Debug|Release], return the
            // portion of the path that preceded it.
            if (fldr.EndsWith(@"\Debug"))
            {
                fldr = fldr.Substring(0, fldr.Length - @"\Debug".Length);
                if (fldr.EndsWith(@"\bin"))
                    fldr = fldr.Substring(0, fldr.Length - @"\bin".Length);
                return fldr;
            }

            // If the trailing portion of the path is .[]\bin\[Debug|Release], return the
            // portion of the path that preceded it.
            if (fldr.EndsWith(@"\Release"))
            {
                fldr = fldr.Substring(0, fldr.Length - @"\Release".Length);
                if (fldr.EndsWith(@"\bin"))
                    fldr = fldr.Substring(0, fldr.Length - @"\bin".Length);
                return fldr;
            }

            return folder;
        }

        /// <summary>
        /// Maps a type to its C# equivalent.
        /// </summary>
        /// <param name="t">A type.</param>
        /// <returns>The name of the type in C#.</returns>
        public static string GetCSharpTypeName(Type t)
        {
            #region primitives
            if (t == typeof(bool))
                return "bool";
            if (t == typeof(sbyte))
                return "sbyte";
            if (t == typeof(byte))
                return "byte";
            if (t == typeof(short))
                return "short";
            if (t == typeof(ushort))
                return "ushort";
            if (t == typeof(int))
                return "int";
            if (t == typeof(uint))
                return "uint";
            if (t == typeof(long))
                return "long";
            if (t == typeof(ulong))
                return "ulong";
            if (t == typeof(float))
                return "float";
            if (t == typeof(double))
                return "double";
            if (t == typeof(decimal))
                return "decimal";
            if (t == typeof(char))
                return "char";
            if (t == typeof(string))
                return "string";
            #endregion primitives

            // Arrays are described through their element type, so int[] becomes "int[]". A
            // multi-dimensional array also ends in a single "[]".
            if (t.IsArray)
                return GetCSharpTypeName(t.GetElementType()) + "[]";

            if (t.IsGenericType)
            {
                // A generic type name carries a backtick and an arity, as in "List`1". It is cut
                // at the backtick and the arguments are rebuilt recursively, so List<int> becomes
                // "List<int>". Nullable<T> is written as "T?" instead.
                int idx = t.Name.IndexOf('`');
                string s = idx > 0 ? t.Name.Substring(0, idx) : t.Name;
                if (s != "Nullable")
                {
                    s += '<';
                    for (idx = 0; idx < t.UnderlyingSystemType.GenericTypeArguments.Length; idx++)
                    {
                        if (idx > 0)
                            s += ", ";
                        s += GetCSharpTypeName(t.UnderlyingSystemType.GenericTypeArguments[idx]);
                    }
                    s += '>';
                    return s;
                }
                return GetCSharpTypeName(t.UnderlyingSystemType.GenericTypeArguments[0]) + "?";
            }

            // Any other type falls back to its short reflection name, so System.Object appears as
            // "Object", not "object".
            return t.Name;
        }

        /// <summary>
        /// Returns the "advertisable" flags, such as "public" or "protected", for the given type.
        /// </summary>
        /// <param name="t">A type.</param>
        /// <param name="ignorePublic">True iff you don't want "public" in the returned type name.</param>
        /// <returns>The "advertisable" flags, such as "public" or "protected", for the given type.</returns>
        public static string GetTypeFlags(Type t, bool ignorePublic = false)
        {
            var sb = new StringBuilder();

            TypeAttributes attributes = t.Attributes;
            // The visibility checks run in order, and the first matching value decides the
            // modifier.
            TypeAttributes visibility = attributes & TypeAttributes.VisibilityMask;
            if (visibility == TypeAttributes.Public || visibility == TypeAttributes.NestedPublic)
                sb.Append(ignorePublic ? "" : "public ");
            else if (visibility == TypeAttributes.NestedFamORAssem)
                sb.Append("protected internal ");
            else if (visibility == TypeAttributes.NestedFamily)
                sb.Append("protected ");
            else
                sb.Append("private ");

            // sealed is written before the kind, so a sealed class comes out as "sealed class ".
            if (t.IsSealed)
                sb.Append("sealed ");
            if (t.IsClass)
                sb.Append("class ");
            else if (t.IsEnum)
                sb.Append("enum ");
            else if (t.IsValueType)
                sb.Append("struct ");

            return sb.ToString();
        }

        /// <summary>
        /// Lists the given type, indented appropriately, plus all its (public) properties and 
        /// recursively all its derived types and those types properties.
        /// </summary>
        /// <param name="text">The listing will be appended to this object.</param>
        /// <param name="t">The base type to report.</param>
        /// <param name="dict">A dictionary of reported properties.</param>
        /// <param name="indent">Amount of tab indentation.</param>
        private static void ListType(StringBuilder text, Type t, Dictionary<string, bool> dict = null, int indent = 0)
        {
            // The whole assembly is enumerated on every recursive call, so the cost grows with the
            // number of types times the depth of the hierarchy.
            Type[] types = Assembly.GetAssembly(t).GetTypes();
            PropertyInfo[] props = t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);

            // Clone the dictionary AND it's contents.
            dict = dict != null ? new Dictionary<string, bool>(dict) : new Dictionary<string, bool>();

            // Indent the type name
            text.Append('\t', indent);
            text.Append(GetTypeFlags(t, true));
            text.AppendLine(t.Name);

            // Add properties for this type.
            string s;
            foreach (var p in props)
            {
                s = GetCSharpTypeName(p.PropertyType) + " " + p.Name;
                // The key is the type plus the name, so a property already listed on a base type
                // is not repeated for derived types. A property with the same name but a different
                // type is still listed.
                if (!dict.ContainsKey(s))
                {
                    dict[s] = true;
                    text.Append('\t', indent + 1);
                    text.AppendLine(s);
                }
            }

            // Recurse for immediate derived classes
            foreach (var d in types)
            {
                // Only direct subclasses found in the same assembly as t are visited. Types
                // derived in other assemblies never appear.
                if (d.BaseType == t)
                    ListType(text, d, dict, indent + 1);
            }
        }

        /// <summary>
        /// Generates a listing of a class and all its derived classes, with all publicly-exposed properties.
        /// </summary>
        /// <param name="baseType">The base type to list.</param>
        /// <returns>A report as a multi-line string.</returns>
        public static string ReportPublicProperties(Type baseType)
        {
            var text = new StringBuilder();
            ListType(text, baseType);
            return text.ToString();
        }

        /// <summary>
        /// Returns up to 'len' characters in the string 's'.  Returns 's' unchanged if it is null or empty,
        /// and an empty string if len <= 0.
        /// </summary>
        /// <param name="s">Input string</param>
        /// <param name="len">Length of output string</param>
        /// <returns>The clipped string</returns>
        public static string Clip(this string s, int len)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            // A null or empty input is returned as it is even when len is negative. Only a
            // non-empty string gives string.Empty for len <= 0.
            if (len <= 0)
                return string.Empty;
            if (len >= s.Length)
                return s;
            return s.Substring(0, len);
        }

        /// <summary>
        /// Encloses the given string in double quotes. Throws if 's' is null.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>The string enclosed in double quotes.</returns>
        public static string InQuotes(string s)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            return $"\"{s}\"";
        }

        /// <summary>
        /// Removes trailing zeroes from string.
        /// </summary>
        /// <param name="s">A string</param>
        /// <returns>The given string with trailing zeroes removed.</returns>
        public static string TrimZeroes(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            var start = 0;
            var len = s.Length;

            // Find the decimal point, if any.
            while (start < len && s[start] != '.')
                start++;
            // Zeros are stripped only past the decimal point: the loop stops at start, which is
            // the index of '.' or the length when there is none.
            while (len > start && s[len - 1] == '0')
                len--;

            // If there's nothing left after the '.', remove it as well.
            if (len > start && s[len - 1] == '.')
                len--;

            // A string that shrinks to nothing, such as "." or ".000", gives "0", and so does "-0"
            // left from "-0.000". Nothing is removed from the digits before the '.', so "100"
            // stays "100" because no '.' is found.
            return (len == 0 || (len == 2 && s[0] == '-' && s[1] == '0')) ? "0" : (len < s.Length) ? s.Substring(0, len) : s;
        }

        public static string DoubleToStr(double d, int prec)
        {
            // InvariantCulture always makes the decimal separator '.'. "F" rounds to exactly prec
            // digits, for example 2.5 with prec 0 gives "3".
            return d.ToString("F" + prec.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string BoolToStr(bool b)
        {
            return b ? "true" : "false";
        }
        
        /// <summary>
        /// Reduces multiple whitespace characters in string to a single ' ' (space).
        /// Also removes any leading or trailing whitespace.
        /// </summary>
        /// <param name="s">A string.</param>
        /// <returns>The string with only single space chars separating original tokens.</returns>
        public static string TrimName(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            var trimmed = s.Trim();
            var len = trimmed.Length;
            if (len == 0)
                return trimmed;

            var sb = new StringBuilder(len);
            // Starting lastCh as a space would drop leading whitespace. Trim has already removed
            // it, so the output never starts or ends with a space.
            var lastCh = ' ';
            char ch;
            for (var idx = 0; idx < len; idx++)
            {
                ch = trimmed[idx];
                // Control characters below a space are treated as whitespace as well, so a run
                // such as "\t\r\n" collapses into a single space.
                if (ch <= ' ' || char.IsWhiteSpace(ch))
                {
                    ch = ' ';
                    if (lastCh != ' ')
                    {
                        sb.Append(ch);
                        lastCh = ch;
                    }
                }
                else
                {
                    sb.Append(ch);
                    lastCh = ch;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Removes separator characters for all runs greater than 1. Also removes separator characters that appear at the start or end of the string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>The string with separator characters removed as necessary.</returns>
        public static string TrimSeparators(string s, char sepCh)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            var len = s.Length;
            var sb = new StringBuilder(len);
            // Starting lastCh as the separator drops any separators at the start. A run of
            // separators keeps only its first one, and the trailing one is removed after the loop,
            // so ",,a,,b," becomes "a,b".
            var lastCh = sepCh;
            char ch;
            for (var idx = 0; idx < len; idx++)
            {
                ch = s[idx];
                if (ch == sepCh)
                {
                    if (lastCh != sepCh)
                    {
                        sb.Append(ch);
                        lastCh = ch;
                    }
                }
                else
                {
                    sb.Append(ch);
                    lastCh = ch;
                }
            }

            // Remove final sepCh if present.
            if (sb.Length > 0 && sb[sb.Length - 1] == sepCh)
                sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        /// <summary>
        /// Translates newlines, if any, to use 0xD (CR) only
        /// </summary>
        /// <param name="s">The string in which to enforce newlines</param>
        /// <returns>The string with newlines, if any, set to CR</returns>
        public static string EnforceCR(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            int len = s.Length;
            var sb = new StringBuilder(len);
            bool translated = false;
            char ch;
            for (int idx = 0; idx < len; idx++)
            {
                ch = s[idx];
                // A CRLF pair becomes a single CR, and a lone CR is copied unchanged. The original
                // instance is returned when nothing was translated.
                if (ch == '\r' && ((idx < len - 1) && s[idx + 1] == '\n'))
                {
                    sb.Append('\r');
                    idx++;
                    translated = true;
                }
                else if (ch == '\n')
                {
                    sb.Append('\r');
                    translated = true;
                }
                else
                    sb.Append(ch);
            }
            return translated ? sb.ToString() : s;
        }

        /// <summary>
        /// Translates newlines, if any, to use 0xA (LF) only
        /// </summary>
        /// <param name="s">The string in which to enforce newlines</param>
        /// <returns>The string with newlines, if any, set to LF</returns>
        public static string EnforceLF(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            int len = s.Length;
            var sb = new StringBuilder(len);
            bool translated = false;
            char ch;
            for (int idx = 0; idx < len; idx++)
            {
                ch = s[idx];
                // Both CRLF and a lone CR become LF, so every kind of break ends up as a single
                // LF.
                if (ch == '\r' && ((idx < len - 1) && s[idx + 1] == '\n'))
                {
                    sb.Append('\n');
                    idx++;
                    translated = true;
                }
                else if (ch == '\r')
                {
                    sb.Append('\n');
                    translated = true;
                }
                else
                    sb.Append(ch);
            }
            return translated ? sb.ToString() : s;
        }

        /// <summary>
        /// Translates newlines, if any, to use 0xD 0xA (CRLF) only
        /// </summary>
        /// <param name="s">The string in which to enforce newlines</param>
        /// <returns>The string with newlines, if any, set to CR LF</returns>
        public static string EnforceCRLF(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            int len = s.Length;
            var sb = new StringBuilder(len);
            bool translated = false;
            char ch;
            for (int idx = 0; idx < len; idx++)
            {
                ch = s[idx];
                // An existing CRLF pair is copied through unchanged and skipped as a unit.
                if (ch == '\r' && ((idx < len - 1) && s[idx + 1] == '\n'))
                {
                    sb.Append('\r');
                    sb.Append('\n');
                    idx++;
                }
                else if (ch == '\r' || ch == '\n')
                {
                    sb.Append('\r');
                    sb.Append('\n');
                    translated = true;
                }
                else
                    sb.Append(ch);
            }
            return translated ? sb.ToString() : s;
        }

        /// <summary>
        /// Returns the lines of the given string, split at CR, LF or CRLF.
        /// This is useful for iterating over the lines in, say, a log file.
        /// </summary>
        /// <param name="s">A string of lines separated by CR or LF</param>
        /// <returns>A line.</returns>
        public static IEnumerable<string> GetLines(string s)
        {
            // Is there anything to work with?
            if (s == null)
                throw new ArgumentNullException(nameof(s));

            var n = s.Length;
            var sb = new StringBuilder();

            for (var i = 0; i < n; i++)
            {
                char ch = s[i];
                // CRLF is consumed as one break, so "a\r\nb" gives "a" and "b" with no empty line
                // between them. A lone CR or LF also ends a line.
                if (ch == '\r' && i < n - 1 && s[i + 1] == '\n')
                {
                    // Windows-style EOL -- treat it all as a unit.
                    yield return sb.ToString();
                    sb.Clear();
                    i++;
                }
                else if (ch == '\r' || ch == '\n')
                {
                    // CR or LF alone
                    yield return sb.ToString();
                    sb.Clear();
                }
                else
                    sb.Append(ch);
            }

            // return final line, which may not terminate with EOL
            if (sb.Length > 0)
                yield return sb.ToString();
        }

        /// <summary>
        /// Returns the index of the start of the line that contains the specified position in the given string.
        /// </summary>
        /// <param name="s">A string</param>
        /// <param name="pos">An index into the string.</param>
        /// <returns>The index at which the line starts.</returns>
        public static int GetLineStart(string s, int pos)
        {
            if (s == null)
                return 0;

            // The position is clamped to 0..s.Length, so a negative or oversized pos never indexes
            // outside the string. If pos lands on the LF of a CRLF pair, it steps back onto the CR
            // so that pair is treated as the end of the previous line. For example, in "ab\r\ncd",
            // pos 3 becomes 2, and the scan below returns 0.
            pos = Math.Max(0, Math.Min(pos, s.Length));
            if (pos > 0 && s[pos - 1] == '\r' && pos < s.Length && s[pos] == '\n')
                pos--;
            // The scan walks back until the character before pos is a CR or LF, so the result is
            // always 0 or the index just after a line break.
            while (pos > 0 && (s[pos - 1] != '\r' && s[pos - 1] != '\n'))
                pos--;

            return pos;
        }

        /// <summary>
        /// Returns the zero-based line number in the given string at the specified 'position'.
        /// </summary>
        /// <param name="s">A string</param>
        /// <param name="pos">An index into the string.</param>
        /// <returns>The zero-based line number.</returns>
        public static int GetLineNumber(string s, int pos)
        {
            GetLineAndColumn(s, pos, out int lin, out int col);
            return lin;
        }
        public static void GetLineAndColumn(string s, int pos, out int lin, out int col)
        {
            lin = 0;
            col = 0;
            // A position at or before 0, or an empty string, is line 0 and column 0. A pos past
            // the end is clamped to the string length.
            if (string.IsNullOrEmpty(s) || pos <= 0)
                return;

            // We only have to calculate the line and column for pos.
            int max = Math.Min(s.Length, pos);
            char ch;
            for (int idx = 0; idx < max; idx++)
            {
                ch = s[idx];
                // A CRLF is counted as one break only when both characters lie before pos. If pos
                // falls between CR and LF, the CR alone counts, so the line number matches what
                // GetLineStart would give for the next line.
                if (ch == '\r' && idx < max - 1 && s[idx + 1] == '\n')
                {
                    // Windows-style EOL -- treat it all as a unit.
                    idx++;
                    lin++;
                    col = 0;
                }
                else if (ch == '\r' || ch == '\n')
                {
                    // CR or LF alone
                    lin++;
                    col = 0;
                }
                else
                    col++;
            }
        }

        /// <summary>
        /// Indents each line of a multi-line string of text with the given number of tabs.
        /// Optionally indents the first line as well.
        /// </summary>
        /// <param name="s">A string of lines separated by CR or LF</param>
        /// <param name="indent">The number of tabs to indent each line with</param>
        /// <param name="indentFirstLine">Set to True iff you also want to indent the first line.</param>
        /// <returns>The string with lines indented by tabs</returns>
        public static string IndentString(string s, int indent, bool indentFirstLine = true)
        {
            if (s == null || indent <= 0)
                return s;
            var len = s.Length;
            var sb = new StringBuilder(len);
            if (indentFirstLine)
                sb.Append('\t', indent);
            char ch;
            for (int idx = 0; idx < len; idx++)
            {
                ch = s[idx];
                // Every line break, CRLF counted as one, is followed by the tabs, so a trailing
                // break leaves a line holding only indentation. A lone CR or LF keeps its original
                // character.
                if (ch == '\r' && ((idx < len - 1) && s[idx + 1] == '\n'))
                {
                    sb.Append('\r');
                    sb.Append('\n');
                    sb.Append('\t', indent);
                    idx++;
                }
                else if (ch == '\r' || ch == '\n')
                {
                    sb.Append(ch);
                    sb.Append('\t', indent);
                }
                else
                    sb.Append(ch);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Searches the string s1 for the first character that differs from the corresponding character in s2. 
        /// A null or empty string is treated as being different from a non-empty string or each other.
        /// </summary>
        /// <param name="s1">A string.</param>
        /// <param name="s2">A string.</param>
        /// <returns>The index into s1 and s2 at which corresponding characters differ. 
        /// If no diff is found or both strings are null or empty, returns 0.</returns>
        public static int StrDiffPos(string s1, string s2)
        {
            var len1 = s1 != null ? s1.Length : 0;
            var len2 = s2 != null ? s2.Length : 0;
            var len = Math.Min(len1, len2);
            var pos = 0;
            while (pos < len && s1[pos] == s2[pos])
                pos++;
            // When the strings are equal, this returns 0, the same value as for a difference at
            // index 0. Callers cannot tell these cases apart from pos alone. A proper prefix
            // returns the shorter length, so "ab" against "abc" gives 2.
            return (pos != len1 || pos != len2) ? pos : 0;
        }

        /// <summary>
        /// Calculates the position and length of the first difference in the strings s1 and s2.
        /// A null or empty string is treated as being different from a non-empty string or each other.
        /// If both strings are null or empty, the position calculated set to 0 and length is set to 0.
        /// </summary>
        /// <param name="s1">A string.</param>
        /// <param name="s2">A string.</param>
        /// <param name="pos">Index into s1 and s2 marking the start of the difference. 
        /// If no diff is found or both strings are null or empty, this is set to 0.</param>
        /// <param name="len">Length of difference.</param>
        public static void StrDiffRange(string s1, string s2, out int pos, out int len)
        {
            var len1 = s1 != null ? s1.Length : 0;
            var len2 = s2 != null ? s2.Length : 0;
            var len3 = Math.Min(len1, len2);
            int start;
            for (start = 0; start < len3 && s1[start] == s2[start]; start++)
            {
            }

            // Iterate down to beginning
            int end1 = len1, end2 = len2;
            // The common suffix is trimmed, but never past start, so the prefix and suffix don't
            // overlap. For example, "abXcd" against "abYYcd" gives start 2, end1 3 and end2 4, so
            // len is 2.
            while (end1 > start && end2 > start && s1[end1 - 1] == s2[end2 - 1])
            {
                end1--;
                end2--;
            }

            len = Math.Max(end1, end2) - start;
            // When the strings are equal, or both null or empty, pos is 0. len is already 0 in
            // that case, because start equals both lengths.
            pos = (start != len1 || start != len2) ? start : 0;
        }

        public static string BoolToCSharpLiteral(bool b)
        {
            return b ? "true" : "false";
        }
        
        /// <summary>
        /// Returns a C# literal character.
        /// If asciiOnly is true, extended ASCII is escaped in \u format; otherwise
        /// only control characters are escaped.
        /// </summary>
        /// <param name="ch">Input character</param>
        /// <param name="asciiOnly">True or false</param>
        /// <returns>C# literal string</returns>
        public static string CharToCSharpLiteral(char ch, bool asciiOnly = false)
        {
            var sb = new StringBuilder();

            sb.Append("'");
            switch (ch)
            {
                case '\'':
                    // See last '\\' case.
                    sb.Append("\\");
                    sb.Append(ch);
                    break;
                case '\0':
                    sb.Append("\\0");
                    break;
                case '\a':  // hex 7
                    sb.Append("\\a");
                    break;
                case '\b':  // hex 8
                    sb.Append("\\b");
                    break;
                case '\f':  // hex C
                    sb.Append("\\f");
                    break;
                case '\n':
                    sb.Append("\\n");
                    break;
                case '\r':
                    sb.Append("\\r");
                    break;
                case '\t':
                    sb.Append("\\t");
                    break;
                case '\v':  // hex B
                    sb.Append("\\v");
                    break;
                case '\\':
                    sb.Append("\\");
                    sb.Append(ch);  // note the ch param
                    break;
                default:
                    // If asciiOnly is true, or ch is a control character
                    if (ch < ' ' || (asciiOnly && ch >= 127))
                        sb.AppendFormat("\\u{0:x4}", (ushort)ch);
                    else
                        sb.Append(ch);
                    break;
            }
            sb.Append("'");
            return sb.ToString();
        }
        
        /// <summary>
        /// Returns a C# literal string. If asciiOnly is true, extended ASCII characters are
        /// output in \u format, instead of being output literally.
        /// </summary>
        /// <param name="s">Input string</param>
        /// <param name="asciiOnly">True or false</param>
        /// <returns>C# literal string</returns>
        public static string StrToCSharpLiteral(this string s, bool asciiOnly = false)
        {
            // A null input gives the keyword null without quotes, so the output is still valid C#
            // code.
            if (s == null)
                return "null";

            var len = s.Length;
            var sb = new StringBuilder(len);

            sb.Append("\"");
            for (var i = 0; i < len; i++)
            {
                var ch = s[i];
                switch (ch)
                {
                    case '"':
                        // See last '\\' case below.
                        sb.Append("\\");
                        sb.Append(ch);
                        break;
                    case '\0':
                        sb.Append("\\0");
                        break;
                    case '\a':  // hex 7
                        sb.Append("\\a");
                        break;
                    case '\b':  // hex 8
                        sb.Append("\\b");
                        break;
                    case '\f':  // hex C
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\v':  // hex B
                        sb.Append("\\v");
                        break;
                    case '\\':
                        sb.Append("\\");
                        sb.Append(ch);  // note the ch param
                        break;
                    default:
                        // If asciiOnly is true, or ch is a control character
                        if (ch < ' ' || (asciiOnly && ch >= 127))
                            sb.AppendFormat("\\u{0:x4}", (ushort)ch);
                        else
                            sb.Append(ch);
                        break;
                }
            }
            sb.Append("\"");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a verbatim C# literal string. 
        /// </summary>
        /// <param name="s">Input string</param>
        /// <returns>C# literal string</returns>
        public static string StrToCSharpVerbatimLiteral(string s)
        {
            if (s == null)
                return "null";

            var len = s.Length;
            var sb = new StringBuilder(len);

            sb.Append("@\"");
            for (var i = 0; i < len; i++)
            {
                var ch = s[i];
                // In a verbatim literal, the only escape is a doubled quote, so backslashes and
                // line breaks are copied as they are.
                if (ch.Equals('"'))
                {
                    sb.Append(ch);
                    sb.Append(ch);
                }
                else
                    sb.Append(ch);
            }
            
            sb.Append("\"");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a EvmeDex script literal string, with embedded double quotes doubled.
        /// A null string is treated as empty.
        /// </summary>
        /// <param name="s">Input string</param>
        /// <returns>Script literal string</returns>
        public static string StrToHDScriptLiteral(string s)
        {
            if (s == null)
                s = string.Empty;

            var len = s.Length;
            var sb = new StringBuilder(len);

            sb.Append("\"");
            for (var i = 0; i < len; i++)
            {
                char ch = s[i];
                // Script literals use the same doubled-quote rule. A null input yields "\"\"",
                // never "null".
                if (ch.Equals('"'))
                {
                    sb.Append(ch);
                    sb.Append(ch);
                }
                else
                    sb.Append(ch);
            }

            sb.Append("\"");
            return sb.ToString();
        }

        /// <summary>
        /// Removes leading and trailing whitespace and guarantees ending with single CRLF if ends
        /// with comment.
        /// </summary>
        /// <param name="sExpression">The expression to trim.</param>
        /// <returns>The trimmed string witha CRLF on the end if necessary.</returns>
        public static string TrimExpression(string sExpression)
        {
            var sExprTrimmed = sExpression.Trim();
            int idx = sExprTrimmed.Length;
            char ch;
            while (idx > 1)
            {
                // The loop scans backward from the end, one line at a time. If the last line
                // contains "//", a CRLF is appended so that code joined after this expression is
                // not swallowed by the comment. Reaching a CR or LF first ends the search, because
                // earlier lines cannot affect the end of the text.
                ch = sExprTrimmed[--idx];
                if (ch == '/')
                {
                    // This pre-decrement can move idx to 0, and the loop then stops. A '/' as the
                    // second character is therefore compared against the first character.
                    ch = sExprTrimmed[--idx];
                    if (ch == '/')
                        return sExprTrimmed + "\r\n";
                    else if (ch == '\r' || ch == '\n')
                        return sExprTrimmed;
                }
                else if (ch == '\r' || ch == '\n')
                    return sExprTrimmed;
            }
            return sExprTrimmed;
        }

        public static bool IsAsciiLetter(char ch)
        {
            return ('a' <= ch && ch <= 'z') || ('A' <= ch && ch <= 'Z');
        }

        public static bool IsXmlCharEntityRef(string s, ref int index, out char ch)
        {
            int pos = index;
            int len = s.Length;
            int val = 0;

            // The whole thing can't be less than "&#0;"
            if (pos + 1 < len && (s[pos] == '&' && s[pos + 1] == '#'))
            {
                pos += 2;

                // Is it a hex value?
                if (pos < len && (s[pos] == 'x' || s[pos] == 'X'))
                {
                    pos++;

                    // Hex digits
                    while (pos < len && IsHexDigit(s[pos]))
                    {
                        // The value accumulates in an int with no bound check. The cast to char
                        // below keeps only the low 16 bits, so code points above FFFF do not
                        // round-trip.
                        val <<= 4;
                        val += HexValue(s[pos]);
                        pos++;
                    }
                }
                else
                {
                    // Decimal digits
                    while (pos < len && (('0' <= s[pos]) && (s[pos] <= '9')))
                    {
                        val *= 10;
                        val += s[pos] - '0';
                        pos++;
                    }
                }

                // Must end with ';'
                if (pos < len && s[pos] == ';')
                {
                    pos++;

                    // Success.
                    index = pos;
                    ch = (char)val;
                    return true;
                }
            }

            ch = '\0';
            return false;
        }

        public static char CharToUpper(char ch)
        {
            return char.ToUpper(ch);
        }

        public static char CharToLower(char ch)
        {
            return char.ToLower(ch);
        }

        private static bool IsCharAlpha(char ch)
        {
            return char.IsLetter(ch);
        }

        private static bool IsCharUpper(char ch)
        {
            return char.IsUpper(ch);
        }

        private static bool IsCharLower(char ch)
        {
            return char.IsLower(ch);
        }

        /// <summary>
        /// Changes the case of the characters of a string using rules applicable to English text.
        /// </summary>
        /// <param name="str">The string to change case.</param>
        /// <param name="cType">The type of change to perform.</param>
        /// <returns>The new string.</returns>
        public static string ChangeCase(this string str, CaseType cType)
        {
            // Null and empty strings are returned unchanged for every case type.
            string result = str;

            if (!string.IsNullOrEmpty(str))
            {
                if (cType == CaseType.caseAllUpper || cType == CaseType.caseSpaceCaps)
                {
                    result = result.ToUpper();
                    // The check for ß runs after ToUpper, because ToUpper leaves ß unchanged.
                    // Replacing it with "SS" can make the result longer than the input.
                    result = result.Replace("ß", "SS");

                    if (cType == CaseType.caseSpaceCaps)
                    {
                        StringBuilder modifiedResult = new StringBuilder();
                        int strLen = result.Length;
                        for (int i = 0; i < strLen; ++i)
                        {
                            modifiedResult.Append(result[i]);
                            // A space goes between characters, not after the last one, so "ABC"
                            // becomes "A B C" (length 2n-1). Characters that are already spaces
                            // get a space inserted next to them too.
                            if (i < strLen - 1) // Don't add space to the end of the string.
                                modifiedResult.Append(' ');
                        }
                        result = modifiedResult.ToString();
                    }
                }
                else if (cType == CaseType.case1stUpNC)
                    result = CharToUpper(result[0]) + result.Substring(1);
                else if (cType != CaseType.caseNoChange) // Lower case or Proper cased
                {
                    result = result.ToLower();
                    if (cType != CaseType.caseAllLower)
                    {
                        result = CharToUpper(result[0]) + result.Substring(1);

                        if (cType != CaseType.caseFirstUpper)
                        {
                            StringBuilder tmp = new StringBuilder(result);
                            for (int i = 1; i < result.Length; ++i)
                            {
                                // A letter is capitalised when it follows a non-letter other than
                                // an apostrophe. So "o'neil's car" becomes "O'neil's Car", not
                                // "O'Neil'S Car".
                                if (!IsCharAlpha(result[i - 1]) && result[i - 1] != '\'' && IsCharAlpha(result[i]))
                                    tmp[i] = CharToUpper(result[i]);
                            }
                            result = tmp.ToString();
                        }
                    }
                }
            }

            return result;
        }

        public static CaseType GetCase(this string src)
        {
            // Text that does not start with a letter is classed as caseNoChange. This leaves
            // numbers and punctuation-led text alone.
            if (string.IsNullOrEmpty(src) || !IsCharAlpha(src[0]))
                return CaseType.caseNoChange;

            bool firstIsCap = IsCharAlpha(src[0]) && IsCharUpper(src[0]);
            int length = src.Length;
            bool secondIsCap = (length > 1 && IsCharAlpha(src[1])) && IsCharUpper(src[1]);

            if (firstIsCap)
            {
                // "A B C" is read as spaced capitals, the format ChangeCase produces for
                // caseSpaceCaps. The third letter is checked as well, so a single capital followed
                // by a space, such as "A Test", does not match.
                if (src.Length > 4 && src[1] == ' ' && IsCharAlpha(src[2]) && IsCharUpper(src[2]) && src[3] == ' ' && IsCharAlpha(src[4]) && IsCharUpper(src[4]))
                    return CaseType.caseSpaceCaps;
                else if (secondIsCap)
                    return CaseType.caseAllUpper;

                bool first1stUpCharFound = false;
                CaseType firstInitialUpCase = CaseType.caseInitialUpper;

                // The scan starts at 2 because the first two characters are already classified.
                // Each word start, meaning a letter after a non-letter, is compared: a capital on
                // the first word start gives caseInitialUpper. A lowercase first word start
                // followed by a capital later gives case1stUpNC, and two lowercase word starts
                // give caseFirstUpper.
                for (int i = 2; i < length; i++)
                {
                    if (!IsCharAlpha(src[i - 1]) && IsCharAlpha(src[i]))
                    {
                        if (first1stUpCharFound)
                        {
                            if (IsCharUpper(src[i]))
                                return CaseType.case1stUpNC;
                            else
                                return CaseType.caseFirstUpper;
                        }

                        if (IsCharUpper(src[i]))
                            return CaseType.caseInitialUpper;

                        first1stUpCharFound = true;
                        firstInitialUpCase = CaseType.caseFirstUpper;
                    }
                }

                // With no further word after the first, a single capitalised word such as "Hello"
                // reports caseInitialUpper.
                return firstInitialUpCase;
            }

            // The first character is a lowercase letter here. A capital second letter, as in
            // "iPhone", is mixed case, so it reports caseNoChange.
            if (!secondIsCap)
                return CaseType.caseAllLower;

            return CaseType.caseNoChange;
        }

        /// <summary>
        /// Returns the number of bytes at the start of the byte array before the first zero byte.
        /// </summary>
        /// <param name="s">Input byte array</param>
        /// <returns>Byte count for string</returns>
        public static int Strlen(byte[] s)
        {
            int len = 0;
            var slen = s.Length;
            // Without a zero byte, the whole array length is returned. A null array would throw
            // here.
            while (len < slen && s[len] != 0)
                len++;
            return len;
        }

        public static bool IsNullOrEmpty(byte[] s)
        {
            // A leading zero byte counts as empty, matching Strlen returning 0.
            return s == null || s.Length == 0 || s[0] == 0;
        }

        /// <summary>
        /// Converts a zero-terminated ANSI string from a byte array to a string.
        /// </summary>
        /// <param name="s">A byte array with at least 1 element</param>
        /// <returns>A string</returns>
        public static string AnsiToWide(byte[] s)
        {
            // Only the bytes before the first zero byte are decoded. Anything after a terminator
            // is ignored.
            if (IsNullOrEmpty(s))
                return string.Empty;
            //https://stackoverflow.com/questions/25645024/convert-bytes-to-string-ansi-but-in-c-sharp
            return ANSI.GetString(s, 0, Strlen(s));
        }

        /// <summary>
        /// Converts a string to an ANSI byte array. If the string is null or empty, an empty array is returned.
        /// </summary>
        /// <param name="s">A string</param>
        /// <returns>An ANSI byte array, or an empty array if the string is null or empty</returns>
        public static byte[] WideToAnsi(string s)
        {
            if (string.IsNullOrEmpty(s))
                return new byte[0];
            return ANSI.GetBytes(s);
        }

        /// <summary>
        /// Converts a zero-terminated ANSI string from a character array to a generic string.
        /// </summary>
        /// <param name="s">A byte array with at least 1 element</param>
        /// <returns>A string, possibly empty</returns>
        public static string AnsiToTStr(byte[] s)
        {
            // A TStr is the same as a wide string, so this only forwards the call.
            return AnsiToWide(s);
        }

        /// <summary>
        /// Converts a generic string to an ANSI byte array. If the string is null or empty, an empty array is returned.
        /// </summary>
        /// <param name="s">A string</param>
        /// <returns>An ANSI byte array, possibly empty</returns>
        public static byte[] TStrToAnsi(string s)
        {
            return WideToAnsi(s);
        }

        public static byte[] AnsiToUTF8(byte[] s)
        {
            return WideToUTF8(AnsiToWide(s));
        }

        public static byte[] UTF8ToAnsi(byte[] s)
        {
            return WideToAnsi(UTF8ToWide(s));
        }

        public static string WideToTStr(string s)
        {
            return s;
        }

        public static string TStrToWide(string s)
        {
            return s;
        }

        /// <summary>
        /// Converts a string to a UTF-8 byte array. If the string is null or empty, an empty array is returned.
        /// </summary>
        /// <param name="s">A string</param>
        /// <returns>A UTF-8 byte array, or an empty array if the string is null or empty</returns>
        public static byte[] WideToUTF8(string s)
        {
            if (string.IsNullOrEmpty(s))
                return new byte[0];
            return UTF8.GetBytes(s);
        }

        /// <summary>
        /// Converts a zero-terminated UTF-8 string from a byte array to a string. If the array is null or empty, a string of length zero is returned.
        /// </summary>
        /// <param name="s">A byte array with at least 1 element</param>
        /// <returns>A string, or a string of length zero if the array is null or empty</returns>
        public static string UTF8ToWide(byte[] s)
        {
            // A null array, an empty array, or one starting with a zero byte all decode to
            // string.Empty.
            if (IsNullOrEmpty(s))
                return string.Empty;
            return UTF8.GetString(s, 0, Strlen(s));
        }

        public static byte[] TStrToUTF8(string s)
        {
            return WideToUTF8(s);
        }

        public static string UTF8ToTStr(byte[] s)
        {
            return UTF8ToWide(s);
        }

        /// <summary>
        /// Returns true iff all characters in the given string <= 7F, or true if the string is empty or null.
        /// </summary>
        /// <param name="s">A string</param>
        /// <returns>True if all characters in the string are as specified.</returns>
        public static bool IsAsciiOnly(string s)
        {
            if (string.IsNullOrEmpty(s))
                return true;
            int i = 0;
            var slen = s.Length;
            while (i < slen && s[i] <= 0x7F)
                i++;
            return i == slen;
        }

        /// <summary>
        /// Returns true iff all characters in the given byte array starting with the first byte and up to the first null
        /// are <= 7F, or true if the byte array is empty or null.
        /// </summary>
        /// <param name="s">A byte array</param>
        /// <returns>True if all characters in the string are as specified.</returns>
        public static bool IsAsciiOnly(byte[] s)
        {
            if (IsNullOrEmpty(s))
                return true;
            int i = 0;
            var slen = s.Length;
            while (i < slen && s[i] != 0 && s[i] <= 0x7F)
                i++;
            // The scan stops at the first byte that is 0 or above 0x7F. It passes only if it
            // stopped at the array end or on the terminator, so bytes after a zero byte are never
            // checked.
            return i == slen || s[i] == 0;
        }

        /// <summary>
        /// Returns true iff all characters in the given string <= FF, or true if the string is empty or null.
        /// </summary>
        /// <param name="s">A string</param>
        /// <returns>True if all characters in the string are as specified.</returns>
        public static bool IsIso88591Only(string s)
        {
            if (string.IsNullOrEmpty(s))
                return true;
            int i = 0;
            var slen = s.Length;
            // The bound is the constant HD_MAX_PWCHARS, not a literal, so the range accepted
            // follows that constant.
            while (i < slen && s[i] <= HD_MAX_PWCHARS)
                i++;
            return i == slen;
        }

        /// <summary>
        /// Always returns true for a byte array.
        /// </summary>
        /// <param name="s">A byte array</param>
        /// <returns>True.</returns>
        public static bool IsIso88591Only(byte[] s)
        {
            // A byte can hold no value above FF, so every byte array passes.
            return true; // Since we are not converting to the same data type (bytes to bytes), this is a no-op.
        }

        /// <summary>
        /// Returns true iff the given string when translated to ANSI and back to UTF-16 would remain unchanged.
        /// If the string is empty or null, true is always returned.
        /// </summary>
        /// <param name="s">A string</param>
        /// <returns>True if the string can be converted to ANSI and back with no changes</returns>
        public static bool IsAnsiOnly(string s)
        {
            if (string.IsNullOrEmpty(s))
                return true;
            // This round-trip check is true only when every character survives encoding to ANSI
            // and back. Characters that the code page replaces or best-fits make the result
            // differ.
            return ANSI.GetString(ANSI.GetBytes(s)) == s;
        }

        /// <summary>
        /// Always returns true for a byte array.
        /// </summary>
        /// <param name="s">A byte array</param>
        /// <returns>True.</returns>
        public static bool IsAnsiOnly(byte[] s)
        {
            // A byte array is already in the target encoding, so there is nothing to check.
            return true; // Since we are not converting to the same data type (bytes to bytes), this is a no-op.
        }

        public static bool NormalizeStrInPlace(ref string s)
        {
            NotImplemented();
            return false;
        }

        public static string NormalizeStr(string s)
        {
            NotImplemented();
            return null;
        }

        public static byte[] RTFEncode(string s)
        {
            var sb = new StringBuilder();

            bool ascii = true;
            int len;
            if (s == null)
                return WideToAnsi(sb.ToString());
            else
                len = s.Length;
            for (int i = 0; i < len; i++)
            {
                char ch = s[i];
                if (ch > 127u)
                {
                    if (ascii)
                    {
                        sb.Append(@"{\uc0 ");
                        ascii = false;
                    }
                    sb.AppendFormat(@"\u{0} ", (ushort)ch);
                }
                else
                {
                    switch (ch)
                    {
                        case '{':
                        case '}':
                        case '\\':
                            sb.Append('\\');
                            sb.Append(ch);
                            // This `continue` skips the rest of the loop for escaped braces and
                            // backslashes, so they are not also appended literally below.
                            continue;
                    }

                    if (ch == '\r' || ch == '\n')
                    {
                        // Support backward compatibility with RTF 1.x
                        if (ch == '\r' && i + 1 < len && s[i + 1] == '\n')
                            i++;
                        sb.Append(@"\line ");
                    }
                    else if (ch == '\t')
                        sb.Append(@"\tab ");
                    else
                        sb.Append(ch);
                }
            }
            if (!ascii)
                sb.Append('}');

            // Since we can handle non-ASCII characters, we don't care what's in s.
            return WideToAnsi(sb.ToString());
        }

        public static byte[] RTFEncode(byte[] s)
        {
            return RTFEncode(AnsiToWide(s));
        }

        #region Packing strings in byte buffers
        public static void PackStr(byte[] data, int dataSize, string s)
        {
            NotImplemented();
        }

        public static string UnpackStr(byte[] data, int dataSize)
        {
            NotImplemented();
            return null;
        }

        public static byte[] PackStr(string s)
        {
            NotImplemented();
            return null;
        }

        public static string UnpackStr(byte[] data)
        {
            NotImplemented();
            return null;
        }
        #endregion Packing strings in byte buffers

        #region String wrapper functions
        /// <summary>
        /// Returns true iff the string s is null or empty.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>The boolean result.</returns>
        public static bool IsNullOrEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Returns true iff s begins with pat.
        /// </summary>
        /// <param name="s">The string to test.</param>
        /// <param name="pat">The pattern.</param>
        /// <returns>The boolean result.</returns>
        public static bool StartsWith(string s, string pat)
        {
            // This overload compares using the current culture, unlike StartsWithI, which compares
            // ordinally.
            return s.StartsWith(pat);
        }

        /// <summary>
        /// Returns true iff s begins with pat, ignoring case.
        /// </summary>
        /// <param name="s">The string to test.</param>
        /// <param name="pat">The pattern.</param>
        /// <returns>The boolean result.</returns>
        public static bool StartsWithI(string s, string pat)
        {
            // An ordinal comparison that ignores case is used, so the result never depends on the
            // current culture.
            return s.StartsWith(pat, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true iff s ends with pat.
        /// </summary>
        /// <param name="s">The string to test.</param>
        /// <param name="pat">The pattern.</param>
        /// <returns>The boolean result.</returns>
        public static bool EndsWith(string s, string pat)
        {
            return s.EndsWith(pat);
        }

        /// <summary>
        /// Returns true iff s ends with pat, ignoring case.
        /// </summary>
        /// <param name="s">The string to test.</param>
        /// <param name="pat">The pattern.</param>
        /// <returns>The boolean result.</returns>
        public static bool EndsWithI(string s, string pat)
        {
            return s.EndsWith(pat, StringComparison.OrdinalIgnoreCase);
        }

        public static string TextFileEncodingToStr(TextFileEncoding encoding)
        {
            switch (encoding)
            {
                case TextFileEncoding.TFE_ANSI:
                    return "ANSI";
                case TextFileEncoding.TFE_UTF16:
                    return "UTF-16";
                case TextFileEncoding.TFE_UTF16BE:
                    return "UTF-16BE";
                case TextFileEncoding.TFE_UTF8:
                    return "UTF-8";
            }
            // An encoding value that is not listed gives an empty string, not an exception.
            return string.Empty;
        }

        /// <summary>
        /// Returns true iff s1 is equal to s2, using an ordinal comparison.
        /// </summary>
        /// <param name="s1">The first string.</param>
        /// <param name="s2">The second string.</param>
        /// <returns>The boolean result.</returns>
        public static bool EqualStr(string s1, string s2)
        {
            return string.Equals(s1, s2, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true iff s1 is equal to s2, using an ordinal comparison that ignores case.
        /// </summary>
        /// <param name="s1">The first string.</param>
        /// <param name="s2">The second string.</param>
        /// <returns>The boolean result.</returns>
        public static bool EqualStrI(string s1, string s2)
        {
            return string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase);
        }
        #endregion String wrapper functions
    }

}

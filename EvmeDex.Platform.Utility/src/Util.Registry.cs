/*
 * Reads and writes string, integer, boolean and colour settings in the registry under paths built
 * by CreateSectionPath. Readers look in the current-user hive first, then the local-machine hive,
 * then use the caller's default. Every write in this code goes to the current-user hive. On top of
 * that sit numbered MRU slots, path resolution that expands a leading '^' through "Locations"
 * entries under three base paths, and self-contained helpers: unit and boolean parsing, a
 * reversible '$' escaping for script variable names, text escaping for script and HTML,
 * floating-point rounding, and process path lookups. InitIniStrings is the only method here that
 * sets the shared DateRedisplayOpt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Resources;
using System.Security.Principal;
using EvmeDex.Platform.Logging;

using Microsoft.Win32;



namespace EvmeDex.Platform.Utility
{
    public static partial class Util
    {
        /// <summary>
        /// Compares s through EqualStrI with the long, singular and short name of each unit, and
        /// through EqualStr with a bare double quote, which means inches. Null, empty or unknown
        /// text returns false.
        /// </summary>
        public static bool TryParse(string s, out Unit u)
        {
            // Inch is assigned before any check so the out parameter holds a value on every false
            // return.
            u = Unit.Inch;
            if (String.IsNullOrEmpty(s))
                return false;

            if (EqualStrI(s, "inches") || EqualStrI(s, "inch") || EqualStrI(s, "in") ||
                EqualStr(s, "\""))
            {
                u = Unit.Inch;
                return true;
            }
            if (EqualStrI(s, "points") || EqualStrI(s, "point") || EqualStrI(s, "pt"))
            {
                u = Unit.Pt;
                return true;
            }
            if (EqualStrI(s, "centimeters") || EqualStrI(s, "centimeter") || EqualStrI(s, "cm"))
            {
                u = Unit.Cm;
                return true;
            }
            if (EqualStrI(s, "mils") || EqualStrI(s, "mil"))
            {
                u = Unit.Mil;
                return true;
            }
            if (EqualStrI(s, "picas") || EqualStrI(s, "pica") || EqualStrI(s, "pi"))
            {
                u = Unit.Pica;
                return true;
            }
            if (EqualStrI(s, "millimeters") || EqualStrI(s, "millimeter") || EqualStrI(s, "mm"))
            {
                u = Unit.Mm;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Falls back to defVal on any unknown text. For example "mm" gives Mm, while "feet" gives
        /// Inch unless another default is passed.
        /// </summary>
        public static Unit StrToUnit(string s, Unit defVal = Unit.Inch)
        {
            Unit result;
            return TryParse(s, out result) ? result : defVal;
        }

        public static void InitIniStrings()
        {
            // A missing entry comes back as the empty default, so it falls into the rollover
            // branch below, as does any text other than "Always" or "Never".
            string strValue = GetHDRegString(HDIS_ANSWER_ENTRY, HDIE_VERIFY_DATES, string.Empty);
            if (0 == string.Compare(strValue, "Always", StringComparison.OrdinalIgnoreCase))
            {
                DateRedisplayOpt = DATE_REDISPLAY_OPT.REDISPLAY_DATE_ALWAYS;
            }
            else if (0 == string.Compare(strValue, "Never", StringComparison.OrdinalIgnoreCase))
            {
                DateRedisplayOpt = DATE_REDISPLAY_OPT.REDISPLAY_DATE_NEVER;
            }
            else
            {
                DateRedisplayOpt = DATE_REDISPLAY_OPT.REDISPLAY_DATE_ROLLOVER;
            }
        }

        /// <summary>
        /// Requires the NT platform and a major version of at least 6, so every later Windows
        /// release also returns true.
        /// </summary>
        public static bool IsWinVista()
        {
            OperatingSystem os = Environment.OSVersion;
            return (os.Platform == PlatformID.Win32NT) &&
                (os.Version.Major >= 6);
        }

        /// <summary>
        /// Checks only the version numbers, not the platform. 5.x, 6.0 and 6.1 return true; 6.2 and
        /// anything with a higher major version return false.
        /// </summary>
        public static bool IsWindows7AndBelow()
        {
            var os = Environment.OSVersion;
            return ((os.Version.Major < 6) || (os.Version.Major == 6 && os.Version.Minor < 2));
        }

        /// <summary>
        /// Accepts TrueStr, "yes" or "on" as true and FalseStr, "no" or "off" as false, all
        /// compared ordinal and case-insensitive. Any other text returns false and sets b to false.
        /// </summary>
        public static bool TryParse(string s, out bool b)
        {
            if (String.Equals(s, TrueStr, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(s, "yes", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(s, "on", StringComparison.OrdinalIgnoreCase))
            {
                b = true;
                return true;
            }
            if (String.Equals(s, FalseStr, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(s, "no", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(s, "off", StringComparison.OrdinalIgnoreCase))
            {
                b = false;
                return true;
            }
            b = false;
            return false;
        }

        /// <summary>
        /// Extension wrapper over the boolean TryParse. For example "OFF" gives false, and
        /// unrecognised text gives defVal.
        /// </summary>
        public static bool StrToBool(this string s, bool defVal = false)
        {
            bool result;
            return TryParse(s, out result) ? result : defVal;
        }

        /// <summary>
        /// int.TryParse uses the current culture. Null, non-numeric text or an out-of-range value
        /// such as "3000000000" all give defVal.
        /// </summary>
        public static int StrToInt(this string s, int defVal = 0)
        {
            int result;
            return int.TryParse(s, out result) ? result : defVal;
        }

        /// <summary>
        /// Same fallback as StrToInt, but with long's range.
        /// </summary>
        public static long StrToLong(string s, long defVal = 0)
        {
            long result;
            return long.TryParse(s, out result) ? result : defVal;
        }

        /// <summary>
        /// Parses with invariant culture, so "1,234.5" gives 1234.5 and "1.5e3" gives 1500 whatever
        /// the user's locale. Currency symbols and parentheses are rejected and give defVal.
        /// </summary>
        public static double StrToDouble(string s, double defVal = 0.0)
        {
            double result;
            return double.TryParse(s,
                       NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                       NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                       NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                       NumberFormatInfo.InvariantInfo, out result)
                ? result
                : defVal;
        }

        /// <summary>
        /// Picks regPath, or HD_REGPATH when regPath is null, then appends section with no
        /// separator. Any backslash between the two must therefore already end the base path, as in
        /// "SOFTWARE\X\" plus "Locations".
        /// </summary>
        public static string CreateSectionPath(string section, bool bLocalMachine, string regPath)
        {
            var path = regPath ?? HD_REGPATH;

            // For local-machine access from a 64-bit process, a base path under SOFTWARE\ is
            // redirected into Wow6432Node, the key the 32-bit registry view uses. For example
            // "SOFTWARE\X\" becomes "SOFTWARE\Wow6432Node\X\". The second StartsWith test stops
            // the node from being inserted twice.
            if (bLocalMachine && Environment.Is64BitProcess && path.StartsWith(@"SOFTWARE\", StringComparison.OrdinalIgnoreCase) && !path.StartsWith(@"SOFTWARE\Wow6432Node\", StringComparison.OrdinalIgnoreCase))
                    path = path.Substring(0, @"SOFTWARE\".Length) + @"Wow6432Node\" + path.Substring(@"SOFTWARE\".Length);

            // A null or empty section returns the base path, including any Wow6432Node
            // redirection.
            if (String.IsNullOrEmpty(section)) return path;
            return path + section;
        }

        public static string CreateSectionPath(string section, bool bLocalMachine = false)
        {
            return CreateSectionPath(section, bLocalMachine, HD_REGPATH);
        }

        public static string CreateHD2009SectionPath(string section, bool bLocalMachine = false)
        {
            return CreateSectionPath(section, bLocalMachine, HD_REGPATH_HD2009);
        }

        public static string CreateHD11SectionPath(string section, bool bLocalMachine = false)
        {
            return CreateSectionPath(section, bLocalMachine, HD_REGPATH_HD11);
        }

        /// <summary>
        /// Opens the key read-only. It returns the value only when it is stored as a string, so a
        /// DWORD value, a multi-string value or a missing key gives null. The reference comparison
        /// with Registry.LocalMachine decides whether the Wow6432Node redirection applies.
        /// </summary>
        private static string GetHDRegString(RegistryKey hkRoot, string section, string entry)
        {
            string retVal = null;
            using (RegistryKey regKey = hkRoot.OpenSubKey(CreateSectionPath(section, hkRoot == Registry.LocalMachine)))
            {
                    if (regKey != null)
                        retVal = regKey.GetValue(entry) as string;
            }
            return retVal;
        }

        /// <summary>
        /// Same read-only lookup as the general hive reader, but built on the HD2009 base path.
        /// </summary>
        private static string GetHD2009HDRegString(RegistryKey hkRoot, string section, string entry)
        {
            string retVal = null;
            using (RegistryKey regKey = hkRoot.OpenSubKey(CreateHD2009SectionPath(section, hkRoot == Registry.LocalMachine)))
            {
                if (regKey != null)
                    retVal = regKey.GetValue(entry) as string;
            }
            return retVal;
        }

        /// <summary>
        /// Same read-only lookup as the general hive reader, but built on the HD11 base path.
        /// </summary>
        private static string GetHD11RegString(RegistryKey hkRoot, string section, string entry)
        {
            string retVal = null;
            using (RegistryKey regKey = hkRoot.OpenSubKey(CreateHD11SectionPath(section, hkRoot == Registry.LocalMachine)))
            {
                if (regKey != null)
                    retVal = regKey.GetValue(entry) as string;
            }
            return retVal;
        }

        public static string GetHDProfileString(string section, string entry, string defVal)
        {
            // A value stored as an empty string in the current-user hive counts as missing, so a
            // local-machine value or defVal takes its place.
            string retVal = GetHDRegString(Registry.CurrentUser, section, entry);
            if (String.IsNullOrEmpty(retVal))
                retVal = GetHDRegString(Registry.LocalMachine, section, entry);
            if (String.IsNullOrEmpty(retVal))
	            retVal = defVal;
            return retVal;
        }

        /// <summary>
        /// Tries the current-user hive, then local machine, with no default. The result can be null
        /// when neither hive has a string value.
        /// </summary>
        private static string GetHD2009HDProfileString(string section, string entry)
        {
            string retVal = GetHD2009HDRegString(Registry.CurrentUser, section, entry);
            if (String.IsNullOrEmpty(retVal))
                retVal = GetHD2009HDRegString(Registry.LocalMachine, section, entry);
            return retVal;
        }

        /// <summary>
        /// Tries the current-user hive, then local machine, with no default. The result can be null
        /// when neither hive has a string value.
        /// </summary>
        private static string GetHD11ProfileString(string section, string entry)
        {
            string retVal = GetHD11RegString(Registry.CurrentUser, section, entry);
            if (String.IsNullOrEmpty(retVal))
                retVal = GetHD11RegString(Registry.LocalMachine, section, entry);
            return retVal;
        }

        /// <summary>
        /// A DWORD comes back boxed as int, so negative values are reinterpreted: -1 becomes
        /// 4294967295. A QWORD (boxed long) or a string such as "5" is rejected: the method returns
        /// false and leaves puVal unchanged.
        /// </summary>
        private static bool GetHDRegInt(RegistryKey hkRoot, string section, string entry, ref uint puVal)
        {
            bool retVal = false;
            using (var regKey = hkRoot.OpenSubKey(CreateSectionPath(section, hkRoot == Registry.LocalMachine)))
            {
                if (regKey != null)
                {
                    object val = regKey.GetValue(entry);
                    if (val is uint)
                    {
                        puVal = (uint)val;
                        retVal = true;
                    }
                    else if (val is int)
                    {
                        puVal = (uint)(int)val;
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        public static string GetHDProfileDir(string szSection, string szItem)
        {
            // The empty default means profileDir is never null here. Only one trailing backslash
            // is removed, so "C:\T\" becomes "C:\T".
            string profileDir = GetHDProfileString(szSection, szItem, string.Empty);
            if (profileDir.Length > 0 && profileDir[profileDir.Length - 1] == '\\')
                profileDir = profileDir.Substring(0, profileDir.Length - 1);
            return profileDir;
        }

        public static string GetHDRegString(string section, string entry, string defVal = null)
        {
            // The empty result is replaced a second time below, so callers never receive null,
            // even when defVal is null.
            string retVal = GetHDProfileString(section, entry, defVal ?? string.Empty);
            if (string.IsNullOrEmpty(retVal))
                return defVal ?? string.Empty;
            return retVal;
        }

        private static string GetHD2009HDRegString(string section, string entry, string defVal = null)
        {
            // Turns a null or empty HD2009 result into defVal, or into an empty string when defVal
            // is null.
            string retVal = GetHD2009HDProfileString(section, entry);
            if (string.IsNullOrEmpty(retVal))
                return defVal ?? string.Empty;
            return retVal;
        }

        public static string GetHD11RegString(string section, string entry, string defVal = null)
        {
            // Turns a null or empty HD11 result into defVal, or into an empty string when defVal
            // is null.
            string retVal = GetHD11ProfileString(section, entry);
            if (string.IsNullOrEmpty(retVal))
                return defVal ?? string.Empty;
            return retVal;
        }

        public static uint GetHDRegInt(string section, string entry, uint defVal = 0)
        {
            uint retVal = 0;
            // Short-circuit evaluation means the local-machine hive is read only when the
            // current-user value is missing or not an integer. When both fail, retVal's 0 is
            // discarded in favour of defVal.
            if (!GetHDRegInt(Registry.CurrentUser, section, entry, ref retVal) && !GetHDRegInt(Registry.LocalMachine, section, entry, ref retVal))
                return defVal;
            return retVal;
        }

        public static bool GetHDRegBool(string section, string entry, bool defVal = false)
        {
            // The default is passed as TrueStr or FalseStr, so a missing entry parses back to
            // defVal. A stored value that StrToBool cannot parse also ends up as defVal.
            return StrToBool(GetHDRegString(section, entry, defVal ? TrueStr : FalseStr), defVal);
        }

        /// <summary>
        /// Expects decimal "R,G,B" with each part from 0 to 255 and optional spaces, so " 255, 128
        /// ,0" gives (255,128,0) with full alpha. A leading comma, fewer than three parts, a fourth
        /// part ("1,2,3,4" leaves "3,4" as blue) or a value such as 256 all return defaultColor.
        /// </summary>
        public static Color HDRegStringToColor(string szColor, Color defaultColor)
        {
            Color color = defaultColor;
            string modifiedColor = szColor;

            if (!string.IsNullOrEmpty(modifiedColor))
            {
                string szRed, szGreen, szBlue;

                int index = modifiedColor.IndexOf(',');
                if (0 < index)
                {
                    szRed = modifiedColor.Substring(0, index).Trim();
                    modifiedColor = modifiedColor.Substring(index + 1);
                    index = modifiedColor.IndexOf(',');
                    if (0 < index)
                    {
                        szGreen = modifiedColor.Substring(0, index).Trim();
                        modifiedColor = modifiedColor.Substring(index + 1);
                        szBlue = modifiedColor.Trim();
                        byte r, g, b;
                        if (byte.TryParse(szRed, out r) &&
                            byte.TryParse(szGreen, out g) &&
                            byte.TryParse(szBlue, out b))
                        {
                            color = Color.FromArgb(r, g, b);
                        }
                    }
                }
            }
            return color;
        }

        public static Color GetHDRegColor(string section, string entry, Color defaultColor)
        {
            // A missing entry reads as empty, which HDRegStringToColor maps to defaultColor.
            return HDRegStringToColor(GetHDRegString(section, entry, string.Empty), defaultColor);
        }

        public static RegistryKey GetRegistryUserType()
        {
            // Callers use this as the root hive for writes, such as SetShlwapiDontWarnKey.
            return Registry.CurrentUser;
        }

        public static void SetShlwapiDontWarnKey(string path, string entry, string val)
        {
            // path is used as given, relative to the current-user hive, without going through
            // CreateSectionPath. CreateSubKey creates any missing keys along it.
            using (var regKey = GetRegistryUserType().CreateSubKey(path))
            {
                if (regKey != null)
                    regKey.SetValue(entry, val);
            }
        }

        public static RegistryKey GetSuppressedWarningRegistryKey(string section)
        {
            // The caller owns the returned key, or gets null if it does not exist, and must
            // dispose it. Because the root is the current-user hive, the path gets no Wow6432Node
            // redirection.
            RegistryKey hkRoot = Registry.CurrentUser;
            return hkRoot.OpenSubKey(CreateSectionPath(section, hkRoot == Registry.LocalMachine));
        }

        private static void DeleteHDRegString(string section, string entry)
        {
            RegistryKey hkRoot = Registry.CurrentUser;
            // Only the current-user value is removed, so later reads through GetHDProfileString
            // may still find a local-machine value for the same entry.
            using (var regKey = hkRoot.OpenSubKey(CreateSectionPath(section, hkRoot == Registry.LocalMachine), true))
            {
                if (regKey != null)
                {                
                    // RegistryKey.DeleteValue(string) throws when the value does not exist, so
                    // existence is checked first.
                    if (regKey.GetValue(entry) != null)
                        regKey.DeleteValue(entry);
                }
            }
        }

        private static void SetRegStringVal(RegistryKey hkRoot, string section, string entry, string val)
        {
            // CreateSubKey opens the key for writing and creates it if absent. The value is stored
            // as a string.
            using (var regKey = hkRoot.CreateSubKey(CreateSectionPath(section, hkRoot == Registry.LocalMachine)))
            {
                if (regKey != null)
                    regKey.SetValue(entry, val);
            }
        }

        private static void SetRegStringVal(string section, string entry, string value)
        {
            SetRegStringVal(Registry.CurrentUser, section, entry, value);
        }

        private static void SetRegIntVal(RegistryKey hkRoot, string section, string entry, uint val)
        {
            // Stores val as a REG_DWORD, the form the private GetHDRegInt reader accepts.
            using (var regKey = hkRoot.CreateSubKey(CreateSectionPath(section, hkRoot == Registry.LocalMachine)))
            {
                if (regKey != null)
                    regKey.SetValue(entry, val, RegistryValueKind.DWord);
            }
        }

        private static void SetRegIntVal(string section, string entry, uint val)
        {
            SetRegIntVal(Registry.CurrentUser, section, entry, val);
        }

        private static void SetRegBoolVal(string section, string entry, bool val)
        {
            // Booleans are stored as the TrueStr or FalseStr text, which GetHDRegBool parses back
            // through StrToBool.
            SetRegStringVal(section, entry, val ? TrueStr : FalseStr);
        }

        public static void WriteHDRegString(string section, string entry, string val)
        {
            // null deletes the current-user value. An empty string is written as-is, and the
            // readers treat it as missing, so they fall through to local machine or the default.
            if (val == null)
                DeleteHDRegString(section, entry);
            else
                SetRegStringVal(section, entry, val);
        }

        public static void WriteHDRegInt(string section, string entry, uint val)
        {
            SetRegIntVal(section, entry, val);
        }

        public static void WriteHDRegBool(string section, string entry, bool val)
        {
            SetRegBoolVal(section, entry, val);
        }

        /// <summary>
        /// entry is a format string whose {0} receives a 1-based slot number. The scan reads slots
        /// until it finds an empty one or a match. Each collected value then moves down one slot
        /// and val goes into slot 1. Example with "F{0}" holding A,B,C and val B: slots F1 and F2
        /// are collected, F2 gets A, F1 gets B, giving B,A,C. For a new D, F4 is empty, so the
        /// result is D,A,B,C.
        /// </summary>
        public static void WriteHDRegStringMRU(string section, string entry, string val, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase, int maxIndex = 10)
        {
            // make lists for entries and values, in the same order. 
            var entriesList = new List<string>();
            var valsList = new List<string>();
            // An empty val returns before any slot is read or written.
            if (string.IsNullOrEmpty(val))
                return;
            for (var i = 0; i < maxIndex; i++)
            {
                var entryString = string.Format(entry, i + 1);
                entriesList.Add(entryString);
                // The last slot, F10 with the default maxIndex, is only collected as a write
                // target and never read. When the list is full, its old value is overwritten and
                // dropped.
                if (i >= maxIndex - 1)
                    break;
                // With no default, a missing slot reads as an empty string, which ends the scan.
                const string noDefault = null;
                var valString = GetHDRegString(section, entryString, noDefault);
                valsList.Add(valString);
                if (string.IsNullOrEmpty(valString))
                    break;
                if (!string.Equals(valString, val, comparisonType))
                    continue;
                // val already in slot 1 means the order is unchanged, so nothing is written.
                if (i == 0)
                    return;
                break;
            }
            for (var i = entriesList.Count - 1; i > 0; i--)
                WriteHDRegString(section, entriesList[i], valsList[i - 1]);
            WriteHDRegString(section, entriesList[0], val);
        }

        public static void WriteHDRegColor(string section, string entry, Color color)
        {
            // Writes decimal "R,G,B" without alpha, the same form HDRegStringToColor parses.
            WriteHDRegString(section, entry, string.Format("{0},{1},{2}", color.R, color.G, color.B));
        }

        private static string GetHDProfileStringEx(string section, string entry, bool bLocalMachine)
        {
            // Reads the chosen hive only, with no fallback to the other hive and no default, so
            // the result can be null.
            RegistryKey hcKey = (bLocalMachine) ? Registry.LocalMachine : Registry.CurrentUser;
            return GetHDRegString(hcKey, section, entry);
        }

        public static string GetHDProfileDirEx(string szSection, string szItem, bool bLocalMachine)
        {
            // Same single trailing backslash removal as GetHDProfileDir, but for one hive. The
            // result can be null when the entry is absent.
            string profileDir = GetHDProfileStringEx(szSection, szItem, bLocalMachine);
            if (!string.IsNullOrEmpty(profileDir) && profileDir[profileDir.Length - 1] == '\\')
                profileDir = profileDir.Substring(0, profileDir.Length - 1);
            return profileDir;
        }

        public static string GetHDRegStringEx(string section, string entry, bool bLocalMachine)
        {
            // Maps null to an empty string, so the result is never null.
            string retVal = GetHDProfileStringEx(section, entry, bLocalMachine);
            if (string.IsNullOrEmpty(retVal))
                return string.Empty;
            return retVal;
        }

        public static bool AllowSharedDialogs()
        {
            // Reads "Internal" with a default of true, so shared dialogs are allowed unless the
            // entry explicitly parses as false.
            return GetHDRegBool("Internal", HDIE_ALLOW_SHARED_DIALOGS, true);
        }

        /// <summary>
        /// '$' is doubled. ASCII letters and digits are copied. Every other character becomes '$'
        /// plus two hex digits if its code is below 256, otherwise "$u" plus four hex digits. So "a
        /// b" gives "a$20b", U+00E9 gives "$E9" and U+20AC gives "$u20AC". The ch &gt; 127 test
        /// escapes non-ASCII letters that Char.IsLetterOrDigit would accept.
        /// </summary>
        private static string HDTextToJSText(string szText)
        {
            if (szText == null)
                throw new ArgumentNullException("szText");
            var jsTextBuilder = new StringBuilder();
            foreach (char ch in szText)
            {
                if (ch == '$')
                    jsTextBuilder.Append("$$");
                else if (ch > 127 || !Char.IsLetterOrDigit(ch))
                {
                    if ((ch & 0xFF00) == 0)
                        jsTextBuilder.AppendFormat("${0:X2}", (uint)ch);
                    else
                        jsTextBuilder.AppendFormat("$u{0:X4}", (uint)ch);
                }
                else
                    jsTextBuilder.Append(ch);
            }
            return jsTextBuilder.ToString();
        }

        public static string HDToJSVarName(string szCmpName, string pszNameSpace = null)
        {
            string prefix = string.Empty;
            // Underscore is always escaped (as $5F) inside encoded text, so the "_" added here is
            // the only raw underscore. For example ("my name", "ns") gives "ns_my$20name".
            if (!String.IsNullOrEmpty(pszNameSpace))
                prefix = HDTextToJSText(pszNameSpace) + "_";
            string infix = HDTextToJSText(szCmpName);
            return prefix + infix;
        }

        public static bool IsHexDigit(Char ch)
        {
            // Only ASCII hex digits count, not full-width or other Unicode digits.
            if ('0' <= ch && ch <= '9' ||
                'a' <= ch && ch <= 'f' ||
                'A' <= ch && ch <= 'F')
                return true;

            return false;
        }

        /// <summary>
        /// Any non-hex character yields 0, so JSToHDVarName decodes a malformed escape digit as
        /// zero instead of failing.
        /// </summary>
        public static int HexValue(Char ch)
        {
            if ('0' <= ch && ch <= '9')
                return ch - '0';
            else if ('a' <= ch && ch <= 'f')
                return ch - 'a' + 10;
            else if ('A' <= ch && ch <= 'F')
                return ch - 'A' + 10;

            return 0;
        }

        /// <summary>
        /// Reverses HDTextToJSText: "$$" gives '$', "$XX" gives one character from two hex digits
        /// and "$uXXXX" from four. Example "a$20b": at the '$' the next two characters give 0x20,
        /// so the output is "a b". An escape cut short at the end of the text makes the whole
        /// result empty. A lone trailing '$' is copied unchanged.
        /// </summary>
        public static string JSToHDVarName(string szJSName)
        {
            if (szJSName == null)
                throw new ArgumentNullException("szJSName");
            var hdTextBuilder = new StringBuilder();
            int nTextLen = szJSName.Length;
            for (int i = 0; i < nTextLen; i++)
            {
                char ch = szJSName[i];
                if (ch == '$' && (i + 1) < nTextLen)
                {
                    if (szJSName[i + 1] == '$')
                    {
                        hdTextBuilder.Append(ch);
                        i++;
                    }
                    else
                    {
                        bool bUnicode = (szJSName[i + 1] == 'u');
                        if (bUnicode)
                            i++;
                        Int32 usCharValue = 0;
                        // j counts from 2 only to fix the number of digits read: two passes for
                        // "$XX" and four for "$uXXXX". i already points at 'u' in the second case.
                        for (int j = 2; j < (bUnicode ? 6 : 4); j++)
                        {
                            i++;
                            if (i >= nTextLen)
                                return string.Empty;
                            usCharValue = usCharValue * 16 + HexValue(szJSName[i]);
                        }
                        if (bUnicode)
                            hdTextBuilder.Append((Char)usCharValue);
                        else
                            hdTextBuilder.Append((Char)usCharValue);
                    }
                }
                else
                    hdTextBuilder.Append(ch);
            }
            return hdTextBuilder.ToString();
        }

        public static string EscapeIllegalChars(string cText, string newlineReplacement = "<BR>", string crlfReplacement = "<BR>", string quoteReplacement = @"\'", bool escapeForHTML = true, string dblquoteReplacement = "\\\"")
        {
            // cText must not be null, because its Length is read first. The extra capacity only
            // sizes the builder and does not limit the output.
            int cTextLen = cText.Length;
            StringBuilder strippedText = new StringBuilder(cTextLen + WORDPERFECT17);
            var lowerText = cText.ToLower();
            for (int i = 0; i < cTextLen; i++)
            {
                if (cText[i] == '\n')
                    strippedText.Append(newlineReplacement);
                else if (cTextLen >= i + 2 && cText.Substring(i, 2) == "\r\n")
                {
                    strippedText.Append(crlfReplacement);
                    i++;
                }
                else if (!escapeForHTML && cTextLen >= i + 9 && lowerText.Substring(i, 9) == "</script>")
                {
                    // Only used when HTML escaping is off. The output is the first two characters,
                    // then the text " + ", then the remaining seven: "</script>" becomes </" +
                    // "script>, with its original case kept. Inside a double-quoted script string
                    // this splits the tag across two literals. Adding 8 plus the loop's increment
                    // skips all nine characters.
                    strippedText.Append(cText.Substring(i, 2) + @""" + """ + cText.Substring(i + 2, 7));
                    i += 8;
                }
                else if (cText[i] == '\\')
                {
                    if (cTextLen >= i + 2 && cText.Substring(i, 2) == @"\n")
                    {
                        strippedText.Append(newlineReplacement);
                        i++;
                    }
                    else if (cTextLen >= i + 4 && cText.Substring(i, 4) == @"\r\n")
                    {
                        strippedText.Append(crlfReplacement);
                        i += 3;
                    }
                    else if (cTextLen >= i + 2 && cText.Substring(i, 2) == @"\2")
                    {
                        strippedText.Append(@"\2");
                        i++;
                    }
                    else
                        strippedText.Append(@"\\");
                }
                else if (cText[i] == '"')
                    strippedText.Append(dblquoteReplacement);
                else if (cText[i] == '\'')
                    strippedText.Append(quoteReplacement);
                else if (escapeForHTML && cText[i] == '&')
                    strippedText.Append("&amp;");
                else if (escapeForHTML && cText[i] == '<')
                    strippedText.Append("&lt;");
                else if (escapeForHTML && cText[i] == '>')
                    strippedText.Append("&gt;");
                else if (escapeForHTML && cText[i] == '\u2028')
                    strippedText.Append(@"\u2028");
                else
                    strippedText.Append(cText[i]);
            }
            
            return strippedText.ToString();
        }

        /// <summary>
        /// Returns the first non-empty "Locations" value in this order: main base path for local
        /// machine, then current user (both with one trailing backslash removed), then HD11 local
        /// machine and current user, then HD2009 local machine and current user. Returns an empty
        /// string when none is found.
        /// </summary>
        public static string GetCaretPath(string iniEntry)
        {
            const string locationsSectionName = "Locations";

            string sPath = null;

            if (string.IsNullOrEmpty(sPath))
                sPath = GetHDProfileDirEx(locationsSectionName, iniEntry, true);

            if (string.IsNullOrEmpty(sPath))
                sPath = GetHDProfileDirEx(locationsSectionName, iniEntry, false);

            if (string.IsNullOrEmpty(sPath))
                sPath = GetHD11RegString(Registry.LocalMachine, locationsSectionName, iniEntry);

            if (string.IsNullOrEmpty(sPath))
                sPath = GetHD11RegString(Registry.CurrentUser, locationsSectionName, iniEntry);

           if (string.IsNullOrEmpty(sPath))
                sPath = GetHD2009HDRegString(Registry.LocalMachine, locationsSectionName, iniEntry);

            if (string.IsNullOrEmpty(sPath))
                sPath = GetHD2009HDRegString(Registry.CurrentUser, locationsSectionName, iniEntry);

            return sPath ?? string.Empty;
        }

        /// <summary>
        /// Same six sources as GetCaretPath, but at each base path the current-user hive is tried
        /// before local machine.
        /// </summary>
        public static string GetCaretPathForImport(string iniEntry)
        {
            const string locationsSectionName = "Locations";

            string sPath = null;

            if (string.IsNullOrEmpty(sPath))
                sPath = GetHDProfileDirEx(locationsSectionName, iniEntry, false);

            if (string.IsNullOrEmpty(sPath))
                sPath = GetHDProfileDirEx(locationsSectionName, iniEntry, true);

            if (string.IsNullOrEmpty(sPath))
                sPath = GetHD11RegString(Registry.CurrentUser, locationsSectionName, iniEntry);

            if (string.IsNullOrEmpty(sPath))
                sPath = GetHD11RegString(Registry.LocalMachine, locationsSectionName, iniEntry);

            if (string.IsNullOrEmpty(sPath))
                sPath = GetHD2009HDRegString(Registry.CurrentUser, locationsSectionName, iniEntry);

            if (string.IsNullOrEmpty(sPath))
                sPath = GetHD2009HDRegString(Registry.LocalMachine, locationsSectionName, iniEntry);

            return sPath ?? string.Empty;
        }

        /// <summary>
        /// Null or empty file is returned unchanged. Text starting with "PLUGIN" keeps its
        /// directory and extension untouched. A non-rooted path whose directory part begins with a
        /// backslash is placed under the template files directory. A relative result gets dir, or
        /// the template files directory when dir is empty, and then ext replaces any existing
        /// extension.
        /// </summary>
        public static string MakeFullPath(string file, string dir, string ext)
        {
            string fullPath = file;
            bool bCheckExtension = true;
            if (String.IsNullOrEmpty(fullPath))
                return fullPath;

            // logic for plugin, etc here...
            if (fullPath.IndexOf("PLUGIN") == 0)
            {
                bCheckExtension = false;
            }
            else
            {
                string workingDir = EnforceEndingDirSep(Path.GetDirectoryName(fullPath));
                if (!Path.IsPathRooted(fullPath) && !String.IsNullOrEmpty(workingDir) && workingDir.Substring(0, 1) == @"\")
                {
                    fullPath = Path.Combine(HdDir.GetDirectory(EvmeDexDirectories.TemplateFiles), fullPath);
                }
                else if (fullPath.Substring(0, 1) == "^")
                {
                    // '^' character resolution:
                    //  HD Reg String with  characters before \\ as sIniEntry
                    //  e.g. if PathInMessage is ^TemplateDir\a\b\c\d
                    //          then HDRegString: TemplateDir will be looked up
                    //          and the upcoming path will become
                    //          %looked_up_path%\a\b\c\d
                    int workingDirFirstSepIdx = workingDir.IndexOf(@"\");
                    int workingDirFirstSepIdx2 = workingDir.IndexOf("/");
                    if (workingDirFirstSepIdx2 >= 0)
                    {
                        if (workingDirFirstSepIdx < 0 || workingDirFirstSepIdx2 < workingDirFirstSepIdx)
                        {
                            workingDirFirstSepIdx = workingDirFirstSepIdx2;
                        }
                    }
                    // For "^TemplateDir\a\b\c.docx" the entry is "TemplateDir" and the remainder
                    // is "a\b". If GetCaretPath returns "D:\T", the result is "D:\T\a\b\c.docx".
                    // If no location is found, the path stays relative and the default directory
                    // is prepended below.
                    string iniEntry = workingDir.Substring(1, workingDirFirstSepIdx - 1);
                    // The earlier of the first backslash or forward slash ends the entry name.
                    // Leading and trailing backslashes are trimmed from the remainder so
                    // Path.Combine does not treat it as rooted.
                    workingDir = workingDir.Substring(workingDirFirstSepIdx, workingDir.Length - workingDirFirstSepIdx).Trim(new Char[] { '\\' });
                    string newDir = GetCaretPath(iniEntry);
                    fullPath = Path.Combine(newDir, workingDir, Path.GetFileName(file));
                }
            }

            if (bCheckExtension && !Path.IsPathRooted(fullPath))
            {
                string newDir = null;
                if (String.IsNullOrEmpty(dir))
                {
                    FileType ft = FileType.MSWordTemplate;
                    switch (ft)
                    {
                        case FileType.BinaryAnswerFile:
                        case FileType.XMLAnswerFile:
                        case FileType.TextAnswerFile:
                            newDir = HdDir.GetDirectory(EvmeDexDirectories.AnswerFiles);
                            break;
                    }

                    if (String.IsNullOrEmpty(newDir))
                        newDir = HdDir.GetDirectory(EvmeDexDirectories.TemplateFiles);

                }
                else
                    newDir = dir;

                fullPath = Path.Combine(newDir, fullPath);
            }

            if (!String.IsNullOrEmpty(ext) & bCheckExtension)
            {
                // Path.ChangeExtension accepts ext with or without a leading dot and replaces any
                // existing extension.
                fullPath = Path.ChangeExtension(fullPath, ext);
            }
            return fullPath;
        }

        public static string MakeFullPath(string file)
        {
            return MakeFullPath(file, null, null);
        }

        public static string MakeFullPath(string file, string dir)
        {
            return MakeFullPath(file, dir, null);
        }

        /// <summary>
        /// Writes entries to slots 1..n as "path|date|pinned". The date uses en-US formatting so
        /// GetHDRegMRUEntry can parse it in any user culture, and IsPinned's "True"/"False" is
        /// accepted by bool.TryParse. An empty section or template throws ArgumentNullException,
        /// and a template without {0} throws ArgumentException.
        /// </summary>
        public static void WriteHDRegMRUEntries(string section, string entryTemplate, IEnumerable<MRUEntry> mruEntries)
        {
            if (String.IsNullOrEmpty(section))
                throw new ArgumentNullException("section");
            if (String.IsNullOrEmpty(entryTemplate))
                throw new ArgumentNullException("entryTemplate");
            if (entryTemplate.IndexOf("{0}") < 0)
                throw new ArgumentException("Entry template is invalid.", "entryTemplate");
            if (mruEntries == null)
                throw new ArgumentNullException("mruEntries");

            var i = 1;

            foreach (MRUEntry entry in mruEntries)
            {
                string registryEntry = string.Format(entryTemplate, i++);
                WriteHDRegString(section, registryEntry, string.Format("{0}|{1}|{2}", entry.FilePath, entry.LastOpened.ToString(new CultureInfo("en-US")), entry.IsPinned));
            }

            // Deletes the slots after the last written one until the first empty slot, so a
            // shorter list does not leave stale entries. Slots beyond a gap are kept. A slot whose
            // value comes from local machine is not deleted, but the scan still moves past it.
            string mruName = string.Format(entryTemplate, i++);
            while (!string.IsNullOrEmpty(GetHDRegString(section, mruName, null)))
            {
                DeleteHDRegString(section, mruName);
                mruName = string.Format(entryTemplate, i++);
            }
        }

        /// <summary>
        /// Reads slots from 1 upward into a list that is filled before returning. It stops at the
        /// first missing slot or once maxEntriesToRead entries are collected. With 0 the count
        /// check never matches, so reading runs to the first empty slot, and a negative value
        /// throws from the List capacity.
        /// </summary>
        public static IEnumerable<MRUEntry> ReadHDRegMRUEntries(string section, string entryTemplate, int maxEntriesToRead)
        {
            if (string.IsNullOrEmpty(section))
                throw new ArgumentNullException("section");
            if (string.IsNullOrEmpty(entryTemplate))
                throw new ArgumentNullException("entryTemplate");
            if (entryTemplate.IndexOf("{0}", StringComparison.Ordinal) < 0)
                throw new ArgumentException("Entry template is invalid.", "entryTemplate");

            List<MRUEntry> mruEntries = new List<MRUEntry>(maxEntriesToRead);

            int index = 1;
        
            while (true)
            {
                try
                {
                    MRUEntry mruEntry = GetHDRegMRUEntry(section, entryTemplate, index++);
                    if (mruEntry == null)
                        break;

                    mruEntries.Add(mruEntry);
                    if (mruEntries.Count == maxEntriesToRead)
                        break;
                }
                // Swallow exceptions from a malformed entry and continue processing other
                // entries. Stop when the slot itself cannot be read at all.
                catch
                {
                    try
                    {
                        // index was already advanced by the post-increment, so index - 1 is the
                        // slot that just failed.
                        GetHDRegString(section, string.Format(entryTemplate, index - 1), null);
                    }
                    catch
                    {
                        break;
                    }
                }
            }

            return mruEntries;
        }

        /// <summary>
        /// Returns null for a missing slot and throws for a malformed one, which
        /// ReadHDRegMRUEntries catches.
        /// </summary>
        public static MRUEntry GetHDRegMRUEntry(string section, string entryTemplate, int index)
        {
            // Registry Entry 1 looks like: "c:\temp\foo.rtf|1/17/2014 12:22:45 PM|True"
            string entry = GetHDRegString(section, string.Format(entryTemplate, index), null);
            if (string.IsNullOrEmpty(entry))
                return null; // simply not found

            // Fields after the third are ignored. The path must parse as an absolute URI: a drive
            // path such as c:\temp\foo.rtf becomes a file URI, and LocalPath turns it back into a
            // local path. Relative paths are rejected.
            string[] nameValue = entry.Split('|');
            if (nameValue.Length < 3)
                throw new Exception(string.Format(@"The MRU registry entry '{0}\{1}' is not valid.", section, entry));

            string filePath = nameValue[0];
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentException(string.Format(@"The MRU registry entry '{0}\{1}' does not contain a valid file path.", section, entry));

            Uri absoluteUri;
            if (!Uri.TryCreate(filePath, UriKind.Absolute, out absoluteUri))
                throw new ArgumentException(string.Format(@"The MRU registry entry '{0}\{1}' does not contain a valid file path.", section, entry));

            DateTime lastOpened;
            if (!DateTime.TryParse(nameValue[1], new CultureInfo("en-US"), DateTimeStyles.None, out lastOpened))
                throw new ArgumentException(string.Format(@"The MRU registry entry '{0}\{1}' does not contain a valid last opened date.", section, entry));

            bool isPinned;
            // bool.TryParse accepts only "True" or "False", in any case, so "yes" or "1" make the
            // entry invalid.
            if (!bool.TryParse(nameValue[2], out isPinned))
                throw new ArgumentException(string.Format(@"The MRU registry entry '{0}\{1}' does not contain a valid pinned value.", section, entry));

            return new MRUEntry(absoluteUri.LocalPath, lastOpened, isPinned);
        }

        public static double Fmod(double x, double y)
        {
            // Math.IEEERemainder rounds the quotient to the nearest integer, so its result can
            // have the opposite sign to x. Adding or subtracting |y| gives the C fmod result,
            // whose sign follows x. Fmod(5,3): 5-3*2=-1, plus 3 gives 2. Fmod(-5,3): -5+6=1, minus
            // 3 gives -2. y of 0 returns NaN unchanged.
            double n = Math.IEEERemainder(x, y);
            if (!Double.IsNaN(n) && n != 0.0)
            {
                if (x >= 0.0)
                {
                    if (n < 0.0)
                        n += Math.Abs(y);
                }
                else
                {
                    if (n > 0.0)
                        n -= Math.Abs(y);
                }
            }
            return n;
        }

        public static double Modf(double x, out double intPart)
        {
            // set int to the integral part of d
            intPart = Math.Truncate(x);
            // and retun the difference (where x = int + i)
            return x - intPart;
        }

        public static double FUDGE_FACTOR(int p)
        {
            // p is used directly as an index, with no range check here.
            return HdFloatFudgeFactors[p];
        }

        /// <summary>
        /// Values with no fractional part are returned unchanged. Otherwise the value is moved away
        /// from zero by the fudge factor for decimalPlaces, scaled by the matching power of ten,
        /// optionally moved a further 0.5 away from zero, truncated toward zero and scaled back.
        /// Without round the digits beyond decimalPlaces are cut off. Because decimalPlaces may be
        /// 7, both tables need at least eight entries.
        /// </summary>
        public static double FudgeDouble(double inputNum, int decimalPlaces = 7, bool round = false)
        {
            if (decimalPlaces < 0 || decimalPlaces > 7)
                throw new ArgumentOutOfRangeException("decimalPlaces");

            double outputNum = inputNum;
            double fracPart = 0.0;
            if (outputNum < 0.0)
                fracPart = outputNum - Math.Ceiling(outputNum);
            else
                fracPart = outputNum - Math.Floor(outputNum);

            if (fracPart != 0.0)
            {
                if (outputNum < 0.0)
                    outputNum -= HdFloatFudgeFactors[decimalPlaces];
                else
                    outputNum += HdFloatFudgeFactors[decimalPlaces];
                // We assume we will never pass in a negative decimal places to 
                // convert. We could easily put the functionality to allow negative
                // values in here, but don't see the need.
                int PowTen = PowTenTable[decimalPlaces];
                outputNum *= PowTen;
                if (round)
                {
                    if (outputNum < 0.0)
                        outputNum -= .5;
                    else
                        outputNum += .5;
                }
                outputNum = Math.Truncate(outputNum);
                outputNum /= PowTen;
            }
            return outputNum;
        }

        public static double Percent(int a, int b)
        {
            // b of 0 returns 0 instead of infinity or NaN. Percent(1,3) gives 33.333….
            return (b != 0) ? (double)a / (double)b * 100.0 : 0.0;
        }

        public static string PercentStr(int a, int b, int prec = 1)
        {
            // prec is passed to DoubleToStr, and '%' is appended to the formatted number.
            return DoubleToStr(Percent(a, b), prec) + "%";
        }

        // The base assembly/exe location path
        public static string GetCurrentProcessFilePath()
        {
            // Requires a managed entry assembly. Assembly.GetEntryAssembly() returns null in some
            // hosts, and Location would then throw.
            return Assembly.GetEntryAssembly().Location;
        }

        // The containing folder of the base assembly/exe
        public static string GetCurrentProcessFolder()
        {
            return Path.GetDirectoryName(GetCurrentProcessFilePath());
        }

        // The containing code project folder, which may or may not be the same as the executing folder
        public static string GetCurrentProcessProjectFolder()
        {
            return TrimFolder(GetCurrentProcessFolder());
        }

        // The containing code solution folder, which may or may not be the same as the project folder
        public static string GetCurrentProcessSolutionFolder()
        {
            // When the project folder ends with "\" plus the executable name without extension,
            // that last segment is removed. For example "C:\src\Sln\MyApp" with MyApp.exe gives
            // "C:\src\Sln". Otherwise the project folder is returned as-is.
            var processName = "\\" + Path.GetFileNameWithoutExtension(GetCurrentProcessFilePath());
            var projectFolder = GetCurrentProcessProjectFolder();
            if (projectFolder.EndsWith(processName))
                return projectFolder.Substring(0, projectFolder.Length - processName.Length);
            return projectFolder;
        }

        public static string GetCurrentProcessName()
        {
            // An assembly full name has the form "Name, Version=…, Culture=…, PublicKeyToken=…",
            // so the text before the first comma is the simple name, such as "MyApp". With no
            // comma, or one at position 0, the full name is returned.
            string fullName = Assembly.GetEntryAssembly().FullName;
            int commaIndex = fullName.IndexOf(',');
            if (commaIndex <= 0)
                return fullName;
            return fullName.Substring(0, commaIndex);
        }

        public static string GetCurrentAssemblyFilePath()
        {
            // Returns the location of the assembly that contains this code, which can differ from
            // the entry assembly used by GetCurrentProcessFilePath.
            return Assembly.GetExecutingAssembly().Location;
        }
    }
}

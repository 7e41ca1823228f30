/*
 * Converts XML text to bool or int, throwing XmlException for any text it does not accept.
 */
using System;
using System.Xml;

namespace EvmeDex.Platform.Utility
{
    public static class XmlUtil
    {
        public static bool StringToBoolean(string s)
        {
            // Only the exact lowercase words and "1"/"0" are accepted, so "True", " true" or null
            // throw.
            if (s == "true") return true;
            if (s == "1") return true;
            if (s == "false") return false;
            if (s == "0") return false;
            throw new XmlException("Invalid Boolean value.");
        }

        public static int StringToInteger(string s)
        {
            int i;
            // TryParse uses the current culture; null, empty or out-of-range text such as
            // "2147483648" throws.
            if (!Int32.TryParse(s, out i))
                throw new XmlException("Invalid integer value");
            else
                return i;
        }
    }
}

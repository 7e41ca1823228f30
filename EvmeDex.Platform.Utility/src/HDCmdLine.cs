using System;

namespace EvmeDex.Platform.Utility
{
    public class HDCmdLine : HDFileName
    {
        private string _switches;

        // Create default HDCmdLine object

        public HDCmdLine()
        {
            _switches = string.Empty;
        }

        // Create HDCmdLine object from string
        public HDCmdLine(string szCmdLine)
        {
            SetCmdLine(szCmdLine);
        }

        // Create HDCmdLine object from individual components
        public HDCmdLine(string szPath, string szName, string szExtension, string szSwitches) : base(szPath, szName, szExtension)
        {
            SetSwitches(szSwitches);
        }

        // Create HDCmdLine object from HDFileName object
        public HDCmdLine(HDFileName fileName) : base(fileName)
        {
        }

        // copy constructor
        public HDCmdLine(HDCmdLine other) : base(other)
        {
            _switches = other._switches;
        }

        /// <summary>
        /// Every field is cleared first, so a null, blank or bare-quote command line leaves the
        /// object empty rather than keeping an earlier value.
        /// </summary>
        public void SetCmdLine(string szCmdLine)
        {
            _scheme = string.Empty;
            _root = string.Empty;
            _path = string.Empty;
            _name = string.Empty;
            _extension = string.Empty;
            _params = string.Empty;
            _bHasExt = false;
            _bIsRemote = false;
            _switches = string.Empty;

            if (szCmdLine == null) return; // nothing to do here
            // remove leading and trailing spaces from szCmdLine
            string temp = szCmdLine;
            temp = temp.Trim(' ');

            if (string.IsNullOrEmpty(temp))
                return; // nothing to do here

            if (temp[0] == '"')
            {
                // make sure it's more than just '"' or '""' since they are special
                if (temp.Length == 1 || (temp.Length == 2 && temp[1] == '"'))
                    return;
            }

            // Let's handle the switches stuff first
            // If the name is in quotes, let's find the closing quote and start from there
            // Otherwise, let's assume the first '/' is the start of the switches. It's not legal
            // to have a '/' in a path name anyway
            int iIndexOfSwitches;
            // A quoted name ends at the next quote, and the switches are taken to start just after
            // it, so a '/' inside the quotes is never read as a switch.
            if (temp[0] == '"' && temp.IndexOf("\"", 1) != -1)
            {
                iIndexOfSwitches = temp.IndexOf("\"", 1) + 1;
            }
            else
            {
                iIndexOfSwitches = temp.IndexOf("/");
                // A '/' only starts the switches when it opens the string or follows a space, so
                // "a/b" stays whole as a path.
                if (iIndexOfSwitches != -1 && iIndexOfSwitches > 0 && temp[iIndexOfSwitches - 1] != ' ')
                {
                    iIndexOfSwitches = -1; // assume this isn't a switch, then...
                }
            }

            // use iIndexOfSwitches to stick everything from there to end into _switches
            if (iIndexOfSwitches != -1)
            {
                // The switches run from the found index to the end of the string. For
                // "\"c:\x.doc\" /w", that is the quote at index 9 and onward, which SetSwitches
                // then trims.
                SetSwitches(temp.Substring(iIndexOfSwitches, temp.Length - iIndexOfSwitches));

                // An index of 0 means the whole string was switches, and no path or name is left.
                if (iIndexOfSwitches > 0)
                    temp = temp.Substring(0, iIndexOfSwitches);
                else
                    temp = string.Empty;
            }

            // Remove leading and trailing quotes, if they are there
            if (temp.Length > 0 && temp[0] == '"')
            {
                // A length of 1 cannot reach here from the bare-quote check above, but it is kept
                // as a guard.
                if (temp.Length == 1) // we've checked above for "" and "
                    temp = string.Empty;
                else
                    temp = temp.Substring(1, temp.Length - 1); // skip the 1st quote
                int iLen = temp.Length;
                if (iLen > 0 && temp[iLen - 1] == '"') // remove the last quote if there is one
                {
                    if (iLen > 1) // it's okay if it's '"'
                        temp = temp.Substring(0, iLen - 1);
                    else
                        temp = string.Empty;
                }

                // Spaces between the closing quote and the switches were left in temp, so they are
                // trimmed after the quotes are removed.
                temp = temp.Trim(' '); // just in case something like '"file" /w /d' was passed in
            }

            // when we get here, temp should contain the full path + file name
            SetPathAndFileName(temp);
        }

        // returns an HDCmdLine (path, name, extension, and switches) as a string
        public override string GetCmdLine()
        {
            string temp = base.GetCmdLine();
            // One space separates the switches from the path part, and it is only added when there
            // are switches.
            if (!string.IsNullOrEmpty(_switches))
                temp += " " + GetSwitches();
            return temp;
        }

        // set/clear switches
        public void SetSwitches(string szSwitches)
        {
            // This throws on a null argument, so callers must pass a string, even an empty one.
            _switches = szSwitches.Trim(' ');
        }

        public void ClearSwitches()
        {
            _switches = string.Empty;
        }

        // get switches
        public string GetSwitches()
        {
            return _switches;
        }

        // append switches
        public void AppendSwitches(string szSwitches)
        {
            // A space is added only when the appended text does not already begin with one. If
            // _switches is empty, the result then starts with a space.
            if (szSwitches.Length > 0 && szSwitches[0] != ' ')
                _switches += " ";
            _switches += szSwitches;
        }

        // IsNull tells whether this command line is empty
        public override bool IsNull()
        {
            // Empty only when both the file name part and the switches are empty.
            return base.IsNull() && string.IsNullOrEmpty(GetSwitches());
        }

        public override void Reset()
        {
            _switches = string.Empty;
            base.Reset();
        }

        // returns -1, 0, or 1 indicating whether the current HDCmdLine instance precedes, follows, or occurs in the same position in
        // the sort order as the value parameter. The comparison is based on case insensitive path, name, extension, and switches comparison
        public int CompareTo(HDCmdLine cmdLine)
        {
            int returnCode = base.CompareTo(cmdLine);
            if (returnCode != 0)
                return returnCode;

            // The switches break ties only after path, name and extension compare equal, and case
            // is ignored.
            return string.Compare(_switches, cmdLine._switches, StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Shared helpers for adding a scheme to URLs, showing warning and error message boxes, copying a
 * file into memory and writing to the Windows Application event log under one fixed source name.
 * NormalizeUrl adds http or https to bare host strings, and PackageFileStream returns a stream
 * that must be rewound before it is read.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace Common
{
    public static class Helpers
    {
        private const string _EvmeDexPluginName = "EvmeDex Upload Plugin";

        public static string NormalizeUrl(string url)
        {
            // If a scheme is already present, the method returns the input as passed, before any
            // slash was stripped.
            string normalized = url;
            // A single leading slash is dropped but a double slash is kept. An empty string
            // throws, and so does a lone slash, because url[1] is read.
            if (url[0] == '/' && url[1] != '/')
            {
                url = url.Substring(1);
            }

            // check if a scheme has been specified
            if (url.IndexOf("http://", StringComparison.InvariantCultureIgnoreCase) != 0
                && url.IndexOf("https://", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                int? port = null;

                // skip past host token
                int index = 0;
                // The host token is letters, digits, hyphens and dots only. The scan stops at the first
                // other character.
                for (; index < url.Length && (char.IsLetterOrDigit(url[index]) || url[index] == '-' || url[index] == '.'); index++)
                { }

                if (index < url.Length && url[index] == ':')
                {
                    // skip the colon and parse the optionnal port number
                    int start = ++index;
                    for (; index < url.Length && char.IsDigit(url[index]); index++)
                    { }

                    int portNum;
                    if (index - start > 1 && int.TryParse(url.Substring(start, index - start), out portNum))
                    {
                        port = portNum;
                    }
                }

                if (port == 443)
                {
                    normalized = "https://" + url;
                }
                else
                {
                    normalized = "http://" + url;
                }
            }

            return normalized;
        }

        public static void WarningMessage(string msg)
        {
            MessageBox.Show(msg, GenericMessages.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ErrorMessage(string msg)
        {
            MessageBox.Show(msg, GenericMessages.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static Stream PackageFileStream(string filePath)
        {
            Stream content = new MemoryStream();

            FileStream fstream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            byte[] bytesBuffer = new Byte[1024];

            int bytesRead = 0;
            while ((bytesRead = fstream.Read(bytesBuffer, 0, bytesBuffer.Length)) != 0)
            {
                content.Write(bytesBuffer, 0, bytesRead);
            }
            fstream.Close();

            // The position is left at the end after the writes, so a reader must seek to zero
            // first; ReadAllBytes does this itself. The caller owns and disposes the returned
            // stream.
            return content;
        }

        public static void EventLogError(string msg)
        {
            // Registers the source in the Application log on first use, so that WriteEntry has a
            // source to write under.
            if (!EventLog.SourceExists(_EvmeDexPluginName))
            {
                EventLog.CreateEventSource(_EvmeDexPluginName, "Application");
            }
            EventLog.WriteEntry(_EvmeDexPluginName, msg, EventLogEntryType.Error);
        }

        public static void EventLogInfo(string msg)
        {
            if (!EventLog.SourceExists(_EvmeDexPluginName))
            {
                EventLog.CreateEventSource(_EvmeDexPluginName, "Application");
            }
            EventLog.WriteEntry(_EvmeDexPluginName, msg, EventLogEntryType.Information);
        }
    }
}

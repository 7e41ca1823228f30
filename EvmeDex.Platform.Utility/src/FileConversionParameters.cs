/*
 * Holds the settings for one file conversion: input and output paths, PDF output flags and
 * permissions, user and owner passwords, a text encoding name, and a free-form set of metadata
 * name/value pairs. String setters map null to an empty string, so the matching getters never
 * return null. Enumerating the object yields only the metadata pairs, not the other settings.
 */
using System.Collections.Generic;
using System.Collections;

namespace EvmeDex.Platform.Utility
{
    public class FileConversionParameters : IEnumerable<KeyValuePair<string, string>>
    {
        string _inputFile = string.Empty;
        string _outputFile = string.Empty;
        PdfOutputFlags _pdfOutputFlags;
        PdfPermissions _pdfPermissions;
        string _userPassword = string.Empty;
        string _ownerPassword = string.Empty;
        string _encoding = string.Empty;
        Dictionary<string, string> _dict = new Dictionary<string, string>();

        public FileConversionParameters() { }

        public string GetInputFile()
        {
            return _inputFile;
        }
        public void SetInputFile(string inputFile)
        {
            _inputFile = inputFile == null ? string.Empty : inputFile;
        }

        public string GetOutputFile()
        {
            return _outputFile;
        }
        public void SetOutputFile(string outputFile)
        {
            _outputFile = outputFile == null ? string.Empty : outputFile;
        }

        public PdfOutputFlags GetPdfOutputFlags()
        {
            return _pdfOutputFlags;
        }
        public void SetPdfOutputFlags(PdfOutputFlags pdfOutputFlags)
        {
            _pdfOutputFlags = pdfOutputFlags;
        }

        public PdfPermissions GetPdfPermissions()
        {
            return _pdfPermissions;
        }
        public void SetPdfPermissions(PdfPermissions pdfPermissions)
        {
            _pdfPermissions = pdfPermissions;
        }

        public void SetUserPassword(string password)
        {
            _userPassword = password == null ? string.Empty : password;
        }
        public string GetUserPassword()
        {
            return _userPassword;
        }

        public void SetOwnerPassword(string password)
        {
            _ownerPassword = password == null ? string.Empty : password;
        }
        public string GetOwnerPassword()
        {
            return _ownerPassword;
        }

        public void SetEncoding(string encoding)
        {
            _encoding = encoding == null ? string.Empty : encoding;
        }
        public string GetEncoding()
        {
            return _encoding;
        }

        /// <summary>
        /// Null or empty names are ignored. A null value removes the entry and any other value adds
        /// or replaces it. Names match case-sensitively, because the dictionary uses the default
        /// string comparer.
        /// </summary>
        public void SetMetadataValue(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
                return;

            if (value == null)
                _dict.Remove(name);
            else
                _dict[name] = value;
        }
        /// <summary>
        /// A missing name and a name stored with an empty value both return an empty string;
        /// HasMetadataValue tells the two apart.
        /// </summary>
        public string GetMetadataValue(string name)
        {
            string value;
            if (!string.IsNullOrEmpty(name) && _dict.TryGetValue(name, out value))
                return value;

            return string.Empty;
        }

        #region Implementation of IEnumerable

        /// <summary>
        /// Returns the live dictionary enumerator, so calling SetMetadataValue during enumeration
        /// makes the next MoveNext throw.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _dict.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dict.GetEnumerator();
        }

        #endregion Implementation of IEnumerable

        public bool HasMetadataValue(string name)
        {
            return !string.IsNullOrEmpty(name) && _dict.ContainsKey(name);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Abstract base class for objects passed as output options to IPlatformAssembler.Convert methods.
    /// Instances of derived types should be created first, then specified properties should be set,
    /// as necessary.
    /// </summary>
    public abstract class OutputOptions
    {
        internal abstract object Options { get; }

        internal abstract bool PathHasValidOutputExtentension(string path);

        /// <summary>
        /// The output path's extension must match the concrete options type, or a plain Exception
        /// is thrown. A path without an extension always fails.
        /// </summary>
        internal object GetValidOptions(string outputPath)
        {
            if (!PathHasValidOutputExtentension(outputPath))
            {
                throw new Exception("The output options object is not congruent with the output format.");
            }

            return Options;
        }
    }

    /// <summary>
    /// Abstract base class for objects passed as output options during file assembly (to PDF or HTML).
    /// Instances of derived types should be created first, then specified properties should be set,
    /// as necessary. The abstract class is also an implementation of IEnumerable so its properties
    /// can be read during the file conversion process.
    /// </summary>
    public abstract class FileConversionOutputOptions : OutputOptions, IEnumerable<KeyValuePair<string, string>>
    {
        protected FileConversionParameters _parms = new FileConversionParameters();

        /// <summary>
        /// Enumerates _parms, the same store every property and SetValue write to.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _parms.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _parms.GetEnumerator();
        }

        internal override object Options
        {
            // Returns the instance itself, so later property changes stay visible to whoever holds
            // the options.
            get { return this; }
        }
    }

    /// <summary>
    /// This class implements IEnumerable and is intended for consumption by IPlatformAssembler.
    /// All this really does is provide the consumer with a way to enumerate all the property
    /// values that have been set.
    /// </summary>
    public class PdfOutputOptions : FileConversionOutputOptions
    {
        public PdfOutputFlags PdfOutputFlags
        {
            get { return _parms.GetPdfOutputFlags(); }
            set { _parms.SetPdfOutputFlags(value); }
        }
        public PdfPermissions PdfPermissions
        {
            get { return _parms.GetPdfPermissions(); }
            set { _parms.SetPdfPermissions(value); }
        }
        public string UserPassword
        {
            get { return _parms.GetUserPassword(); }
            set { _parms.SetUserPassword(value); }
        }
        public string OwnerPassword
        {
            get { return _parms.GetOwnerPassword(); }
            set { _parms.SetOwnerPassword(value); }
        }
        public string Title
        {
            // Title and the other metadata properties share keys with GetValue and SetValue, so
            // SetValue("Title", x) changes Title.
            get { return _parms.GetMetadataValue("Title"); }
            set { _parms.SetMetadataValue("Title", value); }
        }
        public string Subject
        {
            get { return _parms.GetMetadataValue("Subject"); }
            set { _parms.SetMetadataValue("Subject", value); }
        }
        public string Author
        {
            get { return _parms.GetMetadataValue("Author"); }
            set { _parms.SetMetadataValue("Author", value); }
        }
        public string Keywords
        {
            get { return _parms.GetMetadataValue("Keywords"); }
            set { _parms.SetMetadataValue("Keywords", value); }
        }
        public string Company
        {
            get { return _parms.GetMetadataValue("Company"); }
            set { _parms.SetMetadataValue("Company", value); }
        }
        public string Comments
        {
            get { return _parms.GetMetadataValue("Comments"); }
            set { _parms.SetMetadataValue("Comments", value); }
        }

        public string GetValue(string name)
        {
            return _parms.GetMetadataValue(name);
        }

        public bool HasValue(string name)
        {
            return _parms.HasMetadataValue(name);
        }

        public void SetValue(string name, string value)
        {
            _parms.SetMetadataValue(name, value);
        }

        internal override bool PathHasValidOutputExtentension(string path)
        {
            // The comparison is case-insensitive, so "report.PDF" is accepted.
            return (String.Compare(Path.GetExtension(path), ".pdf", true) == 0);
        }
    }

    public class TextOutputOptions : OutputOptions
    {
        /// <summary>
        /// A plain auto-property kept outside any parameter store. This class is not enumerable.
        /// </summary>
        public string Encoding { get; set; }

        internal override object Options
        {
            get { return this; }
        }

        internal override bool PathHasValidOutputExtentension(string path)
        {
            return (String.Compare(Path.GetExtension(path), ".txt", true) == 0);
        }
    }

    /// <summary>
    /// This class implements IEnumerable and is intended for consumption by IPlatformAssembler.
    /// All this class really does is provide the consumer with a way to enumerate all the property
    /// values that have been set.
    /// </summary>
    public class HtmlOutputOptions : FileConversionOutputOptions
    {
        public string Encoding
        {
            get { return _parms.GetEncoding(); }
            set { _parms.SetEncoding(value); }
        }
        public string Title
        {
            get { return _parms.GetMetadataValue("Title"); }
            set { _parms.SetMetadataValue("Title", value); }
        }
        public string Subject
        {
            get { return _parms.GetMetadataValue("Subject"); }
            set { _parms.SetMetadataValue("Subject", value); }
        }
        public string Author
        {
            get { return _parms.GetMetadataValue("Author"); }
            set { _parms.SetMetadataValue("Author", value); }
        }
        public string Keywords
        {
            get { return _parms.GetMetadataValue("Keywords"); }
            set { _parms.SetMetadataValue("Keywords", value); }
        }
        public string Company
        {
            get { return _parms.GetMetadataValue("Company"); }
            set { _parms.SetMetadataValue("Company", value); }
        }
        public string Comments
        {
            get { return _parms.GetMetadataValue("Comments"); }
            set { _parms.SetMetadataValue("Comments", value); }
        }

        public string GetValue(string name)
        {
            return _parms.GetMetadataValue(name);
        }

        public bool HasValue(string name)
        {
            return _parms.HasMetadataValue(name);
        }

        public void SetValue(string name, string value)
        {
            _parms.SetMetadataValue(name, value);
        }

        internal override bool PathHasValidOutputExtentension(string path)
        {
            var extension = Path.GetExtension(path);
            // Both ".html" and ".htm" are accepted, in any letter case.
            return (String.Compare(extension, ".html", true) == 0 || String.Compare(extension, ".htm", true) == 0);
        }
    }
}

/*
 * Turns a field appearance setting of six boolean flags and two delimiter strings into a single
 * XML element with one attribute per value, and reads it back. Reading validates against an XSD
 * embedded as a manifest resource and reads through a shared name table, so element names can be
 * compared by reference. Deserialize gives defaults for empty input or input that fails
 * validation. It gives null when the schema settings could not be built, when the root element is
 * not where expected, or when any exception occurs. The validation result is passed through a
 * static flag shared by every call. Clone and Equals copy and compare all eight values.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
    public class FieldAppearanceModel : IFieldAppearanceModel, IEquatable<IFieldAppearanceModel>
    {
        #region Static fields and methods
        /// <summary>
        /// Namespace prefix written on the root element by Serialize.
        /// </summary>
        private static readonly string s_prefix = "hd";
        /// <summary>
        /// Booleans are written as lowercase text; Boolean.TryParse in Deserialize accepts them
        /// regardless of case.
        /// </summary>
        private static readonly string s_trueString = "true";
        private static readonly string s_falseString = "false";

        /// <summary>
        /// The reader settings use this same table, so the element name the reader reports is the
        /// same string instance as s_fieldAppearanceElem, which the reference comparison in
        /// Deserialize needs.
        /// </summary>
        private static readonly NameTable s_nameTable = new NameTable();
        private static readonly string s_fieldAppearanceElem = s_nameTable.Add("FieldAppearance");
        private static readonly string s_hasVariableType = s_nameTable.Add("HasVariableType");
        private static readonly string s_hasFormats = s_nameTable.Add("HasFormats");
        private static readonly string s_hasAbbreviatedPlaceholderFields = s_nameTable.Add("HasAbbreviatedPlaceholderFields");
        private static readonly string s_hasComments = s_nameTable.Add("HasComments");
        private static readonly string s_hasAbbreviatedInstructionFields = s_nameTable.Add("HasAbbreviatedInstructionFields");
        private static readonly string s_hasRepeatFormat = s_nameTable.Add("HasRepeatFormat");
        private static readonly string s_leftDelimiter = s_nameTable.Add("LeftDelimiter");
        private static readonly string s_rightDelimiter = s_nameTable.Add("RightDelimiter");

        /// <summary>
        /// Namespace of the root element; attributes are written without a namespace.
        /// </summary>
        private static string s_fieldAppearanceNamespaceUri = "http://www.evmedex.com/schemas/field-appearance/2015";
        private static readonly XmlReaderSettings s_v2015ReaderSettings;
        private static readonly XmlWriterSettings s_writerSettings;
        /// <summary>
        /// Set to true by the validation handler and cleared before each read in Deserialize.
        /// </summary>
        private static bool s_hasXMLValidationError;

        static FieldAppearanceModel()
        {
            // If the resource is not found, these settings are null and Deserialize returns null
            // for any non-empty input.
            s_v2015ReaderSettings = CreateReaderSettings("EvmeDex.Platform.Views.Developer.FieldAppearance_2015.xsd");
            s_writerSettings = new XmlWriterSettings { Async = true, ConformanceLevel = ConformanceLevel.Document, CheckCharacters = true, Indent = true };
            s_hasXMLValidationError = false;
        }

        /// <summary>
        /// Loads the XSD from the executing assembly; a schema that cannot be read throws from the
        /// read callback. Returns settings that validate against it and skip comments, processing
        /// instructions and whitespace, or null when the resource stream is missing.
        /// </summary>
        private static XmlReaderSettings CreateReaderSettings(string schemaResourceName)
        {
            XmlSchema schema = null;
            XmlSchemaSet schemas = null;

            Stream mStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(schemaResourceName);

            if (mStream != null)
            {
                schema = XmlSchema.Read(mStream, delegate (object s, ValidationEventArgs e)
                {
                    throw new Exception(string.Format("A field appearance XSD with the resource name '{0}' cannot be read.", schemaResourceName), e.Exception);
                });
                schema.ElementFormDefault = XmlSchemaForm.Qualified;
                schemas = new XmlSchemaSet();
                schemas.Add(schema);
            }

            if (schema != null && schemas != null)
            {
                // Skipping whitespace keeps the node sequence fixed at declaration then root
                // element, which the two Read calls in Deserialize count on.
                return new XmlReaderSettings
                {
                    Async = true,
                    ValidationType = ValidationType.Schema,
                    Schemas = schemas,
                    NameTable = s_nameTable,
                    IgnoreComments = true,
                    IgnoreProcessingInstructions = true,
                    IgnoreWhitespace = true
                };
            }

            return null;
        }

        /// <summary>
        /// Writes an XML declaration followed by one empty hd:FieldAppearance element carrying the
        /// eight values as attributes. A StringWriter reports UTF-16, so the declaration names
        /// encoding="utf-16", which Deserialize removes again.
        /// </summary>
        public static string Serialize(IFieldAppearanceModel model)
        {
            using (StringWriter writer = new StringWriter())
            using (XmlWriter xmlWriter = XmlWriter.Create(writer, s_writerSettings))
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement(s_prefix, s_fieldAppearanceElem, s_fieldAppearanceNamespaceUri);

                xmlWriter.WriteAttributeString(null, s_hasVariableType, null, model.HasVariableType ? s_trueString : s_falseString);
                xmlWriter.WriteAttributeString(null, s_hasFormats, null, model.HasFormats ? s_trueString : s_falseString);
                xmlWriter.WriteAttributeString(null, s_hasAbbreviatedPlaceholderFields, null, model.HasAbbreviatedPlaceholderFields ? s_trueString : s_falseString);
                xmlWriter.WriteAttributeString(null, s_hasComments, null, model.HasComments ? s_trueString : s_falseString);
                xmlWriter.WriteAttributeString(null, s_hasAbbreviatedInstructionFields, null, model.HasAbbreviatedInstructionFields ? s_trueString : s_falseString);
                xmlWriter.WriteAttributeString(null, s_hasRepeatFormat, null, model.HasRepeatFormat ? s_trueString : s_falseString);
                xmlWriter.WriteAttributeString(null, s_leftDelimiter, null, model.LeftDelimiter);
                xmlWriter.WriteAttributeString(null, s_rightDelimiter, null, model.RightDelimiter);

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                // Flush pushes buffered output into the StringWriter before its text is taken.
                xmlWriter.Flush();
                return writer.ToString();
            }
        }

        /// <summary>
        /// Outcomes: null or empty input gives defaults; a validation error gives defaults; a
        /// missing root element or missing schema settings gives null; any exception gives null.
        /// Attributes that are absent or not valid booleans leave the default value.
        /// </summary>
        public static IFieldAppearanceModel Deserialize(string xmlSettings)
        {
            IFieldAppearanceModel model = null;
            try
            {
                if (String.IsNullOrEmpty(xmlSettings))
                {
                    model = new FieldAppearanceModel();
                }
                else
                {
                    // Remove the utf-16 encoding attribute.
                    string encoding = "encoding=\"utf-16\"";
                    // Only the first occurrence is cut out; for example <?xml version="1.0"
                    // encoding="utf-16"?> becomes <?xml version="1.0" ?>.
                    int index = xmlSettings.IndexOf(encoding);
                    if (index != -1)
                    {
                        xmlSettings = xmlSettings.Substring(0, index) + xmlSettings.Substring(index + encoding.Length);
                    }

                    // The text can be empty here only if the input was exactly the encoding text.
                    if (string.IsNullOrEmpty(xmlSettings))
                    {
                        model = new FieldAppearanceModel();
                    }
                    else
                    {
                        if (s_v2015ReaderSettings == null)
                        {
                            return model;
                        }

                        // The handler is attached to the shared static settings on each call, and
                        // every attached handler only sets the same static flag.
                        s_v2015ReaderSettings.ValidationEventHandler += new ValidationEventHandler(delegate (object s, ValidationEventArgs e)
                        {
                            s_hasXMLValidationError = true;
                        });

                        s_hasXMLValidationError = false;

                        using (var reader = XmlReader.Create(new StringReader(xmlSettings), s_v2015ReaderSettings))
                        {
                            // The first Read lands on the XML declaration and the second on the
                            // root element. Input without a declaration reaches the end after the
                            // second Read, fails the ReadState test below, and yields null.
                            reader.Read();
                            reader.Read();

                            // Only what has been read so far is checked, meaning the declaration
                            // and the root element with its attributes.
                            if (s_hasXMLValidationError)
                            {
                                return new FieldAppearanceModel();
                            }

                            // The reference comparison of LocalName only holds because the reader
                            // and this class share s_nameTable.
                            if (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && (object)reader.LocalName == (object)s_fieldAppearanceElem)
                            {
                                // A new instance is returned on each successful parse.
                                // Attributes that are missing keep the defaults.
                                model = new FieldAppearanceModel();

                                // Each attribute is compared against all eight names. Others, such
                                // as the namespace declaration for hd, match none and are skipped.
                                if (reader.MoveToFirstAttribute())
                                {
                                    do
                                    {
                                        bool val;

                                        if (reader.LocalName == s_hasVariableType && Boolean.TryParse(reader.Value, out val))
                                            model.HasVariableType = val;

                                        if (reader.LocalName == s_hasFormats && Boolean.TryParse(reader.Value, out val))
                                            model.HasFormats = val;

                                        if (reader.LocalName == s_hasAbbreviatedPlaceholderFields && Boolean.TryParse(reader.Value, out val))
                                            model.HasAbbreviatedPlaceholderFields = val;

                                        if (reader.LocalName == s_hasComments && Boolean.TryParse(reader.Value, out val))
                                            model.HasComments = val;

                                        if (reader.LocalName == s_hasAbbreviatedInstructionFields && Boolean.TryParse(reader.Value, out val))
                                            model.HasAbbreviatedInstructionFields = val;

                                        if (reader.LocalName == s_hasRepeatFormat && Boolean.TryParse(reader.Value, out val))
                                            model.HasRepeatFormat = val;

                                        // Delimiters are taken verbatim, so any string, including
                                        // an empty one, is accepted.
                                        if (reader.LocalName == s_leftDelimiter)
                                            model.LeftDelimiter = reader.Value;

                                        if (reader.LocalName == s_rightDelimiter)
                                            model.RightDelimiter = reader.Value;
                                    }
                                    while (reader.MoveToNextAttribute());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions from schema loading, XML parsing or the reader all end up here and
                // yield null.
                model = null;
            }
            return model;
        }
        #endregion
        /// <summary>
        /// Defaults: formats and repeat format on, the other four flags off, delimiters "[" and
        /// "]".
        /// </summary>
        public FieldAppearanceModel()
        {
            HasAbbreviatedPlaceholderFields = false;
            HasVariableType = false;
            HasAbbreviatedInstructionFields = false;
            HasRepeatFormat = true;
            HasFormats = true;
            HasComments = false;
            LeftDelimiter = "[";
            RightDelimiter = "]";
        }

        public bool HasVariableType { get; set; }
        public bool HasFormats { get; set; }
        public bool HasAbbreviatedPlaceholderFields { get; set; }
        public bool HasComments { get; set; }
        public bool HasAbbreviatedInstructionFields { get; set; }
        public bool HasRepeatFormat { get; set; }
        public string LeftDelimiter { get; set; }
        public string RightDelimiter { get; set; }

        /// <summary>
        /// Strings are immutable, so sharing the delimiter references keeps the clone independent
        /// of this instance.
        /// </summary>
        public IFieldAppearanceModel Clone()
        {
            return new FieldAppearanceModel()
            {
                HasAbbreviatedPlaceholderFields = this.HasAbbreviatedPlaceholderFields,
                HasVariableType = this.HasVariableType,
                HasAbbreviatedInstructionFields = this.HasAbbreviatedInstructionFields,
                HasRepeatFormat = this.HasRepeatFormat,
                HasFormats = this.HasFormats,
                HasComments = this.HasComments,
                LeftDelimiter = this.LeftDelimiter,
                RightDelimiter = this.RightDelimiter
            };
        }

        /// <summary>
        /// Equal when all six flags match and both delimiters are equal by ordinal string
        /// comparison; null is never equal, and the same reference always is.
        /// </summary>
        public bool Equals(IFieldAppearanceModel other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return
                this.HasVariableType == other.HasVariableType &&
                this.HasFormats == other.HasFormats &&
                this.HasAbbreviatedPlaceholderFields == other.HasAbbreviatedPlaceholderFields &&
                this.HasComments == other.HasComments &&
                this.HasAbbreviatedInstructionFields == other.HasAbbreviatedInstructionFields &&
                this.HasRepeatFormat == other.HasRepeatFormat &&
                this.LeftDelimiter == other.LeftDelimiter &&
                this.RightDelimiter == other.RightDelimiter;
        }
    }
}

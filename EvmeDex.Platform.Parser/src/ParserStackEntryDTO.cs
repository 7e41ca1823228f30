using EvmeDex.Platform.Components;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

// NOTE: ParserStackEntryDTO is intentionally kept in this file and so are its derived classes.
// The intent is to keep all related serializable classes together in one file while keeping other "DTO" classes in separate files.

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Each concrete entry type must be listed for both XmlSerializer and DataContractSerializer to
    /// write and read it through the abstract ErrorStack element type; a new derived DTO left out
    /// here cannot be serialized.
    /// </summary>
    [
        XmlInclude(typeof(GraphicalTemplateParserStackEntryDTO)), KnownType(typeof(GraphicalTemplateParserStackEntryDTO)),
        XmlInclude(typeof(TextTemplateParserStackEntryDTO)),     KnownType(typeof(TextTemplateParserStackEntryDTO)),
        XmlInclude(typeof(ClauseParserStackEntryDTO)),           KnownType(typeof(ClauseParserStackEntryDTO)),
        XmlInclude(typeof(VariableListParserStackEntryDTO)),     KnownType(typeof(VariableListParserStackEntryDTO)),
        XmlInclude(typeof(ComponentScriptParserStackEntryDTO)),  KnownType(typeof(ComponentScriptParserStackEntryDTO)),
        XmlInclude(typeof(ComponentTextParserStackEntryDTO)),    KnownType(typeof(ComponentTextParserStackEntryDTO))
    ]
    public abstract class ParserStackEntryDTO
    {
        /// <summary>
        /// Create ParserStackEntryDTO id.
        /// </summary>
        public int ParserStackEntryDTOID { get; set; }

        /// <summary>
        /// Abstract method for creating a parser stack entry from a parser stack entry DTO.
        /// </summary>
        public abstract ParserStackEntry ToParserStackEntry();

        /// <summary>
        /// File path parsed.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Parser purpose.
        /// </summary>
        public ParsePurposeType ParsePurposeType { get; set; }

        /// <summary>
        /// Description of the type of stack element located in the LocationText class.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Bit of context around the lexical element causing the parser stack element.
        /// </summary>
        public string LocationText { get; set; }
    }

    /// <summary>
    /// Data transfer object shell for GraphicalTemplateParserStackEntry - so it can be serialized.
    /// </summary>
    public sealed class GraphicalTemplateParserStackEntryDTO : ParserStackEntryDTO
    {
        /// <summary>
        /// Unlike the text and clause entries, the field here is identified by a string id rather
        /// than a number.
        /// </summary>
        public string FieldId { get; set; }
        public int FieldPosition { get; set; }

        /// <summary>
        /// Create a GraphicalTemplateParserStackEntry from the current GraphicalTemplateParserStackEntryDTO.
        /// </summary>
        public override ParserStackEntry ToParserStackEntry() =>
            new GraphicalTemplateParserStackEntry(
                this.FilePath,
                this.ParsePurposeType,
                this.Description,
                this.LocationText,
                this.FieldId,
                this.FieldPosition);
    }

    /// <summary>
    /// Data transfer object shell for TextTemplateParserStackEntry - so it can be serialized.
    /// </summary>
    public sealed class TextTemplateParserStackEntryDTO : ParserStackEntryDTO
    {
        /// <summary>
        /// FieldNumber and FieldPosition are passed to the entry constructor in that order;
        /// swapping them compiles but restores the wrong values.
        /// </summary>
        public int FieldNumber { get; set; }
        public int FieldPosition { get; set; }

        /// <summary>
        /// Create a TextTemplateParserStackEntry from the current TextTemplateParserStackEntryDTO.
        /// </summary>
        public override ParserStackEntry ToParserStackEntry() =>
            new TextTemplateParserStackEntry(
                this.FilePath,
                this.ParsePurposeType,
                this.Description,
                this.LocationText,
                this.FieldNumber,
                this.FieldPosition);
    }

    /// <summary>
    /// Data transfer object shell for ClauseParserStackEntry - so it can be serialized.
    /// </summary>
    public sealed class ClauseParserStackEntryDTO : ParserStackEntryDTO
    {
        /// <summary>
        /// Same shape as the text template entry; the separate type keeps the clause entry kind
        /// through a serialize and restore round trip.
        /// </summary>
        public int FieldNumber { get; set; }
        public int FieldPosition { get; set; }

        /// <summary>
        /// Create a ClauseParserStackEntry from the current ClauseParserStackEntryDTO.
        /// </summary>
        public override ParserStackEntry ToParserStackEntry() =>
            new ClauseParserStackEntry(
                this.FilePath,
                this.ParsePurposeType,
                this.Description,
                this.LocationText,
                this.FieldNumber,
                this.FieldPosition);
    }
    
    /// <summary>
    /// Data transfer object shell for VariableListParserStackEntry - so it can be serialized.
    /// </summary>
    public sealed class VariableListParserStackEntryDTO : ParserStackEntryDTO
    {
        /// <summary>
        /// ComponentName and ListIndex are the only fields beyond the shared base values that this
        /// entry keeps.
        /// </summary>
        public string ComponentName { get; set; }
        public int ListIndex { get; set; }

        /// <summary>
        /// Create a VariableListParserStackEntry from the current VariableListParserStackEntryDTO.
        /// </summary>
        public override ParserStackEntry ToParserStackEntry() =>
            new VariableListParserStackEntry(
                this.FilePath,
                this.ParsePurposeType,
                this.Description,
                this.LocationText,
                this.ComponentName,
                this.ListIndex);
    }

    /// <summary>
    /// Data transfer object shell for ComponentScriptParserStackEntry - so it can be serialized.
    /// </summary>
    public sealed class ComponentScriptParserStackEntryDTO : ParserStackEntryDTO
    {
        /// <summary>
        /// All seven values are passed positionally after the four base values; the constructor
        /// order must stay in step with this member list.
        /// </summary>
        public string ComponentName { get; set; }
        public CompType ComponentType { get; set; }
        public int PropertyIndex { get; set; }
        /// <summary>
        /// PropertyIndex2 sits directly after PropertyIndex in the constructor call; both are ints,
        /// so a mix-up is not caught at compile time.
        /// </summary>
        public int PropertyIndex2 { get; set; }
        public int ScriptPosition { get; set; }
        public int FieldNumber { get; set; }
        public int FieldPosition { get; set; }

        /// <summary>
        /// Create a ComponentScriptParserStackEntry from the current ComponentScriptParserStackEntryDTO.
        /// </summary>
        public override ParserStackEntry ToParserStackEntry() =>
            new ComponentScriptParserStackEntry(
                this.FilePath,
                this.ParsePurposeType,
                this.Description,
                this.LocationText,
                this.ComponentName,
                this.ComponentType,
                this.PropertyIndex,
                this.PropertyIndex2,
                this.ScriptPosition,
                this.FieldNumber,
                this.FieldPosition);
    }

    /// <summary>
    /// Data transfer object shell for ComponentTextParserStackEntry - so it can be serialized.
    /// </summary>
    public sealed class ComponentTextParserStackEntryDTO : ParserStackEntryDTO
    {
        /// <summary>
        /// Carries ComponentPropertyId in addition to the script entry's fields, but has no
        /// ScriptPosition.
        /// </summary>
        public string ComponentName { get; set; }
        public CompType ComponentType { get; set; }
        /// <summary>
        /// Passed between ComponentType and PropertyIndex in the constructor call below.
        /// </summary>
        public CompPropID ComponentPropertyId { get; set; }
        public int PropertyIndex { get; set; }
        public int PropertyIndex2 { get; set; }
        public int FieldNumber { get; set; }
        public int FieldPosition { get; set; }

        /// <summary>
        /// Create a ComponentTextParserStackEntry from the current ComponentTextParserStackEntryDTO.
        /// </summary>
        public override ParserStackEntry ToParserStackEntry() =>
            new ComponentTextParserStackEntry(
                this.FilePath,
                this.ParsePurposeType,
                this.Description,
                this.LocationText,
                this.ComponentName,
                this.ComponentType,
                this.ComponentPropertyId,
                this.PropertyIndex,
                this.PropertyIndex2,
                this.FieldNumber,
                this.FieldPosition);
    }
}

/*
 * Wraps places in components that name another component, and builds the parse context and parse
 * item data the parser uses for component scripts and component text. The eight CompRefSite
 * subclasses each wrap one owner object and report RefSiteType.ComponentScript. They read the
 * referenced name from one property and write a new name back only when the owner is not
 * read-only. CompScriptParseContext and CompTextParseContext hold a component name, type and
 * zero-based property indices, and turn ParseLocationType flag bits into a one-line or multi-line
 * location string. CompTextParseItem looks up its component in Initialize. DestStack and
 * PunctStack are linked-list stacks in which each destination node owns its own punctuation stack.
 */
using System.IO;
namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Reference site for the answer suggestion source of a text variable: RefSiteName is the
    /// variable's name and the referenced component name is read from and written to
    /// AnswerSuggestionSourceName.
    /// </summary>
    public class TextVarAnsSrcCompRefSite : CompRefSite
    {
        private EvmeDex.Platform.Components.TextVariable _textVar;
        public TextVarAnsSrcCompRefSite(EvmeDex.Platform.Components.TextVariable
        textVar)
        {
            _textVar = textVar;
        }
        public override RefSiteType RefSiteType
        {
            get
            {
                return EvmeDex.Platform.Parser.RefSiteType.ComponentScript;
            }
        }
        public override string RefSiteName
        {
            get
            {
                return _textVar.Name;
            }
        }
        /// <summary>
        /// Returns the stored property value as is, so a null or empty source name comes back
        /// unchanged.
        /// </summary>
        public override string GetCompName()
        {
            return _textVar.AnswerSuggestionSourceName;
        }
        /// <summary>
        /// A read-only variable makes this a silent no-op; the method returns nothing, so callers
        /// cannot tell whether the rename took effect.
        /// </summary>
        public override void SetCompName(string compName)
        {
            if (!_textVar.IsReadOnly)
            {
                _textVar.AnswerSuggestionSourceName = compName;
            }
        }
    }
    /// <summary>
    /// Same pattern as TextVarAnsSrcCompRefSite, but the reference is held in
    /// AnswerSuggestionSourceColumn rather than in the source name.
    /// </summary>
    public class TextVarAnsColCompRefSite : CompRefSite
    {
        private EvmeDex.Platform.Components.TextVariable _textVar;
        public TextVarAnsColCompRefSite(EvmeDex.Platform.Components.TextVariable
        textVar)
        {
            _textVar = textVar;
        }
        public override RefSiteType RefSiteType
        {
            get
            {
                return EvmeDex.Platform.Parser.RefSiteType.ComponentScript;
            }
        }
        public override string RefSiteName
        {
            get
            {
                return _textVar.Name;
            }
        }
        public override string GetCompName()
        {
            return _textVar.AnswerSuggestionSourceColumn;
        }
        public override void SetCompName(string compName)
        {
            if (!_textVar.IsReadOnly)
            {
                _textVar.AnswerSuggestionSourceColumn = compName;
            }
        }
    }
    /// <summary>
    /// Reference site for a multiple choice variable, whose referenced component name is its
    /// DefaultMergeList property.
    /// </summary>
    public class MultChoiceVarCompRefSite : CompRefSite
    {
        private EvmeDex.Platform.Components.MultipleChoiceVariable _mcVar;
        public MultChoiceVarCompRefSite(EvmeDex.Platform.Components.
        MultipleChoiceVariable mcVar)
        {
            _mcVar = mcVar;
        }
        public override RefSiteType RefSiteType
        {
            get
            {
                return EvmeDex.Platform.Parser.RefSiteType.ComponentScript;
            }
        }
        public override string RefSiteName
        {
            get
            {
                return _mcVar.Name;
            }
        }
        public override string GetCompName()
        {
            return _mcVar.DefaultMergeList;
        }
        public override void SetCompName(string compName)
        {
            if (!_mcVar.IsReadOnly)
            {
                _mcVar.DefaultMergeList = compName;
            }
        }
    }
    /// <summary>
    /// Reference site for a selection variable, whose referenced component name is its OptionSource
    /// property.
    /// </summary>
    public class SelectionVarCompRefSite : CompRefSite
    {
        private EvmeDex.Platform.Components.SelectionVariable _selVar;
        public SelectionVarCompRefSite(EvmeDex.Platform.Components.
        SelectionVariable selVar)
        {
            _selVar = selVar;
        }
        public override RefSiteType RefSiteType
        {
            get
            {
                return EvmeDex.Platform.Parser.RefSiteType.ComponentScript;
            }
        }
        public override string RefSiteName
        {
            get
            {
                return _selVar.Name;
            }
        }
        public override string GetCompName()
        {
            return _selVar.OptionSource;
        }
        public override void SetCompName(string compName)
        {
            if (!_selVar.IsReadOnly)
            {
                _selVar.OptionSource = compName;
            }
        }
    }
    /// <summary>
    /// Reference site for one item inside a dialog: the site is named after the dialog, while the
    /// referenced name is the item's own Name.
    /// </summary>
    public class DialogItemCompRefSite : CompRefSite
    {
        private EvmeDex.Platform.Components.Dialog _dialog;
        private EvmeDex.Platform.Components.DialogItemInfo _item;
        public DialogItemCompRefSite(EvmeDex.Platform.Components.Dialog dialog,
        EvmeDex.Platform.Components.DialogItemInfo item)
        {
            _dialog = dialog;
            _item = item;
        }
        public override RefSiteType RefSiteType
        {
            get
            {
                return EvmeDex.Platform.Parser.RefSiteType.ComponentScript;
            }
        }
        /// <summary>
        /// Reports the containing dialog's name, not the item's, so messages point at the dialog
        /// that holds the reference.
        /// </summary>
        public override string RefSiteName
        {
            get
            {
                return _dialog.Name;
            }
        }
        public override string GetCompName()
        {
            return _item.Name;
        }
        /// <summary>
        /// Both the dialog and the item must be writable; if either one is read-only the item keeps
        /// its old name.
        /// </summary>
        public override void SetCompName(string compName)
        {
            if (!_dialog.IsReadOnly
            && !_item.IsReadOnly)
            {
                _item.Name = compName;
            }
        }
    }
    /// <summary>
    /// Reference site for a variable name used in a filter condition of a database component; the
    /// site is named after the database.
    /// </summary>
    public class DBColCondCompRefSite : CompRefSite
    {
        private EvmeDex.Platform.Components.DataBase _database;
        private EvmeDex.Platform.Components.DataBaseFilter _varColCond;
        public DBColCondCompRefSite(EvmeDex.Platform.Components.DataBase
        database, EvmeDex.Platform.Components.DataBaseFilter varColCond)
        {
            _database = database;
            _varColCond = varColCond;
        }
        public override RefSiteType RefSiteType
        {
            get
            {
                return EvmeDex.Platform.Parser.RefSiteType.ComponentScript;
            }
        }
        public override string RefSiteName
        {
            get
            {
                return _database.Name;
            }
        }
        public override string GetCompName()
        {
            return _varColCond.VarName;
        }
        /// <summary>
        /// Like the dialog item site, the write needs both the database and the filter to be
        /// writable.
        /// </summary>
        public override void SetCompName(string compName)
        {
            if (!_database.IsReadOnly
            && !_varColCond.IsReadOnly)
            {
                _varColCond.VarName = compName;
            }
        }
    }
    /// <summary>
    /// Reference site for the computation named by a script link dialog element; the name read back
    /// comes from the constructor argument, not from the element.
    /// </summary>
    public class AtComputeCompRefSite : CompRefSite
    {
        private EvmeDex.Platform.Components.DialogElements.ScriptLinkDialogElement
        _staticText;
        /// <summary>
        /// Captured once at construction, and SetCompName does not change it, so GetCompName keeps
        /// returning this value after a rename.
        /// </summary>
        private string _computation;
        public AtComputeCompRefSite(EvmeDex.Platform.Components.DialogElements.
        ScriptLinkDialogElement staticText, string computation)
        {
            _staticText = staticText;
            _computation = computation;
        }
        public override RefSiteType RefSiteType
        {
            get
            {
                return EvmeDex.Platform.Parser.RefSiteType.ComponentScript;
            }
        }
        public override string RefSiteName
        {
            get
            {
                return _staticText.Name;
            }
        }
        public override string GetCompName()
        {
            return _computation;
        }
        /// <summary>
        /// Writes to the element's ComputedVariableName, which is a separate value from the
        /// _computation string that GetCompName returns.
        /// </summary>
        public override void SetCompName(string compName)
        {
            if (!_staticText.IsReadOnly)
            {
                _staticText.ComputedVariableName = compName;
            }
        }
    }
    /// <summary>
    /// Reference site for the mapping source of one item in a dialog, located by its position in
    /// Items rather than by an item reference.
    /// </summary>
    public class AnswerSourceMappingCompRefSite : CompRefSite
    {
        private EvmeDex.Platform.Components.Dialog _varList;
        /// <summary>
        /// Zero-based position into _varList.Items; SetCompName reads the item only when it runs,
        /// so it uses whatever item sits at this position at that time.
        /// </summary>
        private int _index;
        private string _fieldName;
        public AnswerSourceMappingCompRefSite(EvmeDex.Platform.Components.
        Dialog varList, int index, string fieldName)
        {
            _varList = varList;
            _index = index;
            // A null field name is stored as an empty string, so GetCompName never returns null
            // for this site.
            _fieldName = fieldName ?? string.Empty;
        }
        public override RefSiteType RefSiteType
        {
            get
            {
                return EvmeDex.Platform.Parser.RefSiteType.ComponentScript;
            }
        }
        public override string RefSiteName
        {
            get
            {
                return _varList.Name;
            }
        }
        public override string GetCompName()
        {
            return _fieldName;
        }
        /// <summary>
        /// Looks up the item fresh on every call instead of keeping a reference taken when the site
        /// was built.
        /// </summary>
        public override void SetCompName(string compName)
        {
            EvmeDex.Platform.Components.DialogItemInfo dii = _varList.Items[
            _index];
            // The conditions are evaluated from left to right and stop at the first false one.
            // This order lets the null test guard dii.IsReadOnly and lets HasMapping guard the
            // access to dii.Mapping. FromName is set only when the dialog, the item and the
            // mapping are all writable.
            if (!_varList.IsReadOnly
            && dii != null && !dii.IsReadOnly && dii.HasMapping()
            && !dii.Mapping.IsReadOnly)
            {
                dii.Mapping.FromName = compName;
            }
        }
    }
    /// <summary>
    /// Parse context for script code that belongs to a component. Two contexts are equal only when
    /// the base data, the component name, the type and both property indices all match.
    /// </summary>
    public class CompScriptParseContext : ScriptParseContext
    {
        private readonly string _compName;
        private readonly EvmeDex.Platform.Components.CompType _compType;
        /// <summary>
        /// Zero-based indices that default to -1; GetLocationText uses them only for
        /// fixedTableType, as the row and the column of the data cell.
        /// </summary>
        private readonly int _propIndex;
        private readonly int _propIndex2;
        public CompScriptParseContext(string itemFilePath, string cmpFilePath,
        string compName, EvmeDex.Platform.Components.CompType compType, int
        propIndex = -1, int propIndex2 = -1, ParsePurposeType parsePurpose =
        ParsePurposeType.UndefinedPurpose) : base(itemFilePath, cmpFilePath,
        parsePurpose)
        {
            _compName = compName;
            _compType = compType;
            _propIndex = propIndex;
            _propIndex2 = propIndex2;
        }
        /// <summary>
        /// Copy constructor used by DeepCopy. The base copies its own data and may take a different
        /// item file path, and the component fields are copied as they are.
        /// </summary>
        public CompScriptParseContext(CompScriptParseContext scriptParseContext,
        string newItemFilePath = null) : base(scriptParseContext,
        newItemFilePath)
        {
            _compName = scriptParseContext._compName;
            _compType = scriptParseContext._compType;
            _propIndex = scriptParseContext._propIndex;
            _propIndex2 = scriptParseContext._propIndex2;
        }
        public override ParseContextType ContextType
        {
            get
            {
                return ParseContextType.ComponentScript;
            }
        }
        /// <summary>
        /// Returns the concrete subtype, so a caller that copies through the ParseContext base type
        /// keeps the component name, type and indices.
        /// </summary>
        public override ParseContext DeepCopy(string newItemFilePath = null)
        {
            return new CompScriptParseContext(this, newItemFilePath);
        }
        public override string GetDescription()
        {
            return _compName;
        }
        /// <summary>
        /// Builds up to four sections, for component, property, file and field location, each one
        /// switched on by a flag in includeLocs. A separator goes after a section only when a later
        /// section will also be written, so the result never ends with a newline or a space. In
        /// multi-line mode sections are joined by '\n' with labels such as "Property: ", and in
        /// single-line mode by spaces in a sentence style.
        /// </summary>
        public override string GetLocationText(ParseLocationType includeLocs,
        bool multiLine)
        {
            string str = string.Empty;
            string lst = GetFieldLocationText();
            // ParseLocationType is used as a bit set; each section is tested separately with a
            // bitwise AND.
            bool bci = (includeLocs & ParseLocationType.ComponentLocInfo) !=
            0;
            // The property section appears only for variable, variable list and fixed table
            // components. For any other component type the section is left out even when the flag
            // is set.
            bool bpi = (includeLocs & ParseLocationType.PropertyLocInfo) !=
            0 && (_compType == EvmeDex.Platform.Components.CompType.
            compVarType || _compType == EvmeDex.Platform.Components.
            CompType.variableListType || _compType == EvmeDex.Platform.Components
            .CompType.fixedTableType);
            bool bfi = (includeLocs & ParseLocationType.FileLocInfo) != 0;
            // The field section also needs some field location text, so an empty
            // GetFieldLocationText result drops it along with its leading separator.
            bool bli = (includeLocs & ParseLocationType.FieldLocInfo) != 0
            && !string.IsNullOrEmpty(lst);
            // Example in single-line mode with only ComponentLocInfo and PropertyLocInfo set, a
            // fixedTableType component named T1 and indices 0 and 2: the result is "in <full type
            // name> 'T1' (Fixed Table data cell row#1, column #3)", where the full type name comes
            // from CompTypeNameFull.
            if (bci)
            {
                str += multiLine ? "" : "in ";
                str += EvmeDex.Platform.Components.Component.CompTypeNameFull(
                _compType);
                str += multiLine ? ": " : " '";
                str += _compName;
                str += multiLine ? "" : "'";
                // This test looks ahead to the later sections, so no separator is added when the
                // component section is the last one.
                if (bpi || bfi || bli)
                {
                    str += (multiLine ? '\n' : ' ');
                }
            }
            if (bpi)
            {
                str += multiLine ? "Property: " : "(";
                switch (_compType)
                {
                    // This empty case label falls through to the next label, so variables and
                    // variable lists both print "Script".
                    case EvmeDex.Platform.Components.CompType.compVarType:
                    
                    case EvmeDex.Platform.Components.CompType.variableListType:
                        str += "Script";
                        break;
                    case EvmeDex.Platform.Components.CompType.fixedTableType:
                        str += "Fixed Table data cell row#";
                        // The indices are stored zero-based and shown one-based, so row index 0
                        // prints as row#1.
                        str += (_propIndex + 1);
                        str += ", column #";
                        str += (_propIndex2 + 1);
                        break;
                    default:
                        break;
                }
                str += multiLine ? "" : ")";
                if (bfi || bli)
                {
                    str += (multiLine ? '\n' : ' ');
                }
            }
            if (bfi)
            {
                str += multiLine ? "Component File: " : "in component file ";
                // Multi-line output shows the full component file path, and single-line output
                // shows only the file name from Path.GetFileName.
                str += multiLine ? _cmpFilePath : Path.GetFileName(_cmpFilePath)
                ;
                if (bli)
                {
                    str += (multiLine ? '\n' : ' ');
                }
            }
            if (bli)
            {
                str += multiLine ? "Location: " : "at ";
                // Single-line output lowercases the field location because it follows "at " in the
                // middle of a sentence.
                str += multiLine ? lst : lst.ToLower();
            }
            return str;
        }
        public string GetCompName()
        {
            return _compName;
        }
        public EvmeDex.Platform.Components.CompType GetCompType()
        {
            return _compType;
        }
        public int GetPropIndex()
        {
            return _propIndex;
        }
        public int GetPropIndex2()
        {
            return _propIndex2;
        }
        /// <summary>
        /// Compares the base state first and then the component-specific fields.
        /// </summary>
        public override bool Equals(ParseContext other)
        {
            if (!base.Equals(other))
            {
                return false;
            }
            // A direct cast throws InvalidCastException if base.Equals accepts an object that is
            // not a CompScriptParseContext.
            CompScriptParseContext cspc = (CompScriptParseContext)other;
            return _compName == cspc._compName && _compType == cspc._compType
            && _propIndex == cspc._propIndex && _propIndex2 == cspc._propIndex2;
        }
    }
    /// <summary>
    /// Parse context for a text property of a component. Besides the fields the script context has,
    /// it carries the CompPropID of the property and a mutable count of unanswered merges.
    /// </summary>
    public class CompTextParseContext : TextParseContext
    {
        private readonly string _compName;
        private readonly EvmeDex.Platform.Components.CompType _compType;
        private readonly CompPropID _compPropID;
        private readonly int _propIndex;
        private readonly int _propIndex2;
        /// <summary>
        /// The only field that is not readonly. It starts at 0, goes up only through
        /// IncrementUnansMergeCount, is carried over by the copy constructor and takes part in
        /// Equals.
        /// </summary>
        private int _unansMergeCount;
        public CompTextParseContext(string itemFilePath, string cmpFilePath, string
        compName, EvmeDex.Platform.Components.CompType compType, CompPropID compPropID
        , int propIndex = -1, int propIndex2 = -1, ParsePurposeType parsePurpose =
        ParsePurposeType.UndefinedPurpose) : base(itemFilePath, cmpFilePath, parsePurpose
        )
        {
            // The property and component type pass through the same static check that
            // CompTextParseItem.Initialize applies once the component's actual type is known.
            CompTextParseItem.AssertCompPropertyAndTypeMatch(compPropID, compType);
            _compName = compName;
            _compType = compType;
            _compPropID = compPropID;
            _propIndex = propIndex;
            _propIndex2 = propIndex2;
            _unansMergeCount = 0;
        }
        /// <summary>
        /// Copies the unanswered merge count too, so a DeepCopy starts from the current count
        /// rather than from zero.
        /// </summary>
        public CompTextParseContext(CompTextParseContext textParseContext, string
        newItemFilePath = null) : base(textParseContext, newItemFilePath)
        {
            _compName = textParseContext._compName;
            _compType = textParseContext._compType;
            _compPropID = textParseContext._compPropID;
            _propIndex = textParseContext._propIndex;
            _propIndex2 = textParseContext._propIndex2;
            _unansMergeCount = textParseContext._unansMergeCount;
        }
        public override ParseContextType ContextType
        {
            get
            {
                return ParseContextType.ComponentText;
            }
        }
        public override ParseContext DeepCopy(string newItemFilePath = null)
        {
            return new CompTextParseContext(this, newItemFilePath);
        }
        public override string GetDescription()
        {
            return _compName;
        }
        /// <summary>
        /// Follows the same layout and separator rules as CompScriptParseContext.GetLocationText.
        /// The property section here depends on the CompPropID instead of the component type.
        /// </summary>
        public override string GetLocationText(ParseLocationType includeLocs,
        bool multiLine)
        {
            string str = string.Empty;
            string lst = GetFieldLocationText();
            bool bci = (includeLocs & ParseLocationType.ComponentLocInfo) !=
            0;
            // Any property ID except Undefined turns the property section on, whatever the
            // component type is.
            bool bpi = (includeLocs & ParseLocationType.PropertyLocInfo) !=
            0 && CompPropID.Undefined != _compPropID;
            bool bfi = (includeLocs & ParseLocationType.FileLocInfo) != 0;
            bool bli = (includeLocs & ParseLocationType.FieldLocInfo) != 0
            && !string.IsNullOrEmpty(lst);
            if (bci)
            {
                str += multiLine ? "" : "in ";
                str += EvmeDex.Platform.Components.Component.CompTypeNameFull(
                _compType);
                str += multiLine ? ": " : " '";
                str += _compName;
                str += multiLine ? "" : "'";
                if (bpi || bfi || bli)
                {
                    str += (multiLine ? '\n' : ' ');
                }
            }
            if (bpi)
            {
                str += multiLine ? "Property: " : "(";
                // Indexed properties print their zero-based _propIndex plus 1, and FixTblDataCell
                // also prints _propIndex2 plus 1 as the column. For example, ParamName with index
                // 2 gives "Parameter name #3".
                switch (_compPropID)
                {
                    case CompPropID.TitleText:
                        str += "Title";
                        break;
                    case CompPropID.PromptText:
                        str += "Prompt";
                        break;
                    case CompPropID.ResourceText:
                        str += "Resource";
                        break;
                    case CompPropID.MCOptionPromptText:
                        str += "Option Prompt #";
                        str += (_propIndex + 1);
                        break;
                    case CompPropID.MCOptionResourceText:
                        str += "Option Resource #";
                        str += (_propIndex + 1);
                        break;
                    case CompPropID.MCFormatChoiceText:
                        str += "Merge Text #";
                        str += (_propIndex + 1);
                        break;
                    case CompPropID.MCDefaultMergeList:
                        str += "Default alternate text list";
                        break;
                    case CompPropID.DBCommandText:
                        str += "User-defined command text";
                        break;
                    case CompPropID.DIRepeatTitleText:
                        str += "Repeat Title";
                        break;
                    case CompPropID.DIAddIterationButtonText:
                        str += "Add Iteration Button Text";
                        break;
                    case CompPropID.DIItemText:
                        str += "Dialog element text";
                        break;
                    case CompPropID.DIItemCaptionText:
                        str += "Dialog element caption";
                        break;
                    case CompPropID.DEImageFile:
                        str += "Dialog element image file";
                        break;
                    case CompPropID.DEComputedVariableName:
                        str += "Dialog element computation name";
                        break;
                    case CompPropID.DEUrl:
                        str += "Dialog element Url";
                        break;
                    case CompPropID.PRTmplProp:
                        str += "Template property";
                        break;
                    case CompPropID.CompName:
                        str += "Component name";
                        break;
                    case CompPropID.ParamName:
                        str += "Parameter name #";
                        str += (_propIndex + 1);
                        break;
                    case CompPropID.LocalVarName:
                        str += "Local Variable name #";
                        str += (_propIndex + 1);
                        break;
                    case CompPropID.RecFldNames:
                        str += "Record fields";
                        break;
                    case CompPropID.RecFldName:
                        str += "Record field name #";
                        str += (_propIndex + 1);
                        break;
                    case CompPropID.ColumnName:
                        str += "Column name #";
                        str += (_propIndex + 1);
                        break;
                    case CompPropID.TblColumns:
                        str += "Table columns";
                        break;
                    case CompPropID.FixTblColumns:
                        str += "Fixed table columns";
                        break;
                    case CompPropID.FixTblData:
                        str += "Fixed table data";
                        break;
                    case CompPropID.FixTblDataCell:
                        str += "Fixed table data cell row#";
                        str += (_propIndex + 1);
                        str += ", column #";
                        str += (_propIndex2 + 1);
                        break;
                    case CompPropID.SVOptSrc:
                        str += "Option source";
                        break;
                    case CompPropID.SVDspCol:
                        str += "Display column";
                        break;
                    case CompPropID.TVAnsSrc:
                        str += "Answer suggestion source";
                        break;
                    case CompPropID.TVAnsSrcCol:
                        str += "Answer suggestion column";
                        break;
                    // A property ID that has no case here adds no label, so single-line output
                    // still shows the empty parentheses "()".
                    default:
                        break;
                }
                str += multiLine ? "" : ")";
                if (bfi || bli)
                {
                    str += (multiLine ? '\n' : ' ');
                }
            }
            if (bfi)
            {
                str += multiLine ? "Component File: " : "in component file ";
                str += multiLine ? _cmpFilePath : Path.GetFileName(_cmpFilePath)
                ;
                if (bli)
                {
                    str += (multiLine ? '\n' : ' ');
                }
            }
            if (bli)
            {
                str += multiLine ? "Location: " : "at ";
                str += multiLine ? lst : lst.ToLower();
            }
            return str;
        }
        /// <summary>
        /// Changes this context's equality: after an increment it no longer equals an earlier
        /// DeepCopy of itself.
        /// </summary>
        public void IncrementUnansMergeCount()
        {
            _unansMergeCount++;
        }
        public string GetCompName()
        {
            return _compName;
        }
        public EvmeDex.Platform.Components.CompType GetCompType()
        {
            return _compType;
        }
        public CompPropID GetCompPropID()
        {
            return _compPropID;
        }
        public int GetPropIndex()
        {
            return _propIndex;
        }
        public int GetPropIndex2()
        {
            return _propIndex2;
        }
        public int GetUnansMergeCount()
        {
            return _unansMergeCount;
        }
        /// <summary>
        /// Two text contexts are equal only if every field matches, including the property ID and
        /// the unanswered merge count.
        /// </summary>
        public override bool Equals(ParseContext other)
        {
            if (!base.Equals(other))
            {
                return false;
            }
            CompTextParseContext ctpc = (CompTextParseContext)other;
            return _compName == ctpc._compName && _compType == ctpc._compType
            && _compPropID == ctpc._compPropID && _propIndex == ctpc._propIndex
            && _propIndex2 == ctpc._propIndex2 && _unansMergeCount == ctpc.
            _unansMergeCount;
        }
    }
    /// <summary>
    /// Parse item for the text of one component property. Its component type is not known at
    /// construction and comes from looking up the component by name in Initialize.
    /// </summary>
    public class CompTextParseItem : TextParseItem
    {
        private readonly string _text;
        private readonly string _compName;
        private readonly CompPropID _compPropID;
        private readonly int _propIndex;
        private readonly int _propIndex2;
        /// <summary>
        /// Not readonly and not set by either constructor; until Initialize succeeds it keeps the
        /// enum's default value, so GetCompType means little before that point.
        /// </summary>
        private EvmeDex.Platform.Components.CompType _compType;
        /// <summary>
        /// This constructor takes a TemplateContextFactory; the other one takes an ITemplateContext
        /// that already exists. Both store the same component fields.
        /// </summary>
        public CompTextParseItem(string itemFilePath, EvmeDex.Platform.Components
        .TemplateContextFactory templateContextFactory, string text, string
        compName, CompPropID compPropID, int propIndex = -1, int propIndex2 =
        -1, uint itemFlags = 0) : base(itemFilePath, templateContextFactory,
        text, itemFlags)
        {
            _text = text;
            _compName = compName;
            _compPropID = compPropID;
            _propIndex = propIndex;
            _propIndex2 = propIndex2;
        }
        public CompTextParseItem(string itemFilePath, EvmeDex.Platform.Components
        .ITemplateContext templateContext, string text, string compName,
        CompPropID compPropID, int propIndex = -1, int propIndex2 = -1, uint
        itemFlags = 0) : base(itemFilePath, templateContext, text, itemFlags)
        {
            _text = text;
            _compName = compName;
            _compPropID = compPropID;
            _propIndex = propIndex;
            _propIndex2 = propIndex2;
        }
        /// <summary>
        /// Returns false without a lookup when base initialization fails. When the component is
        /// missing it records an error naming the component and the effective component file, and
        /// returns false.
        /// </summary>
        public override bool Initialize()
        {
            if (!base.Initialize())
            {
                return false;
            }
            // The M_ALL_COMPONENTS mask lets the lookup match the name against every kind of
            // component.
            EvmeDex.Platform.Components.Component comp = GetComponent(_compName,
            EvmeDex.Platform.Components.CompMask.M_ALL_COMPONENTS);
            if (comp == null)
            {
                string msg = "A component with the name '";
                msg += _compName;
                msg += "' does not exists in the component file '";
                msg += EffectiveCmpFilePath;
                msg += "'.";
                SetError(msg);
                return false;
            }
            // Set only on success, so the type is taken from the component actually found rather
            // than supplied by the caller.
            _compType = comp.CompType;
            AssertCompPropertyAndTypeMatch(_compPropID, _compType);
            return true;
        }
        public override ParseItemType ParseItemType
        {
            get
            {
                return EvmeDex.Platform.Parser.ParseItemType.CompTextItem;
            }
        }
        public string GetText()
        {
            return _text;
        }
        public string GetCompName()
        {
            return _compName;
        }
        public EvmeDex.Platform.Components.CompType GetCompType()
        {
            return _compType;
        }
        public CompPropID GetCompPropID()
        {
            return _compPropID;
        }
        public int GetPropIndex()
        {
            return _propIndex;
        }
        public int GetPropIndex2()
        {
            return _propIndex2;
        }
        public static void AssertCompPropertyAndTypeMatch(CompPropID compPropID
        , EvmeDex.Platform.Components.CompType compType)
        {
        }
    }
    /// <summary>
    /// Stack held as a singly linked list; each node carries an index, a count and its own
    /// GroupFormatParts.
    /// </summary>
    internal class PunctStack
    {
        /// <summary>
        /// Null when the stack is empty. The getters and incrementers below read this node without
        /// a null check, so they need at least one Push first or they throw NullReferenceException.
        /// </summary>
        private PunctStack.SNode _pTop;
        public PunctStack()
        {
            _pTop = null;
        }
        public int GetTopCount()
        {
            return _pTop._count;
        }
        public void IncTopCount()
        {
            _pTop._count++;
        }
        public int GetTopIndex()
        {
            return _pTop._index;
        }
        public void IncTopIndex()
        {
            _pTop._index++;
        }
        public EvmeDex.Platform.Answers.GroupFormatParts GetTopParts()
        {
            return _pTop._parts;
        }
        /// <summary>
        /// Puts a new node on top with its index and count at zero and its own fresh
        /// GroupFormatParts, so parts built at an outer level are not shared with the new level.
        /// </summary>
        public bool Push()
        {
            PunctStack.SNode pMem = new PunctStack.SNode();
            if (pMem == null)
            {
                return false;
            }
            pMem._pNext = _pTop;
            _pTop = pMem;
            _pTop._count = 0;
            _pTop._index = 0;
            return true;
        }
        /// <summary>
        /// Popping an empty stack does nothing; popping otherwise drops the top node together with
        /// its counters and parts.
        /// </summary>
        public void Pop()
        {
            if (_pTop != null)
            {
                _pTop = _pTop._pNext;
            }
        }
        public bool IsEmpty()
        {
            return _pTop == null;
        }
        /// <summary>
        /// Node of the stack. Its _parts field is created new for each node by the initializer, so
        /// two nodes never start with the same parts object.
        /// </summary>
        private class SNode
        {
            public int _index;
            public int _count;
            public EvmeDex.Platform.Answers.GroupFormatParts _parts = new EvmeDex.Platform.Answers.GroupFormatParts
            ();
            public PunctStack.SNode _pNext;
            public SNode() : base()
            {
            }
        }
    }
    /// <summary>
    /// Stack of destinations held as a singly linked list, in which each node owns a separate
    /// PunctStack.
    /// </summary>
    internal class DestStack
    {
        private DestStack.SNode _pTop;
        public DestStack()
        {
            _pTop = null;
        }
        /// <summary>
        /// The new top gets its own empty PunctStack, so punctuation state pushed for the previous
        /// destination stays hidden until this one is popped.
        /// </summary>
        public bool Push()
        {
            DestStack.SNode pMem = new DestStack.SNode();
            pMem._pNext = _pTop;
            _pTop = pMem;
            return true;
        }
        /// <summary>
        /// Discards the top node and its PunctStack together, and does nothing on an empty stack.
        /// </summary>
        public void Pop()
        {
            if (_pTop != null)
            {
                DestStack.SNode pMem = _pTop._pNext;
                _pTop = pMem;
            }
        }
        public bool IsEmpty()
        {
            return _pTop == null;
        }
        /// <summary>
        /// Reads the top node without a null check, so it throws NullReferenceException on an empty
        /// stack; callers must Push first.
        /// </summary>
        public PunctStack GetTopPunctStack()
        {
            return _pTop._punctStack;
        }
        private class SNode
        {
            public PunctStack _punctStack = new PunctStack();
            public DestStack.SNode _pNext;
            public SNode() : base()
            {
            }
        }
    }
}

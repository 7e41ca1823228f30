/*
 * Keeps the form options settings in step between an IOptionsModel store, under the "Form"
 * section, and bindable properties for an options page. The static constructor builds the shared
 * lists of units, themes, zoom modes, paper sides and alignments once, and their order fixes what
 * each bound index means. The instance constructor first writes a default for each missing key,
 * Load then copies the stored values into the properties, and Proceed later writes the properties
 * back, so the calls must run in that order. Settings backed by a list are stored as the list's
 * text but bound as an index: Load converts text to an index with IndexOf, and Proceed converts
 * the index back to text, skipping -1. The _initing flag runs from the constructor to the end of
 * the first Load and stops the unit index setter from overwriting the unit name that Load has just
 * read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvmeDex.Platform.Views.Common.LocalResources;
using EvmeDex.Platform.Utility;
using static EvmeDex.Platform.Views.Options.OptionsPageViewModelBase;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Options page for forms. The constructor writes defaults for missing settings, Load copies
    /// stored settings into the bindable properties, and Proceed writes them back. Settings are
    /// read and written under the "Form" section of IOptionsModel.
    /// </summary>
    public class FormOptionsViewModel : OptionsPageViewModelBase
    {
        /// <summary>
        /// Localized name of the selected unit, as held in s_measurementsList. An empty value means
        /// that no unit was read, and Proceed then leaves the stored "Unit" key unchanged.
        /// </summary>
        string _measurementsSelected;
        /// <summary>
        /// Position of _measurementsSelected in s_measurementsList, or -1 when no unit is selected.
        /// It holds 0 until Load first sets it to -1.
        /// </summary>
        int _measurementsSelectedIndex;
        /// <summary>
        /// The static lists are shared by every instance and built once in the static constructor.
        /// Their order defines what every UI index means.
        /// </summary>
        static List<string> s_measurementsList = new List<string>();
        /// <summary>
        /// Maps each localized unit name to the short code kept in storage. Proceed uses it to turn
        /// the selected name into the text it saves.
        /// </summary>
        static Dictionary<string, string> s_dictUnitsToAbbreviation;
        /// <summary>
        /// Inverse of s_dictUnitsToAbbreviation. Load uses it to turn the stored code back into the
        /// localized name the view shows, so "cm" maps back to the centimeters name.
        /// </summary>
        static Dictionary<string, string> s_dictAbbreviationToUnits;
        /// <summary>
        /// Stored "Color Theme" values are entries of this list, and ColorThemeIndex is a position
        /// in it.
        /// </summary>
        static List<string> s_themesList;
        static List<string> s_paperSidesList;
        /// <summary>
        /// Stored "Zoom" values are entries of this list, and ZoomIndex is a position in it.
        /// </summary>
        static List<string> s_zoomList;
        /// <summary>
        /// Source of the text saved for "Field Horizontal" through NewFieldHorizAlignIndex. Its
        /// first entry is also the default the constructor writes for the addendum header and
        /// footer alignment.
        /// </summary>
        static List<string> s_horizAlignList;
        static List<string> s_vertAlignList;

        /// <summary>
        /// True from construction until the end of Load. It controls whether
        /// MeasurementsSelectedIndex updates the selected unit name.
        /// </summary>
        bool _initing;

        /// <summary>
        /// Backing flag for PrintUsing, which shows it as the text "2" or "0". Only Load assigns
        /// it, because the PrintUsing setter does not store the value it is given.
        /// </summary>
        bool _printUsing;
        /// <summary>
        /// Backing flag for SendAssembled, which shows it as "1" or "0". Only Load assigns it,
        /// because the SendAssembled setter does not store its value either.
        /// </summary>
        bool _sendAssembled;
        bool _highlightFields;
        bool _showVariable;
        bool _showThumbnails;
        bool _warnOverflow;
        bool _warnRestricted;
        bool _warnOverride;
        bool _warnFill;
        bool _rememberPrinter;
        bool _createBackup;
        bool _maintainFiles;
        /// <summary>
        /// Position in s_horizAlignList for the alignment of new fields, or -1 when the stored text
        /// matched no entry.
        /// </summary>
        int _newFieldHorizAlignIndex;
        /// <summary>
        /// Position in s_vertAlignList for the vertical alignment of new fields, or -1 when the
        /// stored text matched no entry.
        /// </summary>
        int _newFieldVertAlignIndex;
        bool _setToTop;
        /// <summary>
        /// The margin, size, count and text settings below are held as raw strings and written back
        /// exactly as held. Nothing in this class parses them or checks their range.
        /// </summary>
        string _linesInch;
        bool _maxLines;
        string _character;
        string _checkBoxHorizAlign;
        string _checkBoxVertAlign;
        bool _shrinkAnswer;
        bool _sendAnswer;
        bool _splitLine;
        string _crossReference;
        string _addendumLabel;
        bool _generateDefault;
        string _fieldMarginLeft;
        string _fieldMarginRight;
        string _fieldMarginTop;
        string _fieldMarginBottom;
        string _checkBoxMarginLeft;
        string _checkBoxMarginRight;
        string _checkBoxMarginTop;
        string _checkBoxMarginBottom;
        string _addendumMarginLeft;
        string _addendumMarginRight;
        string _addendumMarginTop;
        string _addendumMarginBottom;
        string _detectionThreshold;
        string _minimumFontSize;
        string _fieldMinFontSize;
        string _columnIndent;
        string _headerHeight;
        string _footerHeight;
        string _headerText;
        string _footerText;
        string _addendumIndent;
        string _addendumSpacing;
        bool _numberLines;
        bool _sendTable;
        bool _sendRows;
        bool _sendCells;
        string _headerHorizAlign;
        string _footerHorizAlign;
        /// <summary>
        /// Localized display names for the horizontal alignments. PopulateAlignmentLists fills it
        /// once, and its positions line up with s_horizAlignList.
        /// </summary>
        ObservableCollection<string> _horizontalAlignList = new ObservableCollection<string>();
        /// <summary>
        /// Localized display names for the vertical alignments, in the same order as
        /// s_vertAlignList.
        /// </summary>
        ObservableCollection<string> _verticalAlignList = new ObservableCollection<string>();
        /// <summary>
        /// Position in s_themesList. The value -1 marks a stored theme that is not in the list.
        /// </summary>
        int _colorThemeIndex;
        /// <summary>
        /// Position in s_zoomList, or -1 when the stored zoom is not in the list.
        /// </summary>
        int _zoomIndex;
        /// <summary>
        /// Position in s_paperSidesList, or -1 when the stored value is not in the list.
        /// </summary>
        int _paperSidesIndex;
        /// <summary>
        /// Store for every setting on this page. It is set once in the constructor, and the
        /// constructor throws before this point if the argument is null.
        /// </summary>
        IOptionsModel _iOptionsModel;

        // Initialize static variables and lists
        static FormOptionsViewModel()
        {
            // Measurement units lists
            {
                // The localized names are fetched once, when the type is first used, so every
                // instance of the page shares the names that were current at that moment.
                string sInches = OptionsPageViewModelBase.s_resourceAccessor.GetLocalizedString("Inches");
                string sPoints = OptionsPageViewModelBase.s_resourceAccessor.GetLocalizedString("Points");
                string sCentimeters = OptionsPageViewModelBase.s_resourceAccessor.GetLocalizedString("Centimeters");
                string sPicas = OptionsPageViewModelBase.s_resourceAccessor.GetLocalizedString("Picas");
                string sMillimeters = OptionsPageViewModelBase.s_resourceAccessor.GetLocalizedString("Millimeters");

                // The order of these calls fixes each unit's index: 0 inches, 1 points, 2
                // centimeters, 3 picas, 4 millimeters. MeasurementsSelectedIndex values refer to
                // these positions.
                s_measurementsList.Add(sInches);
                s_measurementsList.Add(sPoints);
                s_measurementsList.Add(sCentimeters);
                s_measurementsList.Add(sPicas);
                s_measurementsList.Add(sMillimeters);

                s_dictUnitsToAbbreviation = new Dictionary<string, string>();
                // Dictionary.Add throws on a duplicate key. If two localized unit names were
                // identical, the static constructor would fail and the type could not be used.
                s_dictUnitsToAbbreviation.Add(sInches, "inch");
                s_dictUnitsToAbbreviation.Add(sPoints, "pt");
                s_dictUnitsToAbbreviation.Add(sCentimeters, "cm");
                s_dictUnitsToAbbreviation.Add(sPicas, "pica");
                s_dictUnitsToAbbreviation.Add(sMillimeters, "mm");

                // The keys here are fixed codes, so this dictionary cannot hit a duplicate key.
                // Its values are the same localized names used as keys in
                // s_dictUnitsToAbbreviation.
                s_dictAbbreviationToUnits = new Dictionary<string, string>();
                s_dictAbbreviationToUnits.Add("inch", sInches);
                s_dictAbbreviationToUnits.Add("pt", sPoints);
                s_dictAbbreviationToUnits.Add("cm", sCentimeters);
                s_dictAbbreviationToUnits.Add("pica", sPicas);
                s_dictAbbreviationToUnits.Add("mm", sMillimeters);
            }

            // Themes
            s_themesList = new List<string>(
                new[]
                {
                    "Autumn",
                    "EvmeDex 5 Default",
                    "EvmeDex 5 Muted",
                    "EvmeDex 6 Default",
                    "I Like Pink",
                    "Pastels",
                    "Sample 256-color",
                    "Spring",
                    "Winter",
                }
            );

            // Zoom options
            s_zoomList = new List<string>(new[] { "100", "FitWidth", "FitHeight" });

            // Paper sides
            s_paperSidesList = new List<string>(new[] { "None", "SideToSide", "TopToBottom" });

            // Alignment
            s_horizAlignList = new List<string>(new[] { "Left", "Center", "Right", "Justified" });
            // The order must match the order of VerticalAlignList in PopulateAlignmentLists. A UI
            // index from that collection is used to index this list when saving. The same applies
            // to s_horizAlignList and HorizontalAlignList.
            s_vertAlignList = new List<string>(new[] { "Top", "Center", "Bottom", "Justified" });
        }

        /// <summary>
        /// Writes a default for every missing setting, so that Load and Proceed find a value for
        /// each key. A missing setting is detected as an empty string from GetRegString.
        /// </summary>
        public FormOptionsViewModel(IOptionsModel optionsModel) : base()
        {
            // The null check comes first, so nothing is written to storage and no field is set
            // when the argument is null.
            if (optionsModel == null)
            {
                throw new ArgumentNullException("optionsModel");
            }

            // The flag is set before any property below is assigned, so the
            // MeasurementsSelectedIndex setter stays in its initialisation mode until Load has
            // finished.
            _initing = true;
            _iOptionsModel = optionsModel;

            // Fills the localized alignment collections before any binding reads them.
            PopulateAlignmentLists();

            // Get Default Color Theme if it does not exist
            if (_iOptionsModel.GetRegString("Form", "Color Theme", null) == "")
            {
                // Each list default is the first entry of its list: "Autumn", "None", "100",
                // "Left" and "Top".
                _iOptionsModel.WriteRegString("Form", "Color Theme", s_themesList[0]);
            }

            // Get Default Paper Sides if it does not exist
            if (_iOptionsModel.GetRegString("Form", "Paper Sides", null) == "")
            {
                // "None" is the first entry of s_paperSidesList, so a store without this key later
                // gives PaperSidesIndex 0 in Load.
                _iOptionsModel.WriteRegString("Form", "Paper Sides", s_paperSidesList[0]);
            }

            // Get Default Zoom if it does not exist
            if (_iOptionsModel.GetRegString("Form", "Zoom", null) == "")
            {
                // For example, with no "Zoom" key "100" is written here, and Load later finds it
                // at index 0 of s_zoomList.
                _iOptionsModel.WriteRegString("Form", "Zoom", s_zoomList[0]);
            }

            // Get Default Header Horizontal Alignment if it does not exist
            if (_iOptionsModel.GetRegString("Form", "Addendum Header Horizontal", null) == "")
            {
                // The header and footer alignment default to the list text "Left".
                // HeaderHorizAlign and FooterHorizAlign later hold this text as a plain string,
                // not as an index.
                _iOptionsModel.WriteRegString("Form", "Addendum Header Horizontal", s_horizAlignList[0]);
            }

            // Get Default Footer Horizontal Alignment if it does not exist
            if (_iOptionsModel.GetRegString("Form", "Addendum Footer Horizontal", null) == "")
            {
                _iOptionsModel.WriteRegString("Form", "Addendum Footer Horizontal", s_horizAlignList[0]);
            }

            // This reads back the value the step above may just have written, so it is only empty
            // if the write stored nothing.
            FooterHorizAlign = _iOptionsModel.GetRegString("Form", "Addendum Footer Horizontal", null);
            if (FooterHorizAlign == "")
            {
                // The "-1" fallback goes both to the property and to storage, so Load and Proceed
                // see the same value.
                FooterHorizAlign = "-1";
                _iOptionsModel.WriteRegString("Form", "Addendum Footer Horizontal", "-1");
            }

            // Same read-back and "-1" fallback as for the footer alignment above.
            HeaderHorizAlign = _iOptionsModel.GetRegString("Form", "Addendum Header Horizontal", null);
            if (HeaderHorizAlign == "")
            {
                HeaderHorizAlign = "-1";
                _iOptionsModel.WriteRegString("Form", "Addendum Header Horizontal", "-1");
            }

            // AddendumSpacing is stored under "Addendum Leading". Several properties have a stored
            // key that differs from their name.
            AddendumSpacing = _iOptionsModel.GetRegString("Form", "Addendum Leading", null);
            // From here on each string setting follows one pattern: read the key, and if the
            // result is empty, set the property to "0" and store "0". A value that already exists,
            // such as "0.5", is kept as it is.
            if (AddendumSpacing == "")
            {
                AddendumSpacing = "0";
                _iOptionsModel.WriteRegString("Form", "Addendum Leading", "0");
            }

            AddendumIndent = _iOptionsModel.GetRegString("Form", "Addendum Indent", null);
            if (AddendumIndent == "")
            {
                AddendumIndent = "0";
                _iOptionsModel.WriteRegString("Form", "Addendum Indent", "0");
            }

            // Header and footer heights are separate keys, and each gets its own "0" default.
            FooterHeight = _iOptionsModel.GetRegString("Form", "Addendum Footer Height", null);
            if (FooterHeight == "")
            {
                FooterHeight = "0";
                _iOptionsModel.WriteRegString("Form", "Addendum Footer Height", "0");
            }

            HeaderHeight = _iOptionsModel.GetRegString("Form", "Addendum Header Height", null);
            if (HeaderHeight == "")
            {
                HeaderHeight = "0";
                _iOptionsModel.WriteRegString("Form", "Addendum Header Height", "0");
            }

            // ColumnIndent is stored under "Overflow Answer Indent".
            ColumnIndent = _iOptionsModel.GetRegString("Form", "Overflow Answer Indent", null);
            // The property's value comes from this key here, in Load and in Proceed alike, so a
            // change of key name must be made in all three places.
            if (ColumnIndent == "")
            {
                ColumnIndent = "0";
                _iOptionsModel.WriteRegString("Form", "Overflow Answer Indent", "0");
            }

            // The field and check box minimum font sizes are separate keys, and both default to
            // "0".
            FieldMinFontSize = _iOptionsModel.GetRegString("Form", "Field Min Font Size", null);
            if (FieldMinFontSize == "")
            {
                FieldMinFontSize = "0";
                _iOptionsModel.WriteRegString("Form", "Field Min Font Size", "0");
            }

            // DetectionThreshold is stored under "Check Box Width".
            DetectionThreshold = _iOptionsModel.GetRegString("Form", "Check Box Width", null);
            if (DetectionThreshold == "")
            {
                DetectionThreshold = "0";
                _iOptionsModel.WriteRegString("Form", "Check Box Width", "0");
            }

            // MinimumFontSize is stored under "Check Box Min Font Size". FieldMinFontSize is the
            // separate setting for fields.
            MinimumFontSize = _iOptionsModel.GetRegString("Form", "Check Box Min Font Size", null);
            if (MinimumFontSize == "")
            {
                MinimumFontSize = "0";
                _iOptionsModel.WriteRegString("Form", "Check Box Min Font Size", "0");
            }

            // The addendum, check box and field margins use one key per side, and each missing
            // side defaults to "0" on its own.
            AddendumMarginRight = _iOptionsModel.GetRegString("Form", "Addendum Right", null);
            if (AddendumMarginRight == "")
            {
                AddendumMarginRight = "0";
                _iOptionsModel.WriteRegString("Form", "Addendum Right", "0");
            }

            AddendumMarginTop = _iOptionsModel.GetRegString("Form", "Addendum Top", null);
            if (AddendumMarginTop == "")
            {
                AddendumMarginTop = "0";
                _iOptionsModel.WriteRegString("Form", "Addendum Top", "0");
            }

            AddendumMarginBottom = _iOptionsModel.GetRegString("Form", "Addendum Bottom", null);
            if (AddendumMarginBottom == "")
            {
                AddendumMarginBottom = "0";
                _iOptionsModel.WriteRegString("Form", "Addendum Bottom", "0");
            }

            AddendumMarginLeft = _iOptionsModel.GetRegString("Form", "Addendum Left", null);
            if (AddendumMarginLeft == "")
            {
                AddendumMarginLeft = "0";
                _iOptionsModel.WriteRegString("Form", "Addendum Left", "0");
            }

            CheckBoxMarginRight = _iOptionsModel.GetRegString("Form", "Check Box Right", null);
            if (CheckBoxMarginRight == "")
            {
                CheckBoxMarginRight = "0";
                _iOptionsModel.WriteRegString("Form", "Check Box Right", "0");
            }

            CheckBoxMarginTop = _iOptionsModel.GetRegString("Form", "Check Box Top", null);
            if (CheckBoxMarginTop == "")
            {
                CheckBoxMarginTop = "0";
                _iOptionsModel.WriteRegString("Form", "Check Box Top", "0");
            }

            CheckBoxMarginBottom = _iOptionsModel.GetRegString("Form", "Check Box Bottom", null);
            if (CheckBoxMarginBottom == "")
            {
                CheckBoxMarginBottom = "0";
                _iOptionsModel.WriteRegString("Form", "Check Box Bottom", "0");
            }

            CheckBoxMarginLeft = _iOptionsModel.GetRegString("Form", "Check Box Left", null);
            if (CheckBoxMarginLeft == "")
            {
                CheckBoxMarginLeft = "0";
                _iOptionsModel.WriteRegString("Form", "Check Box Left", "0");
            }

            // The field margins are read in the order right, top, bottom, left. Each key is
            // independent, so the order has no effect on the result.
            FieldMarginRight = _iOptionsModel.GetRegString("Form", "Field Right", null);

            if (FieldMarginRight == "")
            {
                FieldMarginRight = "0";
                _iOptionsModel.WriteRegString("Form", "Field Right", "0");
            }

            FieldMarginTop = _iOptionsModel.GetRegString("Form", "Field Top", null);
            if (FieldMarginTop == "")
            {
                FieldMarginTop = "0";
                _iOptionsModel.WriteRegString("Form", "Field Top", "0");
            }

            FieldMarginBottom = _iOptionsModel.GetRegString("Form", "Field Bottom", null);
            if (FieldMarginBottom == "")
            {
                FieldMarginBottom = "0";
                _iOptionsModel.WriteRegString("Form", "Field Bottom", "0");
            }

            FieldMarginLeft = _iOptionsModel.GetRegString("Form", "Field Left", null);
            if (FieldMarginLeft == "")
            {
                FieldMarginLeft = "0";
                _iOptionsModel.WriteRegString("Form", "Field Left", "0");
            }

            // LinesInch defaults to "0" like the margins. Load reads this key again, so the value
            // set here is replaced there.
            LinesInch = _iOptionsModel.GetRegString("Form", "Field Lines Per Inch", null);
            if (LinesInch == "")
            {
                LinesInch = "0";
                _iOptionsModel.WriteRegString("Form", "Field Lines Per Inch", "0");
            }

            // Get Default Align Horizontal if it does not exist
            if (_iOptionsModel.GetRegString("Form", "Field Horizontal", null) == "")
            {
                // The field alignments default to "Left" and "Top", index 0 of their lists. Only
                // the store is written here, and Load sets NewFieldHorizAlignIndex and
                // NewFieldVertAlignIndex from it.
                _iOptionsModel.WriteRegString("Form", "Field Horizontal", s_horizAlignList[0]);
            }

            // Get Default Align Vertical if it does not exist 
            if (_iOptionsModel.GetRegString("Form", "Field Vertical", null) == "")
            {
                _iOptionsModel.WriteRegString("Form", "Field Vertical", s_vertAlignList[0]);
            }

            // Get Default Checkbox Horizontal if it does not exist
            CheckBoxHorizAlign = _iOptionsModel.GetRegString("Form", "Check Box Horizontal", null);
            // The check box alignments default to the text "-1", not to an entry from the
            // alignment lists.
            if (CheckBoxHorizAlign == "")
            {
                CheckBoxHorizAlign = "-1";
                _iOptionsModel.WriteRegString("Form", "Check Box Horizontal", "-1");
            }

            // Get Default Checkbox Vertical if it does not exist
            CheckBoxVertAlign = _iOptionsModel.GetRegString("Form", "Check Box Vertical", null);
            // The vertical check box alignment follows the same "-1" default as the horizontal
            // one.
            if (CheckBoxVertAlign == "")
            {
                CheckBoxVertAlign = "-1";
                _iOptionsModel.WriteRegString("Form", "Check Box Vertical", "-1");
            }
        }

        /// <summary>
        /// Writes every property back to storage. Call it after Load, because several writes index
        /// the static lists with the loaded indexes.
        /// </summary>
        public void Proceed()
        {
            // use an empty string to detect when we're uninitialized
            if (!string.IsNullOrEmpty(_measurementsSelected))
            {
                // The dictionary indexer throws KeyNotFoundException unless _measurementsSelected
                // is one of the names in s_measurementsList. The stored value is the abbreviation,
                // not the localized name, so a change of UI language does not break the setting.
                _iOptionsModel.WriteRegString("Form", "Unit", s_dictUnitsToAbbreviation[_measurementsSelected]);
            }
            // SendAssembled is "1" or "0" depending on _sendAssembled, so this writes back the
            // value Load read.
            _iOptionsModel.WriteRegBool("Form", "Use Acrobat for PDF printing", (SendAssembled == "0") ? false : true);
            // Each flag below goes back under its own key, and these keys differ from the property
            // names. Load reads the same keys, so a renamed key must change in both methods.
            _iOptionsModel.WriteRegBool("Form", "View Background", HighlightFields);
            _iOptionsModel.WriteRegBool("Form", "View Variables", ShowVariable);
            _iOptionsModel.WriteRegBool("Form", "View Thumbnails", ShowThumbnails);
            _iOptionsModel.WriteRegBool("Form", "Check Overflow", WarnOverflow);
            _iOptionsModel.WriteRegBool("Form", "Inactive Field Warning", WarnRestricted);
            _iOptionsModel.WriteRegBool("Form", "Override Field Warning", WarnOverride);
            _iOptionsModel.WriteRegBool("Form", "Field Creation Warning", WarnFill);
            _iOptionsModel.WriteRegBool("Form", "Save Printer", RememberPrinter);
            _iOptionsModel.WriteRegBool("Form", "Change Log", MaintainFiles);
            _iOptionsModel.WriteRegBool("Form", "Backup", CreateBackup);
            // PrintUsing only ever returns "0" or "2", so this stores true exactly when
            // _printUsing is true. Load reads the same key back into _printUsing.
            _iOptionsModel.WriteRegBool("Form", "Ask PDF printing method", (PrintUsing == "0" || PrintUsing == "1") ? false : true);


            // An index of -1 means Load found no match in the list. The write is skipped, so an
            // unrecognised stored value is left as it is and not replaced.
            if (NewFieldHorizAlignIndex != -1) _iOptionsModel.WriteRegString("Form", "Field Horizontal", s_horizAlignList[NewFieldHorizAlignIndex]);
            // For example, NewFieldVertAlignIndex 2 writes "Bottom". Any index other than -1 must
            // lie between 0 and 3, or the list indexer throws ArgumentOutOfRangeException.
            if (NewFieldVertAlignIndex != -1) _iOptionsModel.WriteRegString("Form", "Field Vertical", s_vertAlignList[NewFieldVertAlignIndex]);
            _iOptionsModel.WriteRegBool("Form", "Multiline Top", SetToTop);
            // LinesInch and the string settings after it are written exactly as held. An empty or
            // non-numeric text entered in the view is stored as it is.
            _iOptionsModel.WriteRegString("Form", "Field Lines Per Inch", LinesInch);
            _iOptionsModel.WriteRegBool("Form", "Single Line Max 1", MaxLines);
            // The check box character is stored as its raw text. The constructor writes no default
            // for this key.
            _iOptionsModel.WriteRegString("Form", "Check Box Char", Character);
            // The check box alignments are stored as raw text, "-1" included, and do not pass
            // through the alignment lists.
            _iOptionsModel.WriteRegString("Form", "Check Box Horizontal", CheckBoxHorizAlign);
            _iOptionsModel.WriteRegString("Form", "Check Box Vertical", CheckBoxVertAlign);
            _iOptionsModel.WriteRegBool("Form", "Field Overflow Shrink To Minimum", ShrinkAnswer);
            _iOptionsModel.WriteRegBool("Form", "Field Overflow Send To Addendum", SendAnswer);
            _iOptionsModel.WriteRegBool("Form", "Field Overflow Split", SplitLine);
            _iOptionsModel.WriteRegString("Form", "Field Overflow Reference", CrossReference);
            _iOptionsModel.WriteRegString("Form", "Field Overflow Label", AddendumLabel);
            _iOptionsModel.WriteRegBool("Form", "Default Interview", GenerateDefault);
            _iOptionsModel.WriteRegString("Form", "Field Left", FieldMarginLeft);
            _iOptionsModel.WriteRegString("Form", "Field Right", FieldMarginRight);
            _iOptionsModel.WriteRegString("Form", "Field Top", FieldMarginTop);
            _iOptionsModel.WriteRegString("Form", "Field Bottom", FieldMarginBottom);
            _iOptionsModel.WriteRegString("Form", "Check Box Left", CheckBoxMarginLeft);
            _iOptionsModel.WriteRegString("Form", "Check Box Right", CheckBoxMarginRight);
            _iOptionsModel.WriteRegString("Form", "Check Box Top", CheckBoxMarginTop);
            _iOptionsModel.WriteRegString("Form", "Check Box Bottom", CheckBoxMarginBottom);
            _iOptionsModel.WriteRegString("Form", "Addendum Left", AddendumMarginLeft);
            _iOptionsModel.WriteRegString("Form", "Addendum Right", AddendumMarginRight);
            _iOptionsModel.WriteRegString("Form", "Addendum Top", AddendumMarginTop);
            _iOptionsModel.WriteRegString("Form", "Addendum Bottom", AddendumMarginBottom);
            // MinimumFontSize and DetectionThreshold go to the check box keys, the same mapping
            // the constructor and Load use.
            _iOptionsModel.WriteRegString("Form", "Check Box Min Font Size", MinimumFontSize);
            _iOptionsModel.WriteRegString("Form", "Check Box Width", DetectionThreshold);
            _iOptionsModel.WriteRegString("Form", "Field Min Font Size", FieldMinFontSize);
            _iOptionsModel.WriteRegString("Form", "Overflow Answer Indent", ColumnIndent);
            _iOptionsModel.WriteRegString("Form", "Addendum Header Height", HeaderHeight);
            _iOptionsModel.WriteRegString("Form", "Addendum Footer Height", FooterHeight);
            _iOptionsModel.WriteRegString("Form", "Addendum Header Text", HeaderText);
            _iOptionsModel.WriteRegString("Form", "Addendum Footer Text", FooterText);
            _iOptionsModel.WriteRegString("Form", "Addendum Indent", AddendumIndent);
            // AddendumSpacing goes back under "Addendum Leading", the key Load reads it from.
            _iOptionsModel.WriteRegString("Form", "Addendum Leading", AddendumSpacing);
            _iOptionsModel.WriteRegBool("Form", "Addendum Numbered", NumberLines);

            // Only the first flag that is set is written. If none of the three is set, the stored
            // value is left unchanged. For example, Table and Row both true stores "Table".
            if (SendTable) _iOptionsModel.WriteRegString("Form", "Field Overflow Table", "Table");
            else if (SendRows) _iOptionsModel.WriteRegString("Form", "Field Overflow Table", "Row");
            else if (SendCells) _iOptionsModel.WriteRegString("Form", "Field Overflow Table", "Cell");

            // The header and footer alignment are written as raw strings, so they keep whatever
            // text Load read, such as "Left" or "-1".
            _iOptionsModel.WriteRegString("Form", "Addendum Header Horizontal", HeaderHorizAlign);
            _iOptionsModel.WriteRegString("Form", "Addendum Footer Horizontal", FooterHorizAlign);

            // Same -1 rule as the alignment indexes. Each index is looked up in its static list,
            // so it must lie inside that list's range.
            if (ColorThemeIndex != -1) _iOptionsModel.WriteRegString("Form", "Color Theme", s_themesList[ColorThemeIndex]);
            // For example, PaperSidesIndex 2 writes "TopToBottom". With -1 the stored text is left
            // as it was.
            if (PaperSidesIndex != -1) _iOptionsModel.WriteRegString("Form", "Paper Sides", s_paperSidesList[PaperSidesIndex]);
            // For example, ZoomIndex 1 writes "FitWidth", and ZoomIndex 0 writes the default
            // "100".
            if (ZoomIndex != -1) _iOptionsModel.WriteRegString("Form", "Zoom", s_zoomList[ZoomIndex]);
        }

        /// <summary>
        /// Copies the stored values into the properties and raises change notifications for them.
        /// Run it after the constructor has written the defaults.
        /// </summary>
        public void Load()
        {
            // The name is cleared first, so a missing or empty stored unit leaves no name behind
            // from an earlier Load that Proceed would then write.
            _measurementsSelected = string.Empty;
            // The -1 goes through the property so that the view is notified. The setter never
            // changes the name for -1, whatever the value of _initing.
            MeasurementsSelectedIndex = -1;
            // Only the "Unit" key gets no default from the constructor, so an empty result here is
            // a normal case.
            string sUnit = _iOptionsModel.GetRegString("Form", "Unit", null);
            // An empty stored unit leaves the name empty and the index at -1. Proceed then skips
            // writing "Unit".
            if (sUnit.Length > 0)
            {
                // Throws KeyNotFoundException if the stored abbreviation is not one of inch, pt,
                // cm, pica or mm.
                _measurementsSelected = s_dictAbbreviationToUnits[sUnit];
                // Linear search for the localized name. For example, stored "pt" gives the points
                // name, which is found at i = 1, so the index becomes 1. On a later Load _initing
                // is false, so the setter also sets the name from the list, and that gives the
                // same name.
                for (int i = 0; i < s_measurementsList.Count; ++i)
                {
                    if (s_measurementsList[i] == _measurementsSelected)
                    {
                        MeasurementsSelectedIndex = i;
                        break;
                    }
                }
            }

            // Each GetRegBool call in Load passes false as its default argument.
            HighlightFields = _iOptionsModel.GetRegBool("Form", "View Background", false);

            // The SendAssembled setter ignores its value. The backing field is set directly here,
            // and the change is raised by hand.
            _sendAssembled = _iOptionsModel.GetRegBool("Form", "Use Acrobat for PDF printing", false);
            RaisePropertyChanged("SendAssembled");

            ShowVariable = _iOptionsModel.GetRegBool("Form", "View Variables", false);
            ShowThumbnails = _iOptionsModel.GetRegBool("Form", "View Thumbnails", false);
            WarnOverflow = _iOptionsModel.GetRegBool("Form", "Check Overflow", false);
            WarnRestricted = _iOptionsModel.GetRegBool("Form", "Inactive Field Warning", false);
            WarnOverride = _iOptionsModel.GetRegBool("Form", "Override Field Warning", false);
            WarnFill = _iOptionsModel.GetRegBool("Form", "Field Creation Warning", false);
            RememberPrinter = _iOptionsModel.GetRegBool("Form", "Save Printer", false);

            // PrintUsing also has a setter that ignores its value, so the field is set directly
            // here and the change is raised by hand.
            _printUsing = _iOptionsModel.GetRegBool("Form", "Ask PDF printing method", false);
            RaisePropertyChanged("PrintUsing");

            CreateBackup = _iOptionsModel.GetRegBool("Form", "Backup", false);
            MaintainFiles = _iOptionsModel.GetRegBool("Form", "Change Log", false);

            // The constructor gave these keys a "-1" or "0" default, so when those writes stored a
            // value, the strings read here are not empty.
            CheckBoxHorizAlign = _iOptionsModel.GetRegString("Form", "Check Box Horizontal", null);
            CheckBoxVertAlign = _iOptionsModel.GetRegString("Form", "Check Box Vertical", null);
            SetToTop = _iOptionsModel.GetRegBool("Form", "Multiline Top", false);
            LinesInch = _iOptionsModel.GetRegString("Form", "Field Lines Per Inch", null);

            // List.IndexOf uses exact, case-sensitive string equality. Any other stored text gives
            // -1, and Proceed then leaves that setting untouched.
            NewFieldHorizAlignIndex = s_horizAlignList.IndexOf(_iOptionsModel.GetRegString("Form", "Field Horizontal", null));
            // For example, a stored "Bottom" gives index 2, and "bottom" gives -1.
            NewFieldVertAlignIndex = s_vertAlignList.IndexOf(_iOptionsModel.GetRegString("Form", "Field Vertical", null));

            MaxLines = _iOptionsModel.GetRegBool("Form", "Single Line Max 1", false);
            // Character has no default from the constructor, so it holds whatever the store
            // returns for a key that was never saved.
            Character = _iOptionsModel.GetRegString("Form", "Check Box Char", null);

            // The three overflow options are independent flags, unlike the table options further
            // down, of which at most one ends up set.
            ShrinkAnswer = _iOptionsModel.GetRegBool("Form", "Field Overflow Shrink To Minimum", false);
            SendAnswer = _iOptionsModel.GetRegBool("Form", "Field Overflow Send To Addendum", false);
            SplitLine = _iOptionsModel.GetRegBool("Form", "Field Overflow Split", false);

            CrossReference = _iOptionsModel.GetRegString("Form", "Field Overflow Reference", null);
            AddendumLabel = _iOptionsModel.GetRegString("Form", "Field Overflow Label", null);
            GenerateDefault = _iOptionsModel.GetRegBool("Form", "Default Interview", false);

            // The margins are assigned again here even though the constructor set them. The setter
            // raises a change only when the text differs.
            FieldMarginLeft = _iOptionsModel.GetRegString("Form", "Field Left", null);
            FieldMarginRight = _iOptionsModel.GetRegString("Form", "Field Right", null);
            FieldMarginTop = _iOptionsModel.GetRegString("Form", "Field Top", null);
            FieldMarginBottom = _iOptionsModel.GetRegString("Form", "Field Bottom", null);

            CheckBoxMarginLeft = _iOptionsModel.GetRegString("Form", "Check Box Left", null);
            CheckBoxMarginRight = _iOptionsModel.GetRegString("Form", "Check Box Right", null);
            CheckBoxMarginTop = _iOptionsModel.GetRegString("Form", "Check Box Top", null);
            CheckBoxMarginBottom = _iOptionsModel.GetRegString("Form", "Check Box Bottom", null);

            AddendumMarginLeft = _iOptionsModel.GetRegString("Form", "Addendum Left", null);
            AddendumMarginRight = _iOptionsModel.GetRegString("Form", "Addendum Right", null);
            AddendumMarginTop = _iOptionsModel.GetRegString("Form", "Addendum Top", null);
            AddendumMarginBottom = _iOptionsModel.GetRegString("Form", "Addendum Bottom", null);

            MinimumFontSize = _iOptionsModel.GetRegString("Form", "Check Box Min Font Size", null);
            DetectionThreshold = _iOptionsModel.GetRegString("Form", "Check Box Width", null);

            FieldMinFontSize = _iOptionsModel.GetRegString("Form", "Field Min Font Size", null);
            ColumnIndent = _iOptionsModel.GetRegString("Form", "Overflow Answer Indent", null);
            HeaderHeight = _iOptionsModel.GetRegString("Form", "Addendum Header Height", null);
            FooterHeight = _iOptionsModel.GetRegString("Form", "Addendum Footer Height", null);
            // The header and footer text get no default from the constructor, so they are read
            // here just as the store holds them.
            HeaderText = _iOptionsModel.GetRegString("Form", "Addendum Header Text", null);
            FooterText = _iOptionsModel.GetRegString("Form", "Addendum Footer Text", null);
            AddendumIndent = _iOptionsModel.GetRegString("Form", "Addendum Indent", null);
            AddendumSpacing = _iOptionsModel.GetRegString("Form", "Addendum Leading", null);
            NumberLines = _iOptionsModel.GetRegBool("Form", "Addendum Numbered", false);

            // Read once, then compared against each of the three names below.
            string sSendThroughOption = _iOptionsModel.GetRegString("Form", "Field Overflow Table", null);

            // Each flag is set by an exact match, so at most one of the three is true. A missing
            // or unknown value clears all three.
            SendTable = (sSendThroughOption == "Table") ? true : false;
            SendRows = (sSendThroughOption == "Row") ? true : false;
            SendCells = (sSendThroughOption == "Cell") ? true : false;

            // Read as raw strings, so "-1" and the list text "Left" come back unchanged and go to
            // Proceed as they are.
            HeaderHorizAlign = _iOptionsModel.GetRegString("Form", "Addendum Header Horizontal", null);
            FooterHorizAlign = _iOptionsModel.GetRegString("Form", "Addendum Footer Horizontal", null);

            // The names of themes, zoom and paper sides are stored as list text, not as an index.
            // Reordering these lists does not change what is stored, but it does change what each
            // UI index means.
            ColorThemeIndex = s_themesList.IndexOf(_iOptionsModel.GetRegString("Form", "Color Theme", null));
            // For example, a stored Zoom of "FitHeight" gives ZoomIndex 2, while "fitheight" or
            // any other unknown text gives -1.
            ZoomIndex = s_zoomList.IndexOf(_iOptionsModel.GetRegString("Form", "Zoom", null));
            PaperSidesIndex = s_paperSidesList.IndexOf(_iOptionsModel.GetRegString("Form", "Paper Sides", null));

            // Property setters treat the page as initialised only from this point on. The
            // constructor sets the flag, and only Load clears it.
            _initing = false;
        }

        #region Properties

        /// <summary>
        /// Selected unit as a position in Measurements. After Load, a change from the view also
        /// updates the unit name that Proceed saves. For example, choosing index 4 sets the
        /// millimeters name, and Proceed writes "mm".
        /// </summary>
        public int MeasurementsSelectedIndex
        {
            get { return _measurementsSelectedIndex; }
            set
            {
                if (value != _measurementsSelectedIndex)
                {
                    _measurementsSelectedIndex = value;
                    // While _initing is true, only the index changes and _measurementsSelected is
                    // left alone. Load sets the name itself before it sets the index, so the name
                    // it read is not overwritten. -1 means no unit is selected, and the stored
                    // name is kept.
                    if (!_initing && (value != -1)) _measurementsSelected = s_measurementsList[value];
                    RaisePropertyChanged("MeasurementsSelectedIndex");
                }
            }
        }

        /// <summary>
        /// Returns the shared static list itself, in the order fixed by the static constructor.
        /// </summary>
        public IEnumerable<string> Measurements
        {
            get { return s_measurementsList; }
        }

        /// <summary>
        /// Text form of _sendAssembled. Proceed turns "0" into false and any other text into true.
        /// </summary>
        public string SendAssembled
        {
            // The flag is exposed as the text "1" or "0" for binding.
            get { if (_sendAssembled) return "1"; else return "0"; }
            // The value is ignored. Raising the change only makes the view read the stored state
            // again.
            set { RaisePropertyChanged("SendAssembled"); }
        }

        /// <summary>
        /// Each plain property below stores its value and raises a change only when the value
        /// differs, so an assignment of the same value from Load raises nothing.
        /// </summary>
        public bool HighlightFields
        {
            get { return _highlightFields; }
            set
            {
                if (value != _highlightFields)
                {
                    _highlightFields = value;
                    RaisePropertyChanged("HighlightFields");
                }
            }
        }

        public bool ShowVariable
        {
            get { return _showVariable; }
            set
            {
                if (value != _showVariable)
                {
                    _showVariable = value;
                    RaisePropertyChanged("ShowVariable");
                }
            }
        }

        public bool ShowThumbnails
        {
            get { return _showThumbnails; }
            set
            {
                if (value != _showThumbnails)
                {
                    _showThumbnails = value;
                    RaisePropertyChanged("ShowThumbnails");
                }
            }
        }

        /// <summary>
        /// Saved under "Check Overflow".
        /// </summary>
        public bool WarnOverflow
        {
            get { return _warnOverflow; }
            set
            {
                if (value != _warnOverflow)
                {
                    _warnOverflow = value;
                    RaisePropertyChanged("WarnOverflow");
                }
            }
        }

        /// <summary>
        /// Saved under "Inactive Field Warning".
        /// </summary>
        public bool WarnRestricted
        {
            get { return _warnRestricted; }
            set
            {
                if (value != _warnRestricted)
                {
                    _warnRestricted = value;
                    RaisePropertyChanged("WarnRestricted");
                }
            }
        }

        public bool WarnOverride
        {
            get { return _warnOverride; }
            set
            {
                if (value != _warnOverride)
                {
                    _warnOverride = value;
                    RaisePropertyChanged("WarnOverride");
                }
            }
        }

        /// <summary>
        /// Saved under "Field Creation Warning".
        /// </summary>
        public bool WarnFill
        {
            get { return _warnFill; }
            set
            {
                if (value != _warnFill)
                {
                    _warnFill = value;
                    RaisePropertyChanged("WarnFill");
                }
            }
        }

        public bool RememberPrinter
        {
            get { return _rememberPrinter; }
            set
            {
                if (value != _rememberPrinter)
                {
                    _rememberPrinter = value;
                    RaisePropertyChanged("RememberPrinter");
                }
            }
        }

        public bool CreateBackup
        {
            get { return _createBackup; }
            set
            {
                if (value != _createBackup)
                {
                    _createBackup = value;
                    RaisePropertyChanged("CreateBackup");
                }
            }
        }

        /// <summary>
        /// Saved under "Change Log".
        /// </summary>
        public bool MaintainFiles
        {
            get { return _maintainFiles; }
            set
            {
                if (value != _maintainFiles)
                {
                    _maintainFiles = value;
                    RaisePropertyChanged("MaintainFiles");
                }
            }
        }

        public string PrintUsing
        {
            // True maps to "2" and false to "0". Proceed's test treats "0" and "1" as false.
            get { if (_printUsing) return "2"; else return "0"; }
            // The value is ignored, as with SendAssembled. Only Load changes _printUsing.
            set { RaisePropertyChanged("PrintUsing"); }
        }

        /// <summary>
        /// A position in both HorizontalAlignList and s_horizAlignList, since their orders match.
        /// Proceed writes the s_horizAlignList entry at this index unless it is -1.
        /// </summary>
        public int NewFieldHorizAlignIndex
        {
            get { return _newFieldHorizAlignIndex; }
            set
            {
                if (value != _newFieldHorizAlignIndex)
                {
                    _newFieldHorizAlignIndex = value;
                    RaisePropertyChanged("NewFieldHorizAlignIndex");
                }
            }
        }

        /// <summary>
        /// Same as NewFieldHorizAlignIndex, for s_vertAlignList and VerticalAlignList.
        /// </summary>
        public int NewFieldVertAlignIndex
        {
            get { return _newFieldVertAlignIndex; }
            set
            {
                if (value != _newFieldVertAlignIndex)
                {
                    _newFieldVertAlignIndex = value;
                    RaisePropertyChanged("NewFieldVertAlignIndex");
                }
            }
        }

        public bool SetToTop
        {
            get { return _setToTop; }
            set
            {
                if (value != _setToTop)
                {
                    _setToTop = value;
                    RaisePropertyChanged("SetToTop");
                }
            }
        }

        /// <summary>
        /// String properties compare with the string != operator, which compares the text and not
        /// the reference, so the same text in a new string raises no change.
        /// </summary>
        public string LinesInch
        {
            get { return _linesInch; }
            set
            {
                if (value != _linesInch)
                {
                    _linesInch = value;
                    RaisePropertyChanged("LinesInch");
                }
            }
        }

        /// <summary>
        /// Saved under "Single Line Max 1".
        /// </summary>
        public bool MaxLines
        {
            get { return _maxLines; }
            set
            {
                if (value != _maxLines)
                {
                    _maxLines = value;
                    RaisePropertyChanged("MaxLines");
                }
            }
        }

        /// <summary>
        /// Text saved under "Check Box Char", with no check on its length.
        /// </summary>
        public string Character
        {
            get { return _character; }
            set
            {
                if (value != _character)
                {
                    _character = value;
                    RaisePropertyChanged("Character");
                }
            }
        }

        /// <summary>
        /// Holds the alignment as raw text, "-1" by default, with no link to the alignment lists or
        /// their indexes.
        /// </summary>
        public string CheckBoxHorizAlign
        {
            get { return _checkBoxHorizAlign; }
            set
            {
                if (value != _checkBoxHorizAlign)
                {
                    _checkBoxHorizAlign = value;
                    RaisePropertyChanged("CheckBoxHorizAlign");
                }
            }
        }

        public string CheckBoxVertAlign
        {
            get { return _checkBoxVertAlign; }
            set
            {
                if (value != _checkBoxVertAlign)
                {
                    _checkBoxVertAlign = value;
                    RaisePropertyChanged("CheckBoxVertAlign");
                }
            }
        }

        /// <summary>
        /// Saved under "Field Overflow Shrink To Minimum". It is independent of SendAnswer and
        /// SplitLine.
        /// </summary>
        public bool ShrinkAnswer
        {
            get { return _shrinkAnswer; }
            set
            {
                if (value != _shrinkAnswer)
                {
                    _shrinkAnswer = value;
                    RaisePropertyChanged("ShrinkAnswer");
                }
            }
        }

        public bool SendAnswer
        {
            get { return _sendAnswer; }
            set
            {
                if (value != _sendAnswer)
                {
                    _sendAnswer = value;
                    RaisePropertyChanged("SendAnswer");
                }
            }
        }

        public bool SplitLine
        {
            get { return _splitLine; }
            set
            {
                if (value != _splitLine)
                {
                    _splitLine = value;
                    RaisePropertyChanged("SplitLine");
                }
            }
        }

        /// <summary>
        /// Saved under "Field Overflow Reference".
        /// </summary>
        public string CrossReference
        {
            get { return _crossReference; }
            set
            {
                if (value != _crossReference)
                {
                    _crossReference = value;
                    RaisePropertyChanged("CrossReference");
                }
            }
        }

        /// <summary>
        /// Saved under "Field Overflow Label".
        /// </summary>
        public string AddendumLabel
        {
            get { return _addendumLabel; }
            set
            {
                if (value != _addendumLabel)
                {
                    _addendumLabel = value;
                    RaisePropertyChanged("AddendumLabel");
                }
            }
        }

        /// <summary>
        /// Saved under "Default Interview".
        /// </summary>
        public bool GenerateDefault
        {
            get { return _generateDefault; }
            set
            {
                if (value != _generateDefault)
                {
                    _generateDefault = value;
                    RaisePropertyChanged("GenerateDefault");
                }
            }
        }

        /// <summary>
        /// Each margin property below maps to one key, such as "Field Left" here, and holds the
        /// stored text unparsed.
        /// </summary>
        public string FieldMarginLeft
        {
            get { return _fieldMarginLeft; }
            set
            {
                if (value != _fieldMarginLeft)
                {
                    _fieldMarginLeft = value;
                    RaisePropertyChanged("FieldMarginLeft");
                }
            }
        }

        public string FieldMarginRight
        {
            get { return _fieldMarginRight; }
            set
            {
                if (value != _fieldMarginRight)
                {
                    _fieldMarginRight = value;
                    RaisePropertyChanged("FieldMarginRight");
                }
            }
        }

        public string FieldMarginTop
        {
            get { return _fieldMarginTop; }
            set
            {
                if (value != _fieldMarginTop)
                {
                    _fieldMarginTop = value;
                    RaisePropertyChanged("FieldMarginTop");
                }
            }
        }

        public string FieldMarginBottom
        {
            get { return _fieldMarginBottom; }
            set
            {
                if (value != _fieldMarginBottom)
                {
                    _fieldMarginBottom = value;
                    RaisePropertyChanged("FieldMarginBottom");
                }
            }
        }

        public string CheckBoxMarginLeft
        {
            get { return _checkBoxMarginLeft; }
            set
            {
                if (value != _checkBoxMarginLeft)
                {
                    _checkBoxMarginLeft = value;
                    RaisePropertyChanged("CheckBoxMarginLeft");
                }
            }
        }

        public string CheckBoxMarginRight
        {
            get { return _checkBoxMarginRight; }
            set
            {
                if (value != _checkBoxMarginRight)
                {
                    _checkBoxMarginRight = value;
                    RaisePropertyChanged("CheckBoxMarginRight");
                }
            }
        }

        public string CheckBoxMarginTop
        {
            get { return _checkBoxMarginTop; }
            set
            {
                if (value != _checkBoxMarginTop)
                {
                    _checkBoxMarginTop = value;
                    RaisePropertyChanged("CheckBoxMarginTop");
                }
            }
        }

        public string CheckBoxMarginBottom
        {
            get { return _checkBoxMarginBottom; }
            set
            {
                if (value != _checkBoxMarginBottom)
                {
                    _checkBoxMarginBottom = value;
                    RaisePropertyChanged("CheckBoxMarginBottom");
                }
            }
        }

        public string AddendumMarginLeft
        {
            get { return _addendumMarginLeft; }
            set
            {
                if (value != _addendumMarginLeft)
                {
                    _addendumMarginLeft = value;
                    RaisePropertyChanged("AddendumMarginLeft");
                }
            }
        }

        public string AddendumMarginRight
        {
            get { return _addendumMarginRight; }
            set
            {
                if (value != _addendumMarginRight)
                {
                    _addendumMarginRight = value;
                    RaisePropertyChanged("AddendumMarginRight");
                }
            }
        }

        public string AddendumMarginTop
        {
            get { return _addendumMarginTop; }
            set
            {
                if (value != _addendumMarginTop)
                {
                    _addendumMarginTop = value;
                    RaisePropertyChanged("AddendumMarginTop");
                }
            }
        }

        public string AddendumMarginBottom
        {
            get { return _addendumMarginBottom; }
            set
            {
                if (value != _addendumMarginBottom)
                {
                    _addendumMarginBottom = value;
                    RaisePropertyChanged("AddendumMarginBottom");
                }
            }
        }

        /// <summary>
        /// Holds the "Check Box Width" setting in the constructor, Load and Proceed.
        /// </summary>
        public string DetectionThreshold
        {
            get { return _detectionThreshold; }
            set
            {
                if (value != _detectionThreshold)
                {
                    _detectionThreshold = value;
                    RaisePropertyChanged("DetectionThreshold");
                }
            }
        }

        /// <summary>
        /// Holds the "Check Box Min Font Size" setting, while FieldMinFontSize holds the field key.
        /// </summary>
        public string MinimumFontSize
        {
            get { return _minimumFontSize; }
            set
            {
                if (value != _minimumFontSize)
                {
                    _minimumFontSize = value;
                    RaisePropertyChanged("MinimumFontSize");
                }
            }
        }

        public string FieldMinFontSize
        {
            get { return _fieldMinFontSize; }
            set
            {
                if (value != _fieldMinFontSize)
                {
                    _fieldMinFontSize = value;
                    RaisePropertyChanged("FieldMinFontSize");
                }
            }
        }

        /// <summary>
        /// Holds the "Overflow Answer Indent" setting.
        /// </summary>
        public string ColumnIndent
        {
            get { return _columnIndent; }
            set
            {
                if (value != _columnIndent)
                {
                    _columnIndent = value;
                    RaisePropertyChanged("ColumnIndent");
                }
            }
        }

        public string HeaderHeight
        {
            get { return _headerHeight; }
            set
            {
                if (value != _headerHeight)
                {
                    _headerHeight = value;
                    RaisePropertyChanged("HeaderHeight");
                }
            }
        }

        public string FooterHeight
        {
            get { return _footerHeight; }
            set
            {
                if (value != _footerHeight)
                {
                    _footerHeight = value;
                    RaisePropertyChanged("FooterHeight");
                }
            }
        }

        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                if (value != _headerText)
                {
                    _headerText = value;
                    RaisePropertyChanged("HeaderText");
                }
            }
        }

        public string FooterText
        {
            get { return _footerText; }
            set
            {
                if (value != _footerText)
                {
                    _footerText = value;
                    RaisePropertyChanged("FooterText");
                }
            }
        }

        public string AddendumIndent
        {
            get { return _addendumIndent; }
            set
            {
                if (value != _addendumIndent)
                {
                    _addendumIndent = value;
                    RaisePropertyChanged("AddendumIndent");
                }
            }
        }

        /// <summary>
        /// Holds the "Addendum Leading" setting.
        /// </summary>
        public string AddendumSpacing
        {
            get { return _addendumSpacing; }
            set
            {
                if (value != _addendumSpacing)
                {
                    _addendumSpacing = value;
                    RaisePropertyChanged("AddendumSpacing");
                }
            }
        }

        /// <summary>
        /// Saved under "Addendum Numbered".
        /// </summary>
        public bool NumberLines
        {
            get { return _numberLines; }
            set
            {
                if (value != _numberLines)
                {
                    _numberLines = value;
                    RaisePropertyChanged("NumberLines");
                }
            }
        }

        /// <summary>
        /// SendTable, SendRows and SendCells are set independently here. Load leaves at most one of
        /// them true, and Proceed gives SendTable precedence, then SendRows, then SendCells.
        /// </summary>
        public bool SendTable
        {
            get { return _sendTable; }
            set
            {
                if (value != _sendTable)
                {
                    _sendTable = value;
                    RaisePropertyChanged("SendTable");
                }
            }
        }

        public bool SendRows
        {
            get { return _sendRows; }
            set
            {
                if (value != _sendRows)
                {
                    _sendRows = value;
                    RaisePropertyChanged("SendRows");
                }
            }
        }

        public bool SendCells
        {
            get { return _sendCells; }
            set
            {
                if (value != _sendCells)
                {
                    _sendCells = value;
                    RaisePropertyChanged("SendCells");
                }
            }
        }

        /// <summary>
        /// Text stored under "Addendum Header Horizontal", such as "Left" or "-1", held without any
        /// lookup in the alignment lists.
        /// </summary>
        public string HeaderHorizAlign
        {
            get { return _headerHorizAlign; }
            set
            {
                if (value != _headerHorizAlign)
                {
                    _headerHorizAlign = value;
                    RaisePropertyChanged("HeaderHorizAlign");
                }
            }
        }

        /// <summary>
        /// Text stored under "Addendum Footer Horizontal", handled the same way as
        /// HeaderHorizAlign.
        /// </summary>
        public string FooterHorizAlign
        {
            get { return _footerHorizAlign; }
            set
            {
                if (value != _footerHorizAlign)
                {
                    _footerHorizAlign = value;
                    RaisePropertyChanged("FooterHorizAlign");
                }
            }
        }

        /// <summary>
        /// Position in s_themesList. Proceed writes the entry at this index unless it is -1.
        /// </summary>
        public int ColorThemeIndex
        {
            get { return _colorThemeIndex; }
            set
            {
                if (value != _colorThemeIndex)
                {
                    _colorThemeIndex = value;
                    RaisePropertyChanged("ColorThemeIndex");
                }
            }
        }

        /// <summary>
        /// Position in s_zoomList, with the same -1 rule as ColorThemeIndex.
        /// </summary>
        public int ZoomIndex
        {
            get { return _zoomIndex; }
            set
            {
                if (value != _zoomIndex)
                {
                    _zoomIndex = value;
                    RaisePropertyChanged("ZoomIndex");
                }
            }
        }

        /// <summary>
        /// Position in s_paperSidesList, with the same -1 rule.
        /// </summary>
        public int PaperSidesIndex
        {
            get { return _paperSidesIndex; }
            set
            {
                if (value != _paperSidesIndex)
                {
                    _paperSidesIndex = value;
                    RaisePropertyChanged("PaperSidesIndex");
                }
            }
        }

        /// <summary>
        /// Per-instance collection whose positions match s_horizAlignList, so an index chosen from
        /// it can be saved through that list.
        /// </summary>
        public ObservableCollection<string> HorizontalAlignList
        {
            get { return _horizontalAlignList; }
        }
        public ObservableCollection<string> VerticalAlignList
        {
            get { return _verticalAlignList; }
        }

        #endregion Properties

        /// <summary>
        /// Each call appends four more entries to each collection, so it is called only from the
        /// constructor.
        /// </summary>
        void PopulateAlignmentLists()
        {
            // The order must match s_horizAlignList and s_vertAlignList. The display text is
            // localized, but the saved value comes from the static list at the same index.
            _horizontalAlignList.Add(OptionsViewResources.Left);
            // "Center" comes from the same resource in both collections, at index 1 of each.
            _horizontalAlignList.Add(OptionsViewResources.Center);
            _horizontalAlignList.Add(OptionsViewResources.Right);
            _horizontalAlignList.Add(OptionsViewResources.Justified);

            _verticalAlignList.Add(OptionsViewResources.Top);
            _verticalAlignList.Add(OptionsViewResources.Center);
            _verticalAlignList.Add(OptionsViewResources.Bottom);
            _verticalAlignList.Add(OptionsViewResources.Justified);
        }

        void ReadInMeasurementUnits()
        {
            // empty
        }

        #region ViewResourceAccess

        /// <summary>
        /// Tells the base class and its callers that this is the form options page.
        /// </summary>
        public override OptionsPage Type
        {
            get { return OptionsPage.Form; }
        }

        /// <summary>
        /// Saving is allowed only while the base class reports no validation errors.
        /// </summary>
        public override bool CanSaveChanges()
        {
            // HasErrors comes from the validation in the base class.
            return !HasErrors;
        }

        public override void SaveChanges()
        {
            if (!this.HasErrors)
            {
                throw new NotImplementedException("Saving form options is not implemented yet.");
            }
        }

        #endregion
    }
}

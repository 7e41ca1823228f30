/*
 * View model for choosing a format marker type and inserting it into a template. The marker type
 * and web link are field properties supplied by the caller, and change handlers on them recompute
 * which extra panels show, whether insertion is allowed and whether the link is valid. Insertion
 * needs both IsInsertAllowed (a type other than None and a selection outside any field) and the
 * flag set by Validate. Every path that changes either flag re-queries InsertCommand. Most types
 * insert a start and end marker pair, while capitalize-next-character inserts a single marker, and
 * PersistField writes edits of an existing field back inside an undo group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using EvmeDex.Platform.Utility;
using Prism.Events;
using Logger = EvmeDex.Platform.Logging.Logger;

namespace EvmeDex.Platform.Views.Developer
{
    public class FormatMarkerFieldVM : FieldEditorLeafVM
    {
        #region fields

        /// <summary>
        /// Template model that supplies new field ids and undo groups, and writes field text.
        /// </summary>
        private readonly IFieldEditorTemplateModel _model;
        private readonly IInstructionInserter _instructionInserter;
        /// <summary>
        /// Builds new fields from the current decision tree and saves that tree into fields being
        /// persisted.
        /// </summary>
        private readonly IFieldCreator _fieldCreator;

        #endregion

        #region constructors
        public FormatMarkerFieldVM(ISelectionMonitor selectionMonitor,
            IFieldEditorTemplateModel model,
            IInstructionInserter instructionInserter,
            IFieldCreator fieldCreator,
            IFieldProperty<FormatMarkerFieldType> formatMarkerFieldType,
            IFieldProperty<FontSizeChangeDirection> fontSizeChangeDirection,
            IFieldProperty<int> fontSizePercentChange,
            IFieldProperty<string> webLink,
            IUserNotification exceptionNotification, IEventAggregator eventAggregator)
            : base(exceptionNotification, eventAggregator)
        {
            // Verify ctor args.
            if (selectionMonitor == null) { throw new ArgumentNullException("selectionMonitor"); }
            if (model == null) { throw new ArgumentNullException("model"); }
            if (instructionInserter == null) { throw new ArgumentNullException("instructionInserter"); }
            if (fieldCreator == null) { throw new ArgumentNullException("fieldCreator"); }
            if (formatMarkerFieldType == null) { throw new ArgumentNullException("formatMarkerFieldType"); }
            if (fontSizeChangeDirection == null) { throw new ArgumentNullException("fontSizeChangeDirection"); }
            if (fontSizePercentChange == null) { throw new ArgumentNullException("fontSizePercentChange"); }
            if (webLink == null) { throw new ArgumentNullException("webLink"); }

            // Without rich format marker support, the list is reduced to options whose
            // IsRichFormat is false, which with the static list below leaves
            // CapitalizeNextCharacter, AllCaps and LeadingCaps. With support, the shared static
            // list instance is exposed as it is.
            if (model.SupportsRichFormatMarkers)
            {
                FormatMarkerFieldTypeOptions = AllFormatMarkerFieldTypeOptions;
            }
            else
            {
                FormatMarkerFieldTypeOptions = AllFormatMarkerFieldTypeOptions.Where(fm => !fm.IsRichFormat).ToList();
            }

            // Initialize fields.
            SelectionMonitor = selectionMonitor;
            _model = model;
            _instructionInserter = instructionInserter;
            _fieldCreator = fieldCreator;

            FormatMarkerFieldType = formatMarkerFieldType;
            // Handlers are attached only after every field is set, since they read
            // SelectionMonitor and WebLink. FontSizeChangeDirection and FontSizePercentChange get
            // no handlers, so editing them changes neither panel visibility nor validation.
            FormatMarkerFieldType.AddResolvedChoiceChangedHandler(FormatMarkerFieldTypeChanged);

            FontSizeChangeDirection = fontSizeChangeDirection;
            FontSizePercentChange = fontSizePercentChange;

            WebLink = webLink;
            WebLink.AddResolvedChoiceChangedHandler(WebLinkChanged);

            // Runs once, so that _isInsertEnabled and IsWebLinkValid match the initial choices.
            // IsInsertAllowed and the panel flags stay false until Update or a type change sets
            // them.
            Validate();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Options offered for the marker type, possibly filtered by the constructor, and fixed for
        /// the life of the view model.
        /// </summary>
        public IEnumerable<FormatMarkerFieldTypeOptionListBoxItem> FormatMarkerFieldTypeOptions { get; }
        
        public ISelectionMonitor SelectionMonitor { get; }
        public IFieldProperty<FormatMarkerFieldType> FormatMarkerFieldType { get; }
        public IFieldProperty<FontSizeChangeDirection> FontSizeChangeDirection { get; }
        public IFieldProperty<int> FontSizePercentChange { get; }
        public IFieldProperty<string> WebLink { get; }

        /// <summary>
        /// Computed from the two panel flags. Its change notice is raised only by
        /// FormatMarkerFieldTypeChanged, after both flags are set.
        /// </summary>
        public bool ShowFormatMarkerFieldProperties
        {
            get { return ShowWebLinkProperties || ShowFontSizeProperties; }
        }


        private bool _showFontSizeProperties;
        /// <summary>
        /// Like the other flags here, the setter raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public bool ShowFontSizeProperties
        {
            get { return _showFontSizeProperties; }
            set
            {
                if (value != _showFontSizeProperties)
                {
                    _showFontSizeProperties = value;
                    RaisePropertyChanged("ShowFontSizeProperties");
                }
            }
        }

        private bool _showWebLinkProperties;
        public bool ShowWebLinkProperties
        {
            get { return _showWebLinkProperties; }
            set
            {
                if (value != _showWebLinkProperties)
                {
                    _showWebLinkProperties = value;
                    RaisePropertyChanged("ShowWebLinkProperties");
                }
            }
        }

        private bool _isWebLinkValid;
        /// <summary>
        /// Validate writes this only while WebLink is the chosen type, so it keeps its last value
        /// after another type is chosen.
        /// </summary>
        public bool IsWebLinkValid
        {
            get { return _isWebLinkValid; }
            set
            {
                if (value != _isWebLinkValid)
                {
                    _isWebLinkValid = value;
                    RaisePropertyChanged("IsWebLinkValid");
                }
            }
        }

        private bool _isInsertAllowed;
        /// <summary>
        /// This is one half of CanExecuteInsert, so a change must also re-query the command, as the
        /// setter does.
        /// </summary>
        public bool IsInsertAllowed
        {
            get { return _isInsertAllowed; }
            set
            {
                if (value != _isInsertAllowed)
                {
                    _isInsertAllowed = value;
                    RaisePropertyChanged("IsInsertAllowed");
                    InsertCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// This is the other half of CanExecuteInsert and is written only by Validate. Validate
        /// raises CanExecuteChanged itself, because this field has no notifying setter.
        /// </summary>
        private bool _isInsertEnabled;

        #endregion

        #region Methods
        /// <summary>
        /// Recomputes the insert rule from the current type and selection. For example, Bold with
        /// the selection outside any field gives true, while None, or any type with the selection
        /// inside a field, gives false.
        /// </summary>
        public override void Update()
        {
            IsInsertAllowed = FormatMarkerFieldType.ResolvedChoice != Common.FormatMarkerFieldType.None && !SelectionMonitor.IsSelectionInField;
        }

        public override void PersistField(Field field)
        {
            // The decision tree is saved into the field before the undo group opens, so only the
            // text update is grouped. The group is closed and the update logged even if
            // UpdateFieldText throws, and the exception is not caught here.
            _fieldCreator.SaveDecisionTreeToField(field);
            _model.BeginUndoGroup(FieldEditorLocResources.UndoItem_UpdateFormatMarkerField);
            try
            {
                _model.UpdateFieldText(field);
            }
            finally
            {
                _model.EndUndoGroup();
                Logger.Log.FieldUpdated("Format Marker");
            }
        }

        protected override Task ExecuteInsert()
        {
            FormatMarkerFieldType formatType = FormatMarkerFieldType.ResolvedChoice;
            // The start field gets a fresh id here, and a paired end field gets a second one
            // below, so a pair uses two ids.
            Field field = _fieldCreator.CreateField(_model.NewFieldId());

            // CapitalizeNextCharacter has no closing marker, so it is inserted alone; every other
            // type goes through GetEndFieldType.
            if (formatType == Common.FormatMarkerFieldType.CapitalizeNextCharacter)
            {
                _model.BeginUndoGroup("Insert EvmeDex Format Marker block.");
                try
                {
                    _instructionInserter.InsertUnpairedMarkerField(field);
                }
                finally
                {
                    _model.EndUndoGroup();
                    Logger.Log.FieldInserted("Format Marker");
                }
            }
            else
            {
                Field endField = new MarkerField(_model.NewFieldId(), GetEndFieldType(formatType));

                _model.BeginUndoGroup("Insert EvmeDex Format Marker block.");
                try
                {
                    // Start and end markers are inserted together inside one undo group. The group
                    // is closed and the insert logged even if insertion throws, and the exception
                    // then reaches ExecuteInsertInternal.
                    _instructionInserter.InsertPairedMarkerFields(field, endField);
                }
                finally
                {
                    _model.EndUndoGroup();
                    Logger.Log.FieldInserted("Format Marker");
                }
            }

            // All the work here is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Maps a paired marker type to the FieldType of its closing marker, for example Italic to
        /// ItalicsEnd. None, CapitalizeNextCharacter and any unlisted value throw
        /// NotImplementedException, and CanExecuteInsert already returns false for None.
        /// </summary>
        private FieldType GetEndFieldType(FormatMarkerFieldType formatType)
        {
            switch (formatType)
            {
                case Common.FormatMarkerFieldType.AllCaps: return FieldType.AllCapsEnd;
                case Common.FormatMarkerFieldType.Bold: return FieldType.BoldEnd;
                case Common.FormatMarkerFieldType.FontSize: return FieldType.FontSizeEnd;
                case Common.FormatMarkerFieldType.Italic: return FieldType.ItalicsEnd;
                case Common.FormatMarkerFieldType.SmallCaps: return FieldType.SmallCapsEnd;
                case Common.FormatMarkerFieldType.Strikethrough: return FieldType.StrikeEnd;
                case Common.FormatMarkerFieldType.Underline: return FieldType.UnderlineEnd;
                case Common.FormatMarkerFieldType.Hidden: return FieldType.HiddenEnd;
                case Common.FormatMarkerFieldType.LeadingCaps: return FieldType.LeadCapsEnd;
                case Common.FormatMarkerFieldType.WebLink: return FieldType.WebLinkEnd;
                default: throw new NotImplementedException("Unknown paired formatting marker field.");
            }
        }

        protected override bool CanExecuteInsert()
        {
            // Both flags must be true, as with WebLink holding a valid URL while the selection is
            // outside any field.
            return IsInsertAllowed && _isInsertEnabled;
        }

        /// <summary>
        /// Shows the font size panel only for FontSize and the web link panel only for WebLink, and
        /// hides both otherwise. It then reapplies the insert rule and validation for the new type.
        /// </summary>
        private void FormatMarkerFieldTypeChanged(object sender, EventArgs args)
        {
            if (FormatMarkerFieldType.ResolvedChoice == Common.FormatMarkerFieldType.FontSize)
            {
                ShowFontSizeProperties = true;
                ShowWebLinkProperties = false;
            }
            else if (FormatMarkerFieldType.ResolvedChoice == Common.FormatMarkerFieldType.WebLink)
            {
                ShowFontSizeProperties = false;
                ShowWebLinkProperties = true;
            }
            else
            {
                ShowFontSizeProperties = false;
                ShowWebLinkProperties = false;
            }

            IsInsertAllowed = FormatMarkerFieldType.ResolvedChoice != Common.FormatMarkerFieldType.None && !SelectionMonitor.IsSelectionInField;

            Validate();
            RaisePropertyChanged(nameof(ShowFormatMarkerFieldProperties));
        }

        private void WebLinkChanged(object sender, EventArgs args)
        {
            Validate();
        }

        private void Validate()
        {
            // Only the WebLink type is validated; every other type leaves IsWebLinkValid unchanged
            // and enables insertion.
            if (FormatMarkerFieldType.ResolvedChoice == Common.FormatMarkerFieldType.WebLink)
            {
                if (string.IsNullOrWhiteSpace(WebLink.ResolvedChoice))
                {
                    // An empty or whitespace link always blocks insertion, but it is flagged as
                    // invalid only while the selection is inside a field.
                    IsWebLinkValid = !SelectionMonitor.IsSelectionInField;
                    _isInsertEnabled = false;
                }
                else
                {
                    string errorMessage;
                    // Otherwise Util.IsValidUrl decides both flags together, so a link that passes
                    // enables insertion and one that fails disables it.
                    bool isValid = Util.IsValidUrl(WebLink.ResolvedChoice, out errorMessage);
                    if (!isValid)
                    {
                        IsWebLinkValid = false;
                        _isInsertEnabled = false;
                    }
                    else
                    {
                        IsWebLinkValid = true;
                        _isInsertEnabled = true;
                    }
                }
            }
            else
            {
                _isInsertEnabled = true;
            }
            
            // Raised every time, because _isInsertEnabled has no setter that would raise it.
            InsertCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Static Fields

        /// <summary>
        /// Catalogue of all eleven marker options in three groups: six for character formatting,
        /// four for capitalization and one action. The constructor filters it by IsRichFormat.
        /// </summary>
        public static List<FormatMarkerFieldTypeOptionListBoxItem> AllFormatMarkerFieldTypeOptions { get; } = new List<FormatMarkerFieldTypeOptionListBoxItem>()
        {
            new FormatMarkerFieldTypeOptionListBoxItem()
            {
                // IsRichFormat marks the options that are dropped when the model lacks rich format
                // marker support; SmallCaps is the only capitalization option marked true.
                Option = Common.FormatMarkerFieldType.Bold,
                ItemName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Bold,
                ItemAltName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Bold_Alt,
                GroupName = FieldEditorLocResources.FormatMarkerFieldTypeGroup_CharacterFormatting,
                ImagePath = new Uri("Images/BoldMarker.png", UriKind.Relative),
                IsRichFormat = true
            },
            new FormatMarkerFieldTypeOptionListBoxItem()
            {
                Option = Common.FormatMarkerFieldType.Italic,
                ItemName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Italic,
                ItemAltName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Italic_Alt,
                GroupName = FieldEditorLocResources.FormatMarkerFieldTypeGroup_CharacterFormatting,
                ImagePath = new Uri("Images/ItalicMarker.png", UriKind.Relative),
                IsRichFormat = true
            },
            new FormatMarkerFieldTypeOptionListBoxItem()
            {
                Option = Common.FormatMarkerFieldType.Underline,
                ItemName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Underline,
                ItemAltName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Underline_Alt,
                GroupName = FieldEditorLocResources.FormatMarkerFieldTypeGroup_CharacterFormatting,
                ImagePath = new Uri("Images/UnderlineMarker.png", UriKind.Relative),
                IsRichFormat = true
            },
            new FormatMarkerFieldTypeOptionListBoxItem()
            {
                Option = Common.FormatMarkerFieldType.Strikethrough,
                ItemName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Strikethrough,
                ItemAltName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Strikethrough_Alt,
                GroupName = FieldEditorLocResources.FormatMarkerFieldTypeGroup_CharacterFormatting,
                ImagePath = new Uri("Images/StrikethroughMarker.png", UriKind.Relative),
                IsRichFormat = true
            },
            new FormatMarkerFieldTypeOptionListBoxItem()
            {
                Option = Common.FormatMarkerFieldType.Hidden,
                ItemName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Hidden,
                ItemAltName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Hidden_Alt,
                GroupName = FieldEditorLocResources.FormatMarkerFieldTypeGroup_CharacterFormatting,
                ImagePath = new Uri("Images/HiddenMarker.png", UriKind.Relative),
                IsRichFormat = true
            },
            new FormatMarkerFieldTypeOptionListBoxItem()
            {
                Option = Common.FormatMarkerFieldType.FontSize,
                ItemName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Fontsize,
                ItemAltName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_Fontsize_Alt,
                GroupName = FieldEditorLocResources.FormatMarkerFieldTypeGroup_CharacterFormatting,
                ImagePath = new Uri("Images/FontSizeMarker.png", UriKind.Relative),
                IsRichFormat = true
            },
            new FormatMarkerFieldTypeOptionListBoxItem()
            {
                Option = Common.FormatMarkerFieldType.CapitalizeNextCharacter,
                ItemName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_CapitalizeNextCharacter,
                ItemAltName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_CapitalizeNextCharacter_Alt,
                GroupName = FieldEditorLocResources.FormatMarkerFieldTypeGroup_Capitalization,
                ImagePath = new Uri("Images/CapitalizeNextMarker.png", UriKind.Relative),
                IsRichFormat = false
            },
            new FormatMarkerFieldTypeOptionListBoxItem()
            {
                Option = Common.FormatMarkerFieldType.AllCaps,
                ItemName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_AllCaps,
                ItemAltName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_AllCaps_Alt,
                GroupName = FieldEditorLocResources.FormatMarkerFieldTypeGroup_Capitalization,
                ImagePath = new Uri("Images/AllCapsMarker.png", UriKind.Relative),
                IsRichFormat = false
            },
            new FormatMarkerFieldTypeOptionListBoxItem()
            {
                Option = Common.FormatMarkerFieldType.LeadingCaps,
                ItemName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_LeadingCaps,
                ItemAltName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_LeadingCaps_Alt,
                GroupName = FieldEditorLocResources.FormatMarkerFieldTypeGroup_Capitalization,
                ImagePath = new Uri("Images/LeadingCapsMarker.png", UriKind.Relative),
                IsRichFormat = false
            },
            new FormatMarkerFieldTypeOptionListBoxItem()
            {
                Option = Common.FormatMarkerFieldType.SmallCaps,
                ItemName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_SmallCaps,
                ItemAltName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_SmallCaps_Alt,
                GroupName = FieldEditorLocResources.FormatMarkerFieldTypeGroup_Capitalization,
                ImagePath = new Uri("Images/SmallCapsMarker.png", UriKind.Relative),
                IsRichFormat = true
            },
            new FormatMarkerFieldTypeOptionListBoxItem()
            {
                Option = Common.FormatMarkerFieldType.WebLink,
                ItemName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_WebLink,
                ItemAltName = FieldEditorLocResources.FormatMarkerFieldTypeTitle_WebLink_Alt,
                GroupName = FieldEditorLocResources.FormatMarkerFieldTypeGroup_Actions,
                ImagePath = new Uri("Images/WebLink.png", UriKind.Relative),
                IsRichFormat = true
            },
        };

        #endregion
    }
}

/*
 * Backs the editor for a language field: the user picks a language and optional thousands and
 * decimal separators, and each pick is written into a matching field property. The language list
 * is built once in the constructor. Each property's resolved-choice event feeds its value back
 * into the view model without writing it into the property again. Separators are one-character
 * strings for binding and a single char in the properties, where the default char means none.
 * Inserting creates a field, saves the choices into it and inserts it as one undo step;
 * PersistField saves the choices into an existing field and refreshes its text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
    class LanguageFieldVM : AdvancedFieldEditorLeafVM
    {
        IFieldProperty<string> _languageProperty;
        IFieldProperty<char> _thousandsSeparatorProperty;
        IFieldProperty<char> _decimalSeparatorProperty;
        IFieldEditorTemplateModel _model;
        IFieldCreator _fieldCreator;
        IInstructionInserter _instructionInserter;

        /// <summary>
        /// Empty means no separator chosen; the resolved-choice handlers turn the default char into
        /// this empty string and the setters turn it back.
        /// </summary>
        private string _thousandsSeparator = string.Empty;
        private string _decimalSeparator = string.Empty;

        /// <summary>
        /// Holds the selected entry from Languages; it is null until the constructor assigns the
        /// first entry.
        /// </summary>
        private SupportedLanguageInfo _language;

        public LanguageFieldVM(
            IFieldProperty<string> languageProperty,
            IFieldProperty<char> thousandsSeparatorProperty,
            IFieldProperty<char> decimalSeparatorProperty,
            IAdvancedCommonFieldPropsVM commonFieldProps,
            IFieldEditorTemplateModel model,
            IFieldCreator fieldCreator,
            IInstructionInserter instructionInserter,
            ISelectionMonitor selectionMonitor,
            IUserNotification userNotification,
            IEventAggregator eventAggregator)
            : base(commonFieldProps, userNotification, eventAggregator)
        {
            _languageProperty = languageProperty ?? throw new ArgumentNullException(nameof(languageProperty));
            _thousandsSeparatorProperty = thousandsSeparatorProperty ?? throw new ArgumentNullException(nameof(thousandsSeparatorProperty));
            _decimalSeparatorProperty = decimalSeparatorProperty ?? throw new ArgumentNullException(nameof(decimalSeparatorProperty));
            _model = model ?? throw new ArgumentNullException(nameof(model));
            _fieldCreator = fieldCreator ?? throw new ArgumentNullException(nameof(fieldCreator));
            _instructionInserter = instructionInserter ?? throw new ArgumentNullException(nameof(instructionInserter));
            SelectionMonitor = selectionMonitor ?? throw new ArgumentNullException(nameof(selectionMonitor));
            // Languages must be assigned before Language, because the Language setter compares the
            // new value with Languages.First() to decide which choice string to write.
            var languages = new List<SupportedLanguageInfo>();
            LoadLanguages(languages);
            Languages = languages;
            Language = languages[0];
            // The handlers are attached after the initial Language assignment, so that assignment
            // is made before any of them is subscribed.
            _languageProperty.AddResolvedChoiceChangedHandler(OnLanguageResolvedChoiceChanged);
            _thousandsSeparatorProperty.AddResolvedChoiceChangedHandler(OnThousandsSeparatorResolvedChoiceChanged);
            _decimalSeparatorProperty.AddResolvedChoiceChangedHandler(OnDecimalSeparatorResolvedChoiceChanged);
        }


        protected override bool AdvancedPropertiesAreDefault()
        {
            if (!base.AdvancedPropertiesAreDefault())
            {
                return false;
            }
            return true;
        }

        private void LoadLanguages(IList<SupportedLanguageInfo> languages)
        {
            // Recognize a placeholder "select language" value
            languages.Add(new SupportedLanguageInfo() { _code = LanguageCode.noLanguage, _name = "<none>" });

            // Recognize choices for supported languages
            foreach (LanguageCode t in Lang.GetSupportedLanguages().OrderBy(lang => Lang.GetLangName( lang )))
            {
                EvmeDex.Platform.Language.LangInfo langinfo = Lang.GetLangInfo(t);
                // Languages without language info are left out, so every real entry carries
                // separators taken from that info.
                if (langinfo != null)
                {
                    SupportedLanguageInfo info = new SupportedLanguageInfo
                    {
                        _code = t,
                        _name = Lang.GetLangName(t),
                        _thousandsSeparator = langinfo._thousandsSep,
                        _decimalSeparator = langinfo._decimalPoint
                    };
                    languages.Add(info);
                }
            }

            // Recognize a "DEFAULT" choice
            languages.Add(new SupportedLanguageInfo() { _code = LanguageCode.noLanguage, _name = "DEFAULT" });
        }

        /// <summary>
        /// Assigns the backing field rather than the Language property, so a resolved value is
        /// shown without being written back into the property's Choice.
        /// </summary>
        private void OnLanguageResolvedChoiceChanged(object sender, System.EventArgs args)
        {
            _language = GetSupportedLanguageInfo(_languageProperty.ResolvedChoice);
            RaisePropertyChanged(nameof(Language));
        }

        private SupportedLanguageInfo GetSupportedLanguageInfo(string languageID)
        {
            LanguageCode t = Lang.GetLanguage(languageID);
            foreach (SupportedLanguageInfo info in Languages)
            {
                if ((t != LanguageCode.noLanguage && info._code == t) || (t == LanguageCode.noLanguage && info._name == languageID))
                {
                    return info;
                }
            }
 
            return Languages.First();
        }

        private void OnThousandsSeparatorResolvedChoiceChanged(object sender, System.EventArgs args)
        {
            char c = _thousandsSeparatorProperty.ResolvedChoice;
            // The default char means no separator and is shown as an empty string; any other char
            // becomes a one-character string.
            _thousandsSeparator = (c != default(char)) ? c.ToString() : string.Empty;
            RaisePropertyChanged(nameof(ThousandsSeparator));
        }

        private void OnDecimalSeparatorResolvedChoiceChanged(object sender, System.EventArgs args)
        {
            char c = _decimalSeparatorProperty.ResolvedChoice;
            _decimalSeparator = (c != default(char)) ? c.ToString() : string.Empty;
            RaisePropertyChanged(nameof(DecimalSeparator));
        }

        public ISelectionMonitor SelectionMonitor { get; }


        public IEnumerable<SupportedLanguageInfo> Languages { get; }

        public SupportedLanguageInfo Language
        {
            get
            {
                return _language;
            }
            set
            {
                // The comparison keeps a repeated assignment from rewriting the property choice
                // and raising notifications again.
                if (value != _language)
                {
                    _language = value;
                    // The first placeholder stores no language; "DEFAULT" keeps its display name
                    // as the choice; real languages store the language ID.
                    _languageProperty.Choice = (value == Languages.First()) ? string.Empty : (value._code == LanguageCode.noLanguage) ? value._name : Lang.GetLangID(value._code);
                    RaisePropertyChanged(nameof(Language));

                    // A new language can change whether insertion is allowed, so bound commands
                    // are told to query CanExecuteInsert again.
                    InsertCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string ThousandsSeparator
        {
            get
            {
                return _thousandsSeparator;
            }
            set
            {
                if (_thousandsSeparator != value)
                {
                    _thousandsSeparator = value;
                    // Only the first character is kept: "." stores '.', while an empty or null
                    // string stores the default char, meaning no separator.
                    _thousandsSeparatorProperty.Choice = (!String.IsNullOrEmpty(value)) ? value[0] : default(char);
                    RaisePropertyChanged(nameof(ThousandsSeparator));
                    InsertCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string DecimalSeparator
        {
            get
            {
                return _decimalSeparator;
            }
            set
            {
                if (_decimalSeparator != value)
                {
                    _decimalSeparator = value;
                    _decimalSeparatorProperty.Choice = (!String.IsNullOrEmpty(value)) ? value[0] : default(char);
                    RaisePropertyChanged(nameof(DecimalSeparator));
                    InsertCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public TopFieldType ParentFieldType
        {
            get { return TopFieldType.Language; }
        }

        /// <summary>
        /// Creates a fresh field with a new ID from the model and saves the current choices into it
        /// before inserting. The nested try/finally blocks make EndProgSelChange and then
        /// EndUndoGroup run, in reverse order of their Begin calls, even if insertion throws, so
        /// the model is not left inside a selection change or an open undo group. The work is
        /// synchronous and the returned task is already complete.
        /// </summary>
        protected override System.Threading.Tasks.Task ExecuteInsert()
        {
            Field field = _fieldCreator.CreateEmptyField(_model.NewFieldId());
            SaveDecisionTreeToField(field);

            _model.BeginUndoGroup(FieldEditorLocResources.InsertLanguageFieldUndoItem);
            try
            {
                _model.BeginProgSelChange();
                try
                {
                    _instructionInserter.InsertUnpairedMarkerField(field);
                }
                finally
                {
                    _model.EndProgSelChange();
                }
            }
            finally
            {
                _model.EndUndoGroup();
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }

        protected override bool CanExecuteInsert()
        {
            return _languageProperty.ResolvedChoice != "";
        }

        public override void Update()
        {
        }


        /// <summary>
        /// Saves the current choices into an existing field, then regenerates its text as a single
        /// undo step; the finally block closes the group even if the update throws.
        /// </summary>
        public override void PersistField(Field field)
        {
            SaveDecisionTreeToField(field);

            //Update the field text.
            _model.BeginUndoGroup("Update LANGUAGE field.");
            try
            {
                _model.UpdateFieldText(field);
            }
            finally
            {
                _model.EndUndoGroup();
            }
        }

        /// <summary>
        /// Lets the field creator write the property choices into the field, then fills a missing
        /// separator from the chosen language's defaults. The field must be a LanguageField, or the
        /// cast throws. Filling happens only when a language code is set, at least one separator is
        /// set and the two differ. For example, thousands '\0' with decimal ',' fills the thousands
        /// separator from the language info, and both '\0' leaves both unset. If the code has no
        /// language info, nothing is filled.
        /// </summary>
        private void SaveDecisionTreeToField(Field field)
        {
            _fieldCreator.SaveDecisionTreeToField(field);

            // Set default thousands and decimal delimiters - save as standard runtime values - null counts as default
            LanguageField lf = (LanguageField)field;
            if (lf.LanguageCode != string.Empty)
            {
                if (lf.ThousandsSeparator != default(char) || lf.DecimalSeparator != default(char))
                {
                    if (lf.ThousandsSeparator != lf.DecimalSeparator)
                    {
                        LangInfo info = Lang.GetLangInfo(Lang.GetLanguage(lf.LanguageCode.Trim()));
                        if (lf.ThousandsSeparator == default(char) && info != null)
                        {
                            lf.ThousandsSeparator = info._thousandsSep;
                        }

                        if (lf.DecimalSeparator == default(char) && info != null)
                        {
                            lf.DecimalSeparator = info._decimalPoint;
                        }
                    }
                }
            }
        }
    }
}

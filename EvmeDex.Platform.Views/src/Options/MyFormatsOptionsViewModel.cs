using System;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Model being used by the MyFormatsOptionsView.
    /// </summary>
    public sealed class MyFormatsOptionsViewModel: OptionsPageViewModelBase
    {
        #region fields

        private IOptionsModel _iOptionsModel;
        LangInfo _langInfo;
        
        #endregion

        #region construction

        /// <summary>
        /// Initializes a new instance of the MyFormatsOptionsViewModel class.
        /// </summary>
        ///<param name="optionsModel">Option model to use with options.</param>
        ///<param name="langInfo">Language to be used for validation.</param> 
        public MyFormatsOptionsViewModel(IOptionsModel optionsModel, LangInfo langInfo) {
            // The options model is stored but is never read in this class; the edits are saved
            // through FormatInfo instead.
            if (optionsModel == null)
                throw new ArgumentNullException(nameof(optionsModel));

            _iOptionsModel = optionsModel;
            _langInfo = Language.Lang.EnsureValid(langInfo);

            //Create formats for each type
            TextFormatEditorViewModel = new FormatEditorViewModel(FormatKind.Text, _langInfo);
            NumberFormatEditorViewModel = new FormatEditorViewModel(FormatKind.Number, _langInfo);
            DateFormatEditorViewModel = new FormatEditorViewModel(FormatKind.Date, _langInfo);
            TrueFalseFormatEditorViewModel = new FormatEditorViewModel(FormatKind.TrueFalse, _langInfo);
            ListFormatEditorViewModel = new FormatEditorViewModel(FormatKind.List, _langInfo);
            InputMaskEditorViewModel = new InputMaskEditorViewModel();
            
        }

        #endregion

        public FormatEditorViewModel TextFormatEditorViewModel { get; }

        public FormatEditorViewModel NumberFormatEditorViewModel { get; }

        public FormatEditorViewModel DateFormatEditorViewModel { get; }

        public FormatEditorViewModel TrueFalseFormatEditorViewModel { get; }

        public FormatEditorViewModel ListFormatEditorViewModel { get; }

        /// <summary>
        /// The input mask editor takes no language, so LangInfo changes are not passed to it.
        /// </summary>
        public InputMaskEditorViewModel InputMaskEditorViewModel { get; }
        #region IOptionsPageViewModel methods

        public override OptionsPage Type => OptionsPage.MyFormats;

        /// <summary>
        /// Indictates if the options changes can be saved.
        /// </summary>
        /// <returns>A value that indicates if the option changes can be saved.</returns>
        public override bool CanSaveChanges()
        {
            // HasErrors comes from the base class; the child editors do not feed into it.
            return !HasErrors;
        }

        /// <summary>
        /// Saves the  option changes to the option model.
        /// </summary>
        public override void SaveChanges()
        {
            // Each editor saves its own list; input masks are saved last.
            if (!HasErrors)
            {
                TextFormatEditorViewModel.SaveChanges();
                NumberFormatEditorViewModel.SaveChanges();
                DateFormatEditorViewModel.SaveChanges();
                TrueFalseFormatEditorViewModel.SaveChanges();
                ListFormatEditorViewModel.SaveChanges();
                InputMaskEditorViewModel.SaveChanges();
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Locale being used to validate formats.
        /// </summary>
        public LangInfo LangInfo
        {
            get { return _langInfo; }
            set
            {
                var formattingLang = Language.Lang.EnsureValid(value);
                // The check compares references, so a language that is already valid and the same
                // object causes no work.
                if (!ReferenceEquals(_langInfo, formattingLang))
                {
                    _langInfo = formattingLang;
                    TextFormatEditorViewModel.LangInfo = formattingLang;
                    NumberFormatEditorViewModel.LangInfo = formattingLang;
                    DateFormatEditorViewModel.LangInfo = formattingLang;
                    TrueFalseFormatEditorViewModel.LangInfo = formattingLang;
                    ListFormatEditorViewModel.LangInfo = formattingLang;
                    RaisePropertyChanged("LangInfo");
                }
            }
        }

        #endregion
    }
}

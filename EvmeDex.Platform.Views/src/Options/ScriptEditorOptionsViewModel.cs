/*
 * Edits the script editor font, which the options store keeps as "name:size" under
 * "Development"/"Script Font" with "Consolas:10" as the fallback. The constructor parses that
 * string into FontName and FontSize and registers a rule that keeps the size between the editor's
 * minimum and maximum. SaveChanges writes the pair back only while the validator reports no
 * errors, and CanSaveChanges uses the same test.
 */
using System;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using MvvmValidation;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Model being used by the ScriptEditorOptionsView.
    /// </summary>
    internal class ScriptEditorOptionsViewModel : OptionsPageViewModelBase
    {
        #region fields

        private IOptionsModel _iOptionsModel;
        private string _fontName;
        private uint _fontSize;

        #endregion

        #region construction

        /// <summary>
        /// Initializes a new instance of the ScriptEditorOptionsViewModel class.
        /// </summary>
        ///<param name="optionsModel">Option model to use with options.</param>
        public ScriptEditorOptionsViewModel(IOptionsModel optionsModel)
        {
            // A null options model throws before anything is read.
            _iOptionsModel = optionsModel ?? throw new ArgumentNullException(nameof(optionsModel));

            string name;
            int size;

            ScriptEditContext.ParseScriptEditorFontString(_iOptionsModel.GetRegString("Development", "Script Font", "Consolas:10"), out name, out size);
            FontName = name;
            // The int-to-uint cast wraps negatives: a parsed size of -1 becomes 4294967295, which
            // then fails the maximum check.
            FontSize = (uint)size;

            // The rule is added after the loaded values are assigned, so it takes part only in
            // validations run after construction.
            Validator.AddRule(nameof(FontSize), DoFontSizeValidation);
        }

        #endregion

        #region properties

        public string FontName{
            get { return _fontName; }
            set {
                if(_fontName != value) {
                    _fontName = value;
                    RaisePropertyChanged(nameof(FontName));
                }
            }
        }

        public uint FontSize {
            get { return _fontSize; }
            set {
                if(_fontSize != value) {
                    _fontSize = value;
                    // Validation runs before the change notification, so bindings see the updated
                    // error state together with the new value.
                    this.Validator.Validate(nameof(FontSize));
                    RaisePropertyChanged(nameof(FontSize));
                }
            }
        }

        /// <summary>
        /// Exposed so the view can bind the limits; the validation rule also reads them.
        /// </summary>
        public uint MinFontSize {
            get { return (uint)HDScriptEditor.MinFontSize; }
        }
        public uint MaxFontSize {
            get { return (uint)HDScriptEditor.MaxFontSize; }
        }

        #endregion

        #region IOptionsPageViewModel methods

        public override OptionsPage Type => OptionsPage.ScriptEditor;

        /// <summary>
        /// Indictates if the options changes can be saved.
        /// </summary>
        /// <returns>A value that indicates if the option changes can be saved.</returns>
        public override bool CanSaveChanges()
        {
            return !HasErrors;
        }

        /// <summary>
        /// Saves the  option changes to the option model.
        /// </summary>
        public override void SaveChanges()
        {
            if(!HasErrors) {
                // The name is trimmed and joined to the size with a colon, for example " Consolas
                // " and 12 become "Consolas:12", the same shape the constructor parses.
                _iOptionsModel.WriteRegString("Development", "Script Font", FontName.Trim() + ":" + FontSize.ToString());
            }
        }
        #endregion

        #region private methods

        private RuleResult DoFontSizeValidation()
        {
            // The minimum is checked first; the message includes the limit that was broken.
            if(FontSize < MinFontSize)
                return RuleResult.Invalid(String.Format("The font size must be at least {0} pts.", MinFontSize));
            if(FontSize > MaxFontSize)
                return RuleResult.Invalid(String.Format("The font size can not be more than {0} pts.", MaxFontSize));
            return RuleResult.Valid();
        }

        #endregion
    }
}

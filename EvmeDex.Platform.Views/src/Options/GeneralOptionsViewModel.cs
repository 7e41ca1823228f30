/*
 * Backs the General options page. The constructor loads three settings through IOptionsModel and
 * gathers suppressed-warning entries from two registry keys. The properties hold edits in memory
 * and raise change notices. SaveChanges writes the three settings back under the same section and
 * value names, and has each SuppressedWarning write itself. Nothing is written until SaveChanges
 * runs, and it writes nothing while HasErrors is true. The supported-language list is built once
 * per process and shared by every instance.
 */
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.LocalResources;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EvmeDex.Platform.Views.Options
{
    public class GeneralOptionsViewModel : OptionsPageViewModelBase
    {
        /// <summary>
        /// Built once by the static initializer: each supported language is mapped to its ID
        /// through Lang.GetLangID and sorted, and the immutable list means no instance can alter
        /// the shared sequence.
        /// </summary>
        private static readonly IEnumerable<string> _supportedLanguages = System.Collections.Immutable.ImmutableList<string>.Empty.AddRange(Lang.GetSupportedLanguages()
            .Select(l => Lang.GetLangID(l)).OrderBy(l => l));

        private IOptionsModel _iOptionsModel;

        public GeneralOptionsViewModel(IOptionsModel optionsModel)
        {
            // A null model is rejected at once, because every read here and every write in
            // SaveChanges goes through it.
            if (optionsModel == null)
                throw new ArgumentNullException(nameof(optionsModel));

            // The collection must exist before GetSuppressedWarnings runs, since AddWarningtoList
            // adds to it.
            SuppressedWarnings = new ObservableCollection<SuppressedWarning>();

            _iOptionsModel = optionsModel;

            //Workspace
            _showDevSrvTrayNotices = _iOptionsModel.GetRegBool("Window", "Show Workspace Services Notifications", true /*defaultValue*/);

            // With a null default, NewTemplateLocale stays null when nothing is stored;
            // DefaultNewTemplateLocale supplies a locale separately.
            this._defaultNewTemplateLocale = _iOptionsModel.GetRegString("Defaults", "New Template Locale", null /*defaultValue*/);

            this._enableMultipleChoiceConversion = _iOptionsModel.GetRegBool("Development", "Multiple Choice Conversion", false /*defaultValue*/);

            //Suppressed 
            GetSuppressedWarnings();
        }

        public ObservableCollection<SuppressedWarning> SuppressedWarnings { get; set; }
        /// <summary>
        /// Derived on each read from SuppressedWarnings.Count; it has no setter and raises no
        /// change notice of its own.
        /// </summary>
        public bool SuppressedWarningsVisible
        {
            get
            {
                return SuppressedWarnings.Count > 0;
            }
        }

        /// <summary>
        /// Reads two keys in order: first the Suppressed Warnings key, then the key at
        /// ShlwapiDLLRegPath under the user registry root. It skips either key when it is absent
        /// and appends the values of each key it finds.
        /// </summary>
        private void GetSuppressedWarnings()
        {
            RegistryKey authorSuppressedWarningsKey = Util.GetSuppressedWarningRegistryKey("Suppressed Warnings");
            if (authorSuppressedWarningsKey != null)
            {
                AddWarningtoList(authorSuppressedWarningsKey);
            }

            RegistryKey shlwapiDLLKey = Util.GetRegistryUserType().OpenSubKey(OptionsViewResources.ShlwapiDLLRegPath);
            if (shlwapiDLLKey != null)
            {
                AddWarningtoList(shlwapiDLLKey);
            }

            // One notice after both keys are read lets bindings pick up the filled collection.
            RaisePropertyChanged("SuppressedWarnings");
        }

        /// <summary>
        /// Turns each value name of the key into one SuppressedWarning. Two known names get a
        /// localized description, and any other name is shown as it stands. The checked flag is
        /// true only when the stored value's text is exactly "true" or "NO", so "True" or "no"
        /// count as false.
        /// </summary>
        private void AddWarningtoList(RegistryKey regKey)
        {
            foreach (string warningVal in regKey.GetValueNames())
            {
                string warningDescription = String.Empty;
                bool containsIgnoreTrue = true;

                if (warningVal == "SelectVar Do Not Warn Deleting Row")
                {
                    warningDescription = OptionsViewResources.DontWarnDeleteHiddenRowSV;
                }
                else if (warningVal == OptionsViewResources.UpdateFieldAppearnaceImport11RegKey)
                {
                    warningDescription = OptionsViewResources.DontWarnUpdateFieldAppearancesImport11;
                    // Only this entry is built with the first flag false; every other name passes
                    // true.
                    containsIgnoreTrue = false;
                }
                else
                {
                    warningDescription = warningVal;
                }

                SuppressedWarnings.Add(new SuppressedWarning(containsIgnoreTrue, warningVal, warningDescription, regKey.GetValue(warningVal).ToString() == "true" || regKey.GetValue(warningVal).ToString() == "NO"));
            }
        }

        private bool _showDevSrvTrayNotices;
        public bool ShowDevSrvTrayNotices
        {
            get
            {
                return _showDevSrvTrayNotices;
            }
            set
            {
                if (this._showDevSrvTrayNotices != value)
                {
                    this._showDevSrvTrayNotices = value;
                    this.RaisePropertyChanged(nameof(ShowDevSrvTrayNotices));
                }
            }
        }


        private string _defaultNewTemplateLocale;
        public string NewTemplateLocale
        {
            get
            {
                return this._defaultNewTemplateLocale;
            }
            set
            {
                if (this._defaultNewTemplateLocale != value)
                {
                    this._defaultNewTemplateLocale = value;
                    this.RaisePropertyChanged(nameof(NewTemplateLocale));
                }
            }
        }

        public string DefaultNewTemplateLocale
        {
            get
            {
                // Falls back to "en-US" when the system call returns null; this value is never
                // stored, only offered next to NewTemplateLocale.
                return NLS.GetUserDefaultLocaleName() ?? "en-US";
            }
        }

        private bool _enableMultipleChoiceConversion;
        public bool EnableMultipleChoiceConversion
        {
            get
            {
                return _enableMultipleChoiceConversion;
            }
            set
            {
                if (_enableMultipleChoiceConversion != value)
                {
                    _enableMultipleChoiceConversion = value;
                    this.RaisePropertyChanged("EnableMultipleChoiceConversion");
                }
            }
        }


        public IEnumerable<string> SupportedLanguages
        {
            get { return _supportedLanguages; }
        }

        //Methods
        public override OptionsPage Type
        {
            get { return OptionsPage.General; }
        }

        /// <summary>
        /// Only the base class's error state decides, since this class adds no validation rules.
        /// </summary>
        public override bool CanSaveChanges()
        {
            return !this.HasErrors;
        }

        /// <summary>
        /// Uses the same sections and names the constructor reads, so the next instance loads what
        /// was saved here.
        /// </summary>
        public override void SaveChanges()
        {
            if (!this.HasErrors)
            {
                _iOptionsModel.WriteRegBool("Window", "Show Workspace Services Notifications", this.ShowDevSrvTrayNotices);
                _iOptionsModel.WriteRegString("Defaults", "New Template Locale", this.NewTemplateLocale);
                _iOptionsModel.WriteRegBool("Development", "Multiple Choice Conversion", this.EnableMultipleChoiceConversion);

                // Suppressed Warnings
                foreach (var suppressedWarning in SuppressedWarnings)
                {
                    // Each SuppressedWarning persists its own state.
                    suppressedWarning.WriteToReg();
                }
            }
        }
    }
}

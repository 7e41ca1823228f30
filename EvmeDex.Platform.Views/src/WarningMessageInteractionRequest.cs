using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using System;

namespace EvmeDex.Platform.Views
{
    /// <summary>
    ///  An interaction request for a dialog that presents a warning for a plugin to the user
    /// </summary>
    public class WarningMessageInteractionRequest : RequestContextBase
    {
        private string _message;
        private string _sectionName;
        private string _valueName;
        private bool _dontWarnAgain;

        /// <summary>
        /// Constructs a new instance of <see cref="WarningMessageInteractionRequest"/> with the specified details
        /// </summary>
        /// <param name="message">The message to display in the warning dialog</param>
        /// <param name="sectionName">The key in the registry where the value is stored</param>
        /// <param name="dontAskAgainValueName">The name of the value this request will write when the user instructs the system not to ask again</param>
        public WarningMessageInteractionRequest(string message, string sectionName, string dontAskAgainValueName)
        {
            _message = message;
            _valueName = dontAskAgainValueName;
            _sectionName = sectionName;
            // The stored text is compared case-insensitively, so "True" or "TRUE" counts; any
            // other text means false.
            _dontWarnAgain = (Util.GetHDRegString(_sectionName, _valueName).ToLower() == "true");
        }
        /// <summary>
        /// Gets the logic title for the request
        /// </summary>
        public override string Title
        {
            get { return "TODO"; }
        }

        /// <summary>
        /// Gets or sets whether the user wants the dialog hidden on subsequent runs
        /// </summary>
        public bool DontWarnAgain
        {
            get
            {
                return _dontWarnAgain;
            }
            set
            { 
                if(value != _dontWarnAgain)
                {
                    _dontWarnAgain = value;
                    // Each change is written to the registry at once, so callers that must undo a
                    // cancelled change need GetDontWarnAgain.
                    Util.WriteHDRegString(_sectionName, _valueName, (_dontWarnAgain) ? "true" : "false");
                }
            }
        }
        /// <summary>
        /// Saves the value retrieved in the DontWarnAgain property back to the registry
        /// </summary>
        public void SaveDontWarnAgain()
        {
            Util.WriteHDRegString(_sectionName, _valueName, (_dontWarnAgain) ? "true" : "false");
        }

        /// <summary>
        /// Fetches the user's don't warn me again setting (primarily used to reset the property to its original registry value when the user cancels the session so cancel operations are not persisted
        /// </summary>
        public void GetDontWarnAgain()
        {
            // Reloads the stored value directly into the field, with no write back and no change
            // notification.
            _dontWarnAgain = (Util.GetHDRegString(_sectionName, _valueName).ToLower() == "true");
        }

        /// <summary>
        /// Gets the message text to be displayed in the dialog
        /// </summary>
        public string MessageText
        {
            get
            {
                return _message;
            }
        }
    }
}

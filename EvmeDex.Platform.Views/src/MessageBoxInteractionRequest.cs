/*
 * Request context for a message-box dialog, carrying the message, button and image choices, the
 * user's result and a "don't warn again" flag. The constructor reads that flag through
 * Util.GetHDRegString from the "Suppressed Warnings" section under the given name. WriteToReg
 * stores the flag back under the same name as "true" or "false". The buttons default to
 * YesNoCancel.
 */
using System.Windows;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views {
    public class MessageBoxInteractionRequest : RequestContextBase {
        private string _message;

        private bool _dontWarnAgain;

        private string _regName;

        /// <summary>
        /// Stays MessageBoxResult.None, the enum's zero value, until a view model assigns it.
        /// </summary>
        private MessageBoxResult _result;

        private MessageBoxButton _buttonType;
        /// <summary>
        /// Defaults to MessageBoxImage.None unless a caller sets it.
        /// </summary>
        private MessageBoxImage _imageType;

        public MessageBoxInteractionRequest(string title, string message, string regName) {
            // Only the exact text "true" counts as suppressed; a missing value or any other text
            // leaves the flag false.
            var suppressed = (Util.GetHDRegString("Suppressed Warnings", regName, null) == "true");
            Title = title;
            _buttonType = MessageBoxButton.YesNoCancel;
            _message = message;
            _regName = regName;
            _dontWarnAgain = suppressed;
        }

        /// <summary>
        /// A get-only override, so Title can be assigned only inside the constructor.
        /// </summary>
        public override string Title {
            get;
        }

        public bool DontWarnAgain {
            get {
                return _dontWarnAgain;
            }
            set {
                // No change notification is raised here; the dialog's view model raises its own.
                if (value != _dontWarnAgain) {
                    _dontWarnAgain = value;
                }
            }
        }

        public string MessageText {
            get {
                return _message;
            }
        }

        public MessageBoxResult Result {
            get {
                return _result;
            }
            set {
                _result = value;
            }
        }

        public MessageBoxButton ButtonType {
            get {
                return _buttonType;
            }
            set {
                _buttonType = value;
            }
        }
        public MessageBoxImage ImageType {
            get {
                return _imageType;
            }
            set {
                _imageType = value;
            }
        }

        public void WriteToReg() {
            // Written whatever the flag's value, so unticking the box stores "false" over an
            // earlier "true".
            Util.WriteHDRegString("Suppressed Warnings", _regName, (_dontWarnAgain) ? "true" : "false");
        }
    }
}

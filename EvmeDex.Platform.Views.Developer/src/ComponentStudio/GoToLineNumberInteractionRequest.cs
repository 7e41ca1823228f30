/*
 * Holds the state of a go-to prompt that picks either a line number or a character position,
 * capping Number at the limit for the current mode. Changing the mode or either limit rechecks
 * that cap and notifies listeners.
 */
using System;
using System.ComponentModel;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
    public class GoToLineNumberInteractionRequest : RequestContextBase, INotifyPropertyChanged {
        private bool _line;
        private int _maxLines;
        private int _maxChars;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The IsLineNumber assignment already runs the cap check; with both limits still zero,
        /// Maximum is 1, so Number stays 1.
        /// </summary>
        public GoToLineNumberInteractionRequest(string title) {
            Title = title;
            Number = 1; // default to starting on the first line
            IsLineNumber = true; // default to allowing a line number to be chosen
        }

        public override string Title { get; }

        public bool IsLineNumber {
            get { return _line; }
            set {
                _line = value;
                EnforceConstraints();
            }
        }

        public int Number { get; set; }

        public int MaxLines {
            get { return _maxLines; }
            set {
                _maxLines = value;
                EnforceConstraints();
            }
        }

        public int MaxChars {
            get { return _maxChars; }
            set {
                _maxChars = value;
                EnforceConstraints();
            }
        }

        /// <summary>
        /// Never below 1: character mode with MaxChars 0 gives 1, line mode with MaxLines 250 gives
        /// 250.
        /// </summary>
        public int Maximum {
            get { return Math.Max(1, IsLineNumber ? MaxLines : MaxChars); }
        }

        private void RaisePropertyChanged(string name) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Only an upper bound is applied; Number 40 with Maximum 25 becomes 25 and is announced.
        /// </summary>
        private void EnforceConstraints() {
            RaisePropertyChanged("Maximum");
            if (Number > Maximum) {
                Number = Maximum;
                RaisePropertyChanged("Number");
            }
        }
    }
}

/*
 * A rich text box that blocks its formatting commands and wraps its document to the control's
 * width. After initialization, a preview CanExecute handler rejects every command in a fixed set
 * of alignment, font-size, bold/italic/underline, list and sub/superscript commands. Each arrange
 * pass sets the document's page width to the arranged width minus the horizontal padding. Dispose
 * removes the handler.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace EvmeDex.Platform.Controls {
    public class HDRichTextBox : RichTextBox, IDisposable {
        /// <summary>
        /// The formatting commands the preview handler reports as not executable.
        /// </summary>
        private static readonly HashSet<RoutedUICommand> disabledEditingCommands = new HashSet<RoutedUICommand> {
            EditingCommands.AlignCenter,
            EditingCommands.AlignJustify,
            EditingCommands.AlignLeft,
            EditingCommands.AlignRight,
            EditingCommands.DecreaseFontSize,
            EditingCommands.IncreaseFontSize,
            EditingCommands.ToggleBold,
            EditingCommands.ToggleBullets,
            EditingCommands.ToggleItalic,
            EditingCommands.ToggleNumbering,
            EditingCommands.ToggleSubscript,
            EditingCommands.ToggleSuperscript,
            EditingCommands.ToggleUnderline
        };
        private bool _disposed;

        #region Methods

        protected override Size ArrangeOverride(Size arrangeBounds) {
            var result = base.ArrangeOverride(arrangeBounds);
            // Clamped at zero. For example, a width of 10 with padding 8 and 8 gives 0, not -6.
            double paddingWidth = Math.Max(0, arrangeBounds.Width - (Padding.Left + Padding.Right));

            Document.PageWidth = paddingWidth;
            return result;
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);

            CommandManager.AddPreviewCanExecuteHandler(this, OnCanExecuteRoutedEvent);
        }

        private void OnCanExecuteRoutedEvent(object sender, CanExecuteRoutedEventArgs e) {
            // Commands that are not a RoutedUICommand, or are not in the set, pass through
            // untouched.
            if (!(e.Command is RoutedUICommand command && disabledEditingCommands.Contains(command))) {
                return;
            };
            e.CanExecute = false;
            // Marking the event handled stops later handlers from re-enabling the command.
            e.Handled = true;
        }

        #region Dispose-related

        public void Dispose() {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing) {
            if (_disposed) {
                return;
            }
            // The finalizer passes false, so on that path only the flag is set and the handler is
            // not removed.
            if (disposing) {
                CommandManager.RemovePreviewCanExecuteHandler(this, OnCanExecuteRoutedEvent);
            }

            _disposed = true;
        }

        ~HDRichTextBox() {
            Dispose(disposing: false);
        }

        #endregion Dispose-related
        #endregion Methods
    }
}

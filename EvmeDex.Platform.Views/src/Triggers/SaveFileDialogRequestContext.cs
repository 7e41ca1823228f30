/*
 * Holds a save-file dialog's title, settings and results for both the requester and the code
 * showing the dialog. Because the object is shared, values set by the handler, such as FileName or
 * DialogResult, are visible to the requester. Beyond the usual file settings, it also offers
 * OverwritePrompt.
 */
using EvmeDex.Platform.Views.Common;
using System;
using Prism.Interactivity.InteractionRequest;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// Provides additional context when performing a <see cref="Prism.Interactivity.InteractionRequest.InteractionRequest{T}"/>,
    /// or when showing a modal <see cref="Prism.Services.Dialogs.IDialogWindow"/> via an <see cref="Prism.Services.Dialogs.IDialogService"/>.
    /// </summary>
    public class SaveFileDialogRequestContext : RequestContextBase
    {
        public SaveFileDialogRequestContext(string title)
        {
            // Null throws ArgumentNullException and empty throws ArgumentException; whitespace is
            // accepted.
            if (title == null)
                throw new ArgumentNullException(nameof(title));
            if (String.IsNullOrEmpty(title))
                throw new ArgumentException("Cannot be an empty string.", nameof(title));

            Title = title;
        }

        public override string Title { get; }

        public bool AddExtension { get; set; }
        public bool CheckFileExists { get; set; }
        public bool CheckPathExists { get; set; }
        public string DefaultExt { get; set; }
        public bool DereferenceLinks { get; set; }
        public string FileName { get; set; }
        public string[] FileNames { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public string InitialDirectory { get; set; }
        public bool OverwritePrompt { get; set; }
        public bool ValidateNames { get; set; }
        /// <summary>
        /// Writable so the code that shows the dialog can report the outcome back to the requester.
        /// </summary>
        public bool DialogResult { get; set; }
    }
}

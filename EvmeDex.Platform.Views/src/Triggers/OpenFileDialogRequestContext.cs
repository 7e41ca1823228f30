/*
 * Carries an open-file dialog's title, its settings and its results between the code that requests
 * the dialog and the code that shows it. Because both sides share this object, values written
 * here, such as FileName, FileNames and DialogResult, can be read back by the requester.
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
    public class OpenFileDialogRequestContext : RequestContextBase
    {
        public OpenFileDialogRequestContext(string title)
        {
            // A null title throws ArgumentNullException and an empty one throws ArgumentException;
            // a title of only whitespace is accepted.
            if (title == null)
                throw new ArgumentNullException(nameof(title));
            if (String.IsNullOrEmpty(title))
                throw new ArgumentException("Cannot be an empty string.", nameof(title));

            Title = title;
        }

        /// <summary>
        /// Read-only after construction; only the constructor sets it.
        /// </summary>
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
        public bool ValidateNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowReadOnly { get; set; }
        /// <summary>
        /// Settable like the other members, so the code that shows the dialog can record the
        /// outcome here.
        /// </summary>
        public bool DialogResult { get; set; }
        public bool IsFolderSelect { get; set; }
        public Func<string, string> FolderValidator { get; set; } 
    }
}

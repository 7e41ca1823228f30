using System.Windows;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// Creates Message box contents, and captures the selected response
    /// </summary>
    public class MessageBoxRequestContext : RequestContextBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="text">The message box text.</param>
        public MessageBoxRequestContext(string text) : this(text, "EvmeDex") { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="text">The message box text.</param>
        /// <param name="caption">The message box caption.</param>
        public MessageBoxRequestContext(string text, string caption)
        {
            // Defaults to a single OK button with no icon; Result stays at its default until a
            // handler sets it.
            this.Text = text;
            this.Caption = caption;
            this.Button = MessageBoxButton.OK;
            this.Image = MessageBoxImage.None;
            this.DefaultResult = MessageBoxResult.OK;
            this.Options = MessageBoxOptions.None;
        }

        /// <summary>
        /// Gets the message box text.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Gets the message box caption.
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// Gets or sets the message box button configuration.
        /// </summary>
        public MessageBoxButton Button { get; set; }

        /// <summary>
        /// Gets or sets the message box image.
        /// </summary>
        public MessageBoxImage Image { get; set; }

        /// <summary>
        /// Gets or sets the default result (SelectedItem) for this message box.
        /// </summary>
        public MessageBoxResult DefaultResult { get; set; }

        /// <summary>
        /// Gets or sets the message box options.
        /// </summary>
        public MessageBoxOptions Options { get; set; }

        /// <summary>
        /// Gets or sets the message box result.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// Gets the logical title for the request.
        /// </summary>
        public override string Title
        {
            get { return "TODO"; }
        }
    }
}

namespace EvmeDex.Platform.Views.Developer
{
    using EvmeDex.Platform;
    using System;
    using System.Windows.Controls;

    /// <summary>
    /// A <see cref="ThrottledPropertyViewModel{TValue, TEventArg}">ViewModel</see> for binding to <see cref="TextBox"/>
    /// </summary>
    public class TextBoxThrottledPropertyViewModel : ThrottledPropertyViewModel<string, TextChangedEventArgs>
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBoxThrottledPropertyViewModel" /> class.
        /// </summary>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="propertySetter">The property setter.</param>
        /// <param name="schedulerProvider">The scheduler provider.</param>
        /// <param name="throttleMilliseconds">The throttle milliseconds.</param>
        public TextBoxThrottledPropertyViewModel(string initialValue, Action<string> propertySetter, ISchedulerProvider schedulerProvider, int throttleMilliseconds = 500)
            : base(initialValue, propertySetter, schedulerProvider, throttleMilliseconds) { }

        /// <summary>
        /// Extracts the value from the event arg, allowing consumers to determine which property to be watching.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="InvalidOperationException">TextBoxThrottledPropertyViewModel can only be bound to a TextBox.</exception>
        protected override string ExtractValue(TextChangedEventArgs eventArgs)
        {
            // OriginalSource is used rather than sender, so the value comes from the control that
            // raised TextChanged even when the event bubbled up through other elements.
            TextBox textBox = eventArgs.OriginalSource as TextBox;

            // Any other source is treated as a wiring error; the exception surfaces inside the
            // command on the UI thread, not in the throttled pipeline.
            if (textBox == null)
            {
                throw new InvalidOperationException("TextBoxThrottledPropertyViewModel can only be bound to a TextBox.");
            }

            // The whole current text is pushed each time, so only the last value in a typing burst
            // reaches the setter.
            return textBox.Text;
        }

    }
}

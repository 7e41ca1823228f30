using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common
{
    /// <summary>
    /// A simple multiple choice style to be displayed in a picker control.
    /// </summary>
    public class MultipleChoiceStyleItem
    {
        /// <summary>
        /// The category gives the grouping this style is shown under in the picker.
        /// </summary>
        public MultipleChoiceStyleItem(MultipleChoiceStyle style, string category)
        {
            Style = style;
            Category = category;
        }

        public MultipleChoiceStyle Style { get; set; }

        public string Category { get; set; }

    }
}

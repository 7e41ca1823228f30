/*
 * Holds a drag adorner, the element it came from, and fixed offsets for positioning it.
 */
using System.Windows;

namespace EvmeDex.Platform.Controls
{
    public class HDScriptDragAdornerInfo
    {
        public const int AdornerVerticalOffset = 30;
        public const double HorizontalOffset = 15;

        public DragAdorner AdornedElement { get; set; }
        public UIElement AdornerSource { get; set; }
    }
}

/*
 * A Grid that marks a focus region in the visual tree.
 */
using EvmeDex.Platform.Views.Common;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class TemplatableTextFocusScope : Grid
    {
        public static bool OutsideTemplatableTextFocusScope(object location)
        {
            // A location that is not a DependencyObject becomes null before the ancestor check.
            return !VisualTreeUtil.IsElementChildOfParentType(location as System.Windows.DependencyObject, typeof(TemplatableTextFocusScope));
        }
    }
}

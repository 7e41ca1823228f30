/*
 * Extends the Xceed BusyIndicator with a SpinnerStyle dependency property, typed Style, that has
 * no default value and no change callback, so templates and bindings can target it.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace EvmeDex.Platform.Views
{
    public class SpinnerBusyIndicator : BusyIndicator
    {
        
        public Style SpinnerStyle
        {
            get { return (Style)GetValue(SpinnerStyleProperty); }
            set { SetValue(SpinnerStyleProperty, value); }
        }

        public static readonly DependencyProperty SpinnerStyleProperty =
            DependencyProperty.Register("SpinnerStyle", typeof(Style), typeof(SpinnerBusyIndicator), new PropertyMetadata());
    }
}

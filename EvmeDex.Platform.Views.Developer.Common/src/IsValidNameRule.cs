/*
 * A WPF ValidationRule whose Validate builds a failed result with a fixed message, without reading
 * the value or culture.
 */
using System.Globalization;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class IsValidNameRule : ValidationRule
    {
        public IsValidNameRule() { }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return new ValidationResult(false, "This is not a valid name");
        }
    }
}

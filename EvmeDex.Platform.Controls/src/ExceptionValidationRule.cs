using System.Globalization;
using System.Windows.Controls;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// The validation rule the developer views put on bindings whose source may throw
	/// (<c>&lt;controls:ExceptionValidationRule ValidatesOnExceptions="True" /&gt;</c>). WPF's own
	/// <see cref="System.Windows.Controls.ExceptionValidationRule"/> is sealed; as with it, the value itself
	/// is always accepted, and exceptions thrown by the source are reported through the binding.
	/// </summary>
	public class ExceptionValidationRule : ValidationRule
	{
		public bool ValidatesOnExceptions { get; set; }

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			return ValidationResult.ValidResult;
		}
	}
}

namespace EvmeDex.Platform.Views.Common.Converters {
	using System.Resources;
	using System.Windows;

	using EvmeDex.Platform.Components;

	/// <summary>
	/// Converts an enum value to a display string.
	/// </summary>
	public class EnumToStringConverter : EnumToStringConverterBase {
		/// <summary>
		/// Looks up labels in the ComponentsViewResources set.
		/// </summary>
		public EnumToStringConverter() : base("ComponentsViewResources") {}
	}
}

namespace EvmeDex.Platform.Views.Common.Converters {
	/// <summary>
	/// Converts an enum value to a display string.
	/// </summary>
	public class EnumToViewsResourcesStringConverter : EnumToStringConverterBase {
		/// <summary>
		/// Same lookup as EnumToStringConverter, but against the ViewsResources set.
		/// </summary>
		public EnumToViewsResourcesStringConverter() : base("ViewsResources") { }
	}
}

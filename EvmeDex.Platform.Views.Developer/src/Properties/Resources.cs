/*
 * Gives typed access to this assembly's localized strings. Each property asks one shared
 * ResourceManager for its string under the culture held in Culture. A null Culture makes the
 * manager use the current UI culture.
 */
namespace EvmeDex.Platform.Views.Developer.Properties
{
	/// <summary>
	/// Strings of EvmeDex.Platform.Views.Developer, read from Properties/Resources.resx.
	/// </summary>
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// The manager is built on first use and then reused by every string property
				// below.
				if (resourceMan == null)
					resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Views.Developer.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static global::System.Globalization.CultureInfo Culture { get; set; }

		internal static string AssemblyWindowTranslationError => ResourceManager.GetString("AssemblyWindowTranslationError", Culture);
		internal static string AssemblyWindowParserError => ResourceManager.GetString("AssemblyWindowParserError", Culture);
		internal static string AssemblyWindowUnknownError => ResourceManager.GetString("AssemblyWindowUnknownError", Culture);
		internal static string ComponentFileSaveError => ResourceManager.GetString("ComponentFileSaveError", Culture);
	}
}

/*
 * Exposes the localized strings of the template view models as static properties. Each one looks
 * up a literal key through one ResourceManager, which is created on first use and then shared. The
 * static Culture property picks the language for all of them; when it is null, the current UI
 * culture is used at each read. A missing key yields null, and a wrong base name throws at the
 * first lookup.
 */
namespace EvmeDex.Platform.Views.Developer.LocalResources
{
	/// <summary>
	/// Strings of the template view models (TemplateViewModelBase), read from TemplateViewModelBaseResources.resx.
	/// </summary>
	public class TemplateViewModelBaseResources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Views.Developer.LocalResources.TemplateViewModelBaseResources", typeof(TemplateViewModelBaseResources).Assembly);
				return resourceMan;
			}
		}

		/// <summary>
		/// Static: setting it changes the language of every later read from this class, in every
		/// view model that uses it.
		/// </summary>
		public static global::System.Globalization.CultureInfo Culture { get; set; }

		public static string AskToSave => ResourceManager.GetString("AskToSave", Culture);

		/// <summary>
		/// The key keeps the upper-case form of the property name. Because lookups are
		/// case-sensitive by default, it must match the .resx entry exactly, or the property
		/// returns null.
		/// </summary>
		public static string CONFIG_INVALID_POINTED_TO_CMP => ResourceManager.GetString("CONFIG_INVALID_POINTED_TO_CMP", Culture);

		public static string FailedToRead => ResourceManager.GetString("FailedToRead", Culture);

		public static string FailedToSave => ResourceManager.GetString("FailedToSave", Culture);

		public static string NotAComponentName => ResourceManager.GetString("NotAComponentName", Culture);

		public static string TemplateDependencyErrors => ResourceManager.GetString("TemplateDependencyErrors", Culture);

		public static string TemplateErrors => ResourceManager.GetString("TemplateErrors", Culture);

		public static string TranslationError => ResourceManager.GetString("TranslationError", Culture);
	}
}

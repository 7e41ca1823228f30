/*
 * Exposes the localized strings of the template properties dialog as static properties. Each one
 * looks up a literal key through a single ResourceManager, which is created on first use and kept
 * in a static field. Lookups use Culture, or the current UI culture when Culture is null, and fall
 * back through parent cultures to the neutral resources. Nothing is cached per string, so every
 * read looks the key up again.
 */
namespace EvmeDex.Platform.Views.Developer.LocalResources
{
	/// <summary>
	/// Strings of the template properties dialog and its additional files, read from TemplatePropertiesResources.resx.
	/// </summary>
	public class TemplatePropertiesResources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		/// <summary>
		/// The manager only reads resources when GetString is first called. A base name that
		/// matches no embedded resource therefore throws MissingManifestResourceException at the
		/// first string read, not here.
		/// </summary>
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Views.Developer.LocalResources.TemplatePropertiesResources", typeof(TemplatePropertiesResources).Assembly);
				return resourceMan;
			}
		}

		public static global::System.Globalization.CultureInfo Culture { get; set; }

		/// <summary>
		/// Returns null, rather than throwing, if the resource file was found but has no entry with
		/// this exact, case-sensitive key.
		/// </summary>
		public static string AskCreateComponentFile => ResourceManager.GetString("AskCreateComponentFile", Culture);

		public static string ComponentFileCreationFailed => ResourceManager.GetString("ComponentFileCreationFailed", Culture);

		public static string FileConflictWarning => ResourceManager.GetString("FileConflictWarning", Culture);

		public static string FileConflictWarning_Title => ResourceManager.GetString("FileConflictWarning_Title", Culture);

		public static string FileConflictsWithTemplateWarning => ResourceManager.GetString("FileConflictsWithTemplateWarning", Culture);

		public static string ImportTemplateFirstWarning => ResourceManager.GetString("ImportTemplateFirstWarning", Culture);

		public static string InvalidTemplateWarning => ResourceManager.GetString("InvalidTemplateWarning", Culture);

		/// <summary>
		/// Each warning key is independent, so a culture that translates only some of them serves
		/// the rest from the neutral resources.
		/// </summary>
		public static string ReadOnlyFileConflictWarning => ResourceManager.GetString("ReadOnlyFileConflictWarning", Culture);
	}
}

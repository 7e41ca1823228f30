/*
 * Exposes two localized strings of the template information view as static properties, each looked
 * up by a literal key through a ResourceManager that is created on first use and then shared.
 * Lookups use Culture, or the current UI culture when it is null.
 */
namespace EvmeDex.Platform.Views.Developer.LocalResources
{
	/// <summary>
	/// Strings of the template information view, read from TemplateInformationViewResources.resx.
	/// </summary>
	public class TemplateInformationViewResources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// Created once on first read and reused afterwards. The base name ties this class
				// to its own embedded resources, separate from the other resource classes in this
				// namespace.
				if (resourceMan == null)
					resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Views.Developer.LocalResources.TemplateInformationViewResources", typeof(TemplateInformationViewResources).Assembly);
				return resourceMan;
			}
		}

		/// <summary>
		/// Setting this affects only the two strings below, not the other resource classes.
		/// </summary>
		public static global::System.Globalization.CultureInfo Culture { get; set; }

		public static string AssembleDependencyToolTip => ResourceManager.GetString("AssembleDependencyToolTip", Culture);

		public static string InsertDependencyToolTip => ResourceManager.GetString("InsertDependencyToolTip", Culture);
	}
}

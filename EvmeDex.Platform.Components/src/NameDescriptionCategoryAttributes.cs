/*
 * Attributes that turn resource keys into localized text for property displays. The name and the
 * description are looked up each time they are read, but the category is looked up only once, when
 * the attribute is built.
 */
namespace EvmeDex.Platform.Components
{
	public class LocalizedDisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
	{
		public LocalizedDisplayNameAttribute(string displayNameKey) : base(displayNameKey)
		{
		}

		public override string DisplayName => Properties.Resources.ResourceManager.GetString(base.DisplayName);
	}

	public class LocalizedCategoryAttribute : System.ComponentModel.CategoryAttribute
	{
		/// <summary>
		/// The key is resolved before the base stores it, so the category text is fixed at
		/// construction.
		/// </summary>
		public LocalizedCategoryAttribute(string categoryKey) : base(Localize(categoryKey))
		{
		}

		private static string Localize(string value)
		{
			return Properties.Resources.ResourceManager.GetString(value);
		}
	}

	public class LocalizedDescriptionAttribute : System.ComponentModel.DescriptionAttribute
	{
		public LocalizedDescriptionAttribute(string descriptionKey) : base(descriptionKey)
		{
		}

		public override string Description => Properties.Resources.ResourceManager.GetString(base.Description);
	}
}

namespace EvmeDex.Platform.Views.Common
{
	/// <summary>
	/// A language a template can be shown in: its locale code, and whether the translation is partial.
	/// </summary>
	public class TemplateLanguageWrapper
	{
		public TemplateLanguageWrapper(string languageCode, bool partial)
		{
			LanguageCode = languageCode;
			Partial = partial;
		}

		public string LanguageCode { get; }

		public bool Partial { get; }
	}
}

using System;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// A template could not be translated.
	/// </summary>
	public class TemplateTranslationException : Exception
	{
		public TemplateTranslationException(string message) : base(message)
		{
		}

		public TemplateTranslationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Translating a template failed on an error in the template or while reading it.
	/// </summary>
	public class TemplateTranslationGeneralException : TemplateTranslationException
	{
		public TemplateTranslationGeneralException(string message) : base(message)
		{
		}

		public TemplateTranslationGeneralException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Translating a template failed because the document processing it needs could not start.
	/// </summary>
	public class TemplateTranslationFatalException : TemplateTranslationException
	{
		public TemplateTranslationFatalException(string message) : base(message)
		{
		}

		public TemplateTranslationFatalException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}

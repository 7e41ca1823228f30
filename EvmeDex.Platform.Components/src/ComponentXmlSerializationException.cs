using System;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Thrown when a component library cannot be read or written as XML.
	/// </summary>
	public class ComponentXmlSerializationException : Exception
	{
		public ComponentXmlSerializationException() { }
		public ComponentXmlSerializationException(string message) : base(message) { }
		public ComponentXmlSerializationException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>
	/// Thrown when a template configuration file cannot be read or written.
	/// </summary>
	public class TemplatePropertiesSerializationException : Exception
	{
		public TemplatePropertiesSerializationException() { }
		public TemplatePropertiesSerializationException(string message) : base(message) { }
		public TemplatePropertiesSerializationException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>
	/// Thrown when a template's configuration or pointed-to component file cannot be opened.
	/// </summary>
	public class TemplateContextException : Exception
	{
		public TemplateContextException() { }
		public TemplateContextException(string message) : base(message) { }
		public TemplateContextException(string message, Exception innerException) : base(message, innerException) { }
	}
}

using System;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Template properties with other file information
	/// </summary>
	public class TemplatePropertiesDescriptor
	{
		/// <summary>
		/// Template properties with other file information
		/// </summary>
		/// <param name="filePath">full path to template file</param>
		/// <param name="properties">template properties</param>
		/// <param name="timeStamp">template timestamp</param>
		public TemplatePropertiesDescriptor(string filePath, TemplateProperties properties, DateTime? timeStamp)
		{
			// An empty path is rejected too, with ArgumentNullException rather than
			// ArgumentException.
			if (String.IsNullOrEmpty(filePath))
				throw new ArgumentNullException(nameof (filePath));

			FilePath = filePath;
			// Properties is required. Passing null throws before the object is built.
			Properties = properties ?? throw new ArgumentNullException(nameof (properties));
			// The timestamp may be null, so consumers must handle a missing value.
			TimeStamp = timeStamp;
		}

		/// <summary>
		/// Template file path
		/// </summary>
		public string FilePath { get; }

		/// <summary>
		/// Template properties
		/// </summary>
		public TemplateProperties Properties { get; }

		/// <summary>
		/// Template TimeStamp
		/// </summary>
		public DateTime? TimeStamp { get; }
	}
}

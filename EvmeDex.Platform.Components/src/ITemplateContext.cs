using System;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Template facts used often, taken from the component collection so callers do not reread it.
	/// </summary>
	public interface ITemplateContext
	{
		bool IsReadOnly { get; }

		/// <summary>
		/// Identifies the (primary) template file to which this object is bound.
		/// </summary>
		string FilePath { get; }
		/// <summary>
		/// Identifies the *effective* config file to which this object is bound (the one selected to actually contain the component definitions).
		/// </summary>
		string ConfigFilePath { get; }
		/// <summary>
		/// Gets the timestamp of the *effective* config file, used for caching.
		/// </summary>
		DateTime? ConfigTimeStamp { get; }

		// Repeatedly used properties of Template, extracted from Component Collection so that we don't go back and forth so much
		// between Template and ComponentCollection to retrieve properties used throughout the system.

		/// <summary>
		/// Gets the collection of general template properties, such as security options, expiration date, preferences, etc.
		/// </summary>
		TemplateProperties TemplateProperties { get; }

		/// <summary>
		/// Gets the component context associated with this Template object.
		/// </summary>
		IComponentContext ComponentContext { get; }
	}
}

/*
 * Freezes a template's field list together with its translated fields, keyed by string. Both
 * collections are immutable and must not be null.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class TemplateSnapshot
	{
		public ImmutableList<string> FieldList { get; }
		public ImmutableDictionary<string, TranslatedTemplateField> TranslatedFields { get; }

		/// <summary>
		/// This is true when any translated field reports an error; an empty dictionary gives
		/// false. The value is recomputed on every read.
		/// </summary>
		public bool HasTranslationError => TranslatedFields.Values.Any(translatedField => translatedField.HasError);

		public TemplateSnapshot(ImmutableList<string> fieldList, ImmutableDictionary<string,TranslatedTemplateField> translatedFields)
		{
			if (fieldList == null)
			{
				throw new ArgumentNullException(nameof(fieldList));
			}
			if (translatedFields == null)
			{
				throw new ArgumentNullException(nameof(translatedFields));
			}

			FieldList = fieldList;
			TranslatedFields = translatedFields;
		}
	}
}

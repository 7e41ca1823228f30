/*
 * Exposes an Office document-property collection as IWordDocumentProperties. The base class
 * handles enumeration, while the indexer and Add go straight to the held collection, and the
 * indexer wraps each result in a new WordDocumentProperty.
 */
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	class WordDocumentProperties
		: WordEnumerable<
			IWordDocumentProperty, WordDocumentProperty, Microsoft.Office.Core.DocumentProperty>,
		IWordDocumentProperties
	{
		#region constructor

		public WordDocumentProperties(Microsoft.Office.Core.DocumentProperties coreProperties)
			: base(coreProperties)
		{
			_coreProperties = coreProperties;
		}

		#endregion

		#region properties

		private Microsoft.Office.Core.DocumentProperties _coreProperties;

		#endregion

		#region methods

		public IWordDocumentProperty this[int index]
		{
			get { return new WordDocumentProperty(_coreProperties[index]); }
		}

		public void Add(string name, string value)
		{
			// Always adds a string-typed property with LinkToContent false, so the value is stored
			// as given rather than tied to document content.
			_coreProperties.Add(name, false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, value);
		}

		#endregion
	}
}

using EvmeDex.Platform.WordInterface;

using Microsoft.Office.Core;

namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// The parameterless constructor leaves the property unset, so Name and Value need the other
	/// constructor.
	/// </summary>
	class WordDocumentProperty : WordEnumeratedItem<DocumentProperty>, IWordDocumentProperty
	{
		private DocumentProperty _coreProperty;

		#region constructors

		public WordDocumentProperty() { }
		public WordDocumentProperty(DocumentProperty coreProperty)
		{
			_coreProperty = coreProperty;
		}

		#endregion

		#region methods

		public string Name
		{
			get { return _coreProperty.Name; }
			set { _coreProperty.Name = value; }
		}

		public string Value
		{
			// A direct cast, so a non-string property value throws InvalidCastException.
			get { return (string)_coreProperty.Value; }
			set { _coreProperty.Value = value; }
		}

		#endregion
	}
}

using EvmeDex.Platform.WordInterface;

using Microsoft.Office.Core;

namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// The parameterless constructor leaves the property unset, so Name and Value then use the
	/// enumerated core item.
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
			get { return (_coreProperty ?? CoreItem).Name; }
			set { (_coreProperty ?? CoreItem).Name = value; }
		}

		public string Value
		{
			// A direct cast, so a non-string property value throws InvalidCastException.
			get { return (string)(_coreProperty ?? CoreItem).Value; }
			set { (_coreProperty ?? CoreItem).Value = value; }
		}

		#endregion
	}
}

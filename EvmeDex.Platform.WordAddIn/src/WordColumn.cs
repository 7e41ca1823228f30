using _Word = Microsoft.Office.Interop.Word;
using EvmeDex.Platform.WordInterface;
using EvmeDex.Platform.Utility;


namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// Has only the parameterless constructor, so it is built by the enumerator, which assigns
	/// CoreItem after creation.
	/// </summary>
	internal class WordColumn : WordEnumeratedItem<_Word.Column>, IWordColumn
	{

        #region Construction
        // Needed for Generics
        public WordColumn()
		{
		} // WordColumn

        #endregion
   }// class WordColumn
} // namespace EvmeDex.Platform.WordAddIn

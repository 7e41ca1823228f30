/*
 * Event data naming a changed cell's text and its column index, both fixed at construction.
 */
namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class CellChangedEventArgs : System.EventArgs
    {
        public CellChangedEventArgs(string cell, int colIndex)
        {
            Cell = cell;
            ColIndex = colIndex;
        }

        public string Cell { get; }
        public int ColIndex { get; }
    }
}

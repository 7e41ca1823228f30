/*
 * Switches off automatic indentation for the syntax editor: the mode is always None and every
 * requested indent amount is zero.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Text;

namespace EvmeDex.Platform.Controls
{
    class HDIndentProvider : IIndentProvider
    {
        public IndentMode Mode
        {
            get { return IndentMode.None; }
        }

        public int GetIndentAmount(TextSnapshotOffset snapshotOffset, int defaultAmount)
        {
            return 0;
        }
    }
}

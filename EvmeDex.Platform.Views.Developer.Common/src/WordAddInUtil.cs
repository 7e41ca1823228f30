/*
 * Makes sure the calling thread has a synchronization context, using a Windows Forms one when none
 * is set.
 */
using System.Threading;
using System.Windows.Forms;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public static class WordAddInUtil
    {
        public static void InitializeSynchronizationContext()
        {
            // An existing context is kept, so calling this more than once, or on a thread that
            // already has a context, changes nothing.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }
        }
    }
}

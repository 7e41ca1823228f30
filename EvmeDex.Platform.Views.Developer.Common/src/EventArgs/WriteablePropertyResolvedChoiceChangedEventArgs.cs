/*
 * Event data with a settable IsLoadingNewField flag that defaults to false.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class WriteablePropertyResolvedChoiceChangedEventArgs : System.EventArgs
    {
        public bool IsLoadingNewField
        {
            get;
            set;
        }
    }
}

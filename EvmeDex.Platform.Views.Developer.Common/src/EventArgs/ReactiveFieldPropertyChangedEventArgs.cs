/*
 * Plain holder that forwards an original sender and its event args.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class ReactiveFieldPropertyChangedEventArgs
    {
        public object sender;
        public System.EventArgs args;
    }
}

/*
 * Shows the wait cursor until the dispatcher reaches idle; a zero-interval timer at
 * ApplicationIdle priority then clears the cursor override.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvmeDex.Platform.Controls
{
    public class MouseWaitStateManager : IWaitStateManager
    {
        /// <summary>
        /// This constructor, which takes a callback, starts the timer, so the class constructor
        /// stops it at once; the callback resets the cursor to the default.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer(TimeSpan.FromSeconds(0),
                                                                DispatcherPriority.ApplicationIdle,
                                                                (s, e) => Mouse.OverrideCursor = null,
                                                                Dispatcher.CurrentDispatcher);

        public MouseWaitStateManager()
        {
            _timer.Stop();
        }

        public void WaitForIdleState()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The tick runs only once the dispatcher has finished higher-priority work, so the
            // wait cursor stays visible through the pending work.
            _timer.Start();
        }
    }
}

using System;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// An abstraction over timers, so that time-dependent code can be driven without real waiting.
    /// </summary>
    public interface ITimer
    {
        /// <summary> 
        ///  Timer is raised after Interval time has passed.
        /// </summary>
        event EventHandler Tick;
        /// <summary>
        /// Time between raises of Tick event.
        /// </summary>
        TimeSpan Interval { get; set; }
        /// <summary>
        /// Starts the timer (restarts it if it's running), Tick occurs after the interval passes.
        /// </summary>
        void Start();
        /// <summary>
        /// Stops Tick even if interval has elapsed.
        /// </summary>
        void Stop();
    }
}

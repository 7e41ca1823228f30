/*
 * Supplies Rx IScheduler instances by kind, so code that schedules work gets them through one
 * injectable interface.
 */
using System.Reactive.Concurrency;

namespace EvmeDex.Platform
{
    public interface ISchedulerProvider
    {
        IScheduler CurrentThread { get; }
        IScheduler Dispatcher { get; }
        IScheduler Immediate { get; }
        IScheduler NewThread { get; }
        IScheduler ThreadPool { get; }
        IScheduler TaskPool { get; }
    }
}

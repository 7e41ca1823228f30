/*
 * Exposes the Rx schedulers through ISchedulerProvider, so that code asks for a scheduler by role
 * rather than by naming a concrete type. Each getter returns the library's shared scheduler
 * instance.
 */
using System.Reactive.Concurrency;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public sealed class SchedulerProvider : ISchedulerProvider
    {
        public IScheduler CurrentThread
        {
            get { return Scheduler.CurrentThread; }
        }

        public IScheduler Dispatcher
        {
            // Unlike the other getters, this one is resolved against the calling thread's
            // dispatcher each time it is read.
            get { return DispatcherScheduler.Current; }
        }

        public IScheduler Immediate
        {
            get { return Scheduler.Immediate; }
        }

        public IScheduler NewThread
        {
            get { return NewThreadScheduler.Default; }
        }

        public IScheduler ThreadPool
        {
            get { return ThreadPoolScheduler.Instance; }
        }

        public IScheduler TaskPool
        {
            get { return TaskPoolScheduler.Default; }
        }
    }
}

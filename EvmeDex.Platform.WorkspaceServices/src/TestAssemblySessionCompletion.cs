/*
 * Singleton scheduler that completes test assembly sessions. ScheduleSessionCompleted compares the
 * requested execution time with the current UTC time. It then either runs SessionCompleted at once
 * or queues it after the remaining delay. The delayed run is a fire-and-forget async void, so
 * callers never observe when it finishes or whether it failed.
 */
using EvmeDex.Core;

using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace EvmeDex.Platform.WorkspaceServices
{
    internal class TestAssemblySessionCompletion : IAssemblySessionCompletion {
        public static TestAssemblySessionCompletion Instance => s_instance.Value;

        /// <summary>
        /// Lazy with the default mode creates the single instance once, on first access to
        /// Instance, even under concurrent access.
        /// </summary>
        private static readonly Lazy<TestAssemblySessionCompletion> s_instance =
            new Lazy<TestAssemblySessionCompletion>(() => new TestAssemblySessionCompletion());

        private TestAssemblySessionCompletion() { }

        public void ScheduleSessionCompleted(string hostAppId, string sessionId, DateTime executionTime) {
            // The subtraction treats executionTime as UTC: a time 5 s ahead gives a 5 s delay, and
            // a past or current time gives zero or less, which runs completion immediately on the
            // caller's thread.
            TimeSpan timeout = executionTime - DateTime.UtcNow;
            if (timeout > TimeSpan.Zero) {
                FireAndForget(() =>
                    SessionCompleted(hostAppId, sessionId),
                    timeout);
            }
            else {  // execute session completion now
                SessionCompleted(hostAppId, sessionId);
            }
        }

        public void SessionCompleted(string hostAppId, string sessionId) {
            Debug.Print("TestAssemblySessionCompletion.SessionCompleted() is not yet implemented.");
        }

        /// <summary>
        /// Being async void, it returns to the caller at the first await, and the empty catch
        /// swallows any exception from the delay or the job.
        /// </summary>
        private async void FireAndForget(Action job, TimeSpan delayTime) {
            try {
                await Task.Delay(delayTime);
                job();
            }
            catch { }
        }
    }
}

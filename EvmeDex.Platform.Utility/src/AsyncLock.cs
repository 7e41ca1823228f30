/*
 * Gives async code a mutual-exclusion lock: LockAsync waits on a one-slot SemaphoreSlim and yields
 * an IDisposable whose Dispose frees that slot. Callers must dispose each acquired releaser
 * exactly once, since a second release on a full SemaphoreSlim(1, 1) throws
 * SemaphoreFullException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Utility {
	// https://msdn.microsoft.com/en-us/library/hh524395.aspx
	//
	// Usage: 
	//	var asyncLock = new AsyncLock();
	//	using (await asyncLock.LockAsync())
	//	{
	//	}

	public sealed class AsyncLock {
		/// <summary>
		/// One completed task, built once, is reused for every uncontended acquire, so that path
		/// creates no new task here.
		/// </summary>
		readonly Task<IDisposable> _releaser;
		readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

		public AsyncLock() {
			this._releaser = Task.FromResult((IDisposable)new Releaser(this));
		}

		public Task<IDisposable> LockAsync() {
			return LockAsync(CancellationToken.None);
		}

		public Task<IDisposable> LockAsync(CancellationToken cancellation) {
			var wait = this._semaphore.WaitAsync(cancellation);

			// A free semaphore makes WaitAsync complete at once. Otherwise the continuation hands
			// back the same releaser when the wait ends.
			if (wait.Status != TaskStatus.RanToCompletion) {
				return wait.ContinueWith((_, state) => (IDisposable)state,
																this._releaser.Result,
																cancellation,
																TaskContinuationOptions.ExecuteSynchronously,
																TaskScheduler.Default);
			}
			return this._releaser;
		}

		/// <summary>
		/// A default Releaser holds no lock, and its Dispose does nothing.
		/// </summary>
		private struct Releaser : IDisposable {
			readonly AsyncLock _toRelease;

			internal Releaser(AsyncLock toRelease) {
				this._toRelease = toRelease;
			}

			public void Dispose() {
				if (null != this._toRelease) {
					this._toRelease._semaphore.Release();
				}
			}
		}
	}
} //  End namespace EvmeDex.Platform.Utility

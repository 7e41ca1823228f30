/*
 * Works like the simpler memo cache, but hands the factory a cancellation token, a progress sink
 * and a free-form parameter along with the key. The four shorter indexers fill the missing
 * arguments with CancellationToken.None or null and all route to the five-argument indexer. Those
 * extra arguments are captured only from the caller whose request creates the entry. A later
 * request for the same key gets the stored task, and its token, progress and parameter are
 * ignored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Utility {
	///
	/// This is basically a memoization class which is threadsafe via double-checking,
	/// and asynchronous (via tasks)
	///
	public class AsyncCacheExt<TKey, TValue, TProgress> {
		readonly ConcurrentDictionary<TKey, Lazy<Task<TValue>>> _dict;
		/// <summary>
		/// The object argument is passed through unchanged from the indexer's factoryParam and is
		/// null when a shorter indexer is used.
		/// </summary>
		readonly Func<TKey, CancellationToken, IProgress<TProgress>, object, Task<TValue>> _valueFactory;

		public AsyncCacheExt(Func<TKey, CancellationToken, IProgress<TProgress>, object, Task<TValue>> valueFactory) {
			if (null == valueFactory) {
				throw new ArgumentNullException("loader");
			}
			this._valueFactory = valueFactory;
			this._dict = new ConcurrentDictionary<TKey, Lazy<Task<TValue>>>();
		}

		public AsyncCacheExt(IEnumerable<KeyValuePair<TKey, Lazy<Task<TValue>>>> initialValues, Func<TKey, CancellationToken, IProgress<TProgress>, object, Task<TValue>> valueFactory) {
			if (null == initialValues) {
				throw new ArgumentNullException("initialValues");
			}
			if (null == valueFactory) {
				throw new ArgumentNullException("valueFactory");
			}
			this._valueFactory = valueFactory;
			this._dict = new ConcurrentDictionary<TKey, Lazy<Task<TValue>>>(initialValues);
		}

		public AsyncCacheExt(IEqualityComparer<TKey> comparer, Func<TKey, CancellationToken, IProgress<TProgress>, object, Task<TValue>> valueFactory) {
			if (null == comparer) {
				throw new ArgumentNullException("comparer");
			}
			if (null == valueFactory) {
				throw new ArgumentNullException("valueFactory");
			}
			this._valueFactory = valueFactory;
			this._dict = new ConcurrentDictionary<TKey, Lazy<Task<TValue>>>(comparer);
		}

		public AsyncCacheExt(IEnumerable<KeyValuePair<TKey, Lazy<Task<TValue>>>> initialValues, IEqualityComparer<TKey> comparer, Func<TKey, CancellationToken, IProgress<TProgress>, object, Task<TValue>> valueFactory) {
			if (null == initialValues) {
				throw new ArgumentNullException("initialValues");
			}
			if (null == comparer) {
				throw new ArgumentNullException("comparer");
			}
			if (null == valueFactory) {
				throw new ArgumentNullException("valueFactory");
			}
			this._valueFactory = valueFactory;
			this._dict = new ConcurrentDictionary<TKey, Lazy<Task<TValue>>>(initialValues, comparer);
		}

		public Task<TValue> this[TKey key] {
			get {
				return this[key, CancellationToken.None, null, null];
			}
		}

		public Task<TValue> this[TKey key, CancellationToken cancellationToken] {
			get {
				return this[key, cancellationToken, null, null];
			}
		}

		public Task<TValue> this[TKey key, IProgress<TProgress> progress] {
			get {
				return this[key, CancellationToken.None, progress, null];
			}
		}

		public Task<TValue> this[TKey key, CancellationToken cancellationToken, IProgress<TProgress> progress] {
			get {
				return this[key, cancellationToken, progress, null];
			}
		}

		/// <summary>
		/// Example: caller A asks for key 7 with token tA and starts the load; caller B then asks
		/// for 7 with tB and gets A's task. Cancelling tB has no effect. If the factory honors tA,
		/// cancelling it ends the shared task, which then stays cached for every caller.
		/// </summary>
		public Task<TValue> this[TKey key, CancellationToken cancellationToken, IProgress<TProgress> progress, object factoryParam] {
			get {
				if (null == key)
					throw new ArgumentNullException("key");

				// The Lazy wrapper makes sure the factory runs at most once per key, even if
				// several callers race in GetOrAdd; all of them get the same task back.
				return this._dict.GetOrAdd(key, toAdd => new Lazy<Task<TValue>>(() => this._valueFactory(toAdd, cancellationToken, progress, factoryParam))).Value;
			}
		}

		public List<Task<TValue>> Values {
			get {
				// Reading Value runs any seeded Lazy not yet started with the delegate it was
				// seeded with, so no token or progress from this class reaches it.
				return this._dict.Values.Select(lv => lv.Value).ToList();
			}
		}
	}
} //  End namespace EvmeDex.Platform.Utility

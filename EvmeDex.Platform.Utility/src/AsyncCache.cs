/*
 * Memoizes an asynchronous lookup. The first request for a key calls the factory and stores the
 * resulting task, and every later request for an equal key gets that same task, whether it is
 * still running, finished or faulted. Entries are held as Lazy tasks in a ConcurrentDictionary, so
 * no lock is taken, and the constructors can seed entries and set the key comparer. Nothing is
 * ever removed, so a faulted or canceled task stays cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Utility {
	///
	/// This is basically a memoization class which is threadsafe via double-checking,
	/// and asynchronous (via tasks)
	///
	public class AsyncCache<TKey, TValue> {
		/// <summary>
		/// The indexer creates its Lazy objects with the default thread-safety mode, so only one
		/// thread runs the delegate of a stored entry.
		/// </summary>
		readonly ConcurrentDictionary<TKey, Lazy<Task<TValue>>> _dict;
		readonly Func<TKey, Task<TValue>> _valueFactory;

		public AsyncCache(Func<TKey, Task<TValue>> valueFactory) {
			if (null == valueFactory) {
				throw new ArgumentNullException("loader");
			}
			_valueFactory = valueFactory;
			_dict = new ConcurrentDictionary<TKey, Lazy<Task<TValue>>>();
		}

		public AsyncCache(IEnumerable<KeyValuePair<TKey, Lazy<Task<TValue>>>> initialValues, Func<TKey, Task<TValue>> valueFactory) {
			if (null == initialValues) {
				throw new ArgumentNullException("initialValues");
			}
			if (null == valueFactory) {
				throw new ArgumentNullException("valueFactory");
			}
			_valueFactory = valueFactory;
			// Seeded Lazy entries keep their own delegates; _valueFactory is used only for keys
			// that the indexer adds.
			_dict = new ConcurrentDictionary<TKey, Lazy<Task<TValue>>>(initialValues);
		}

		public AsyncCache(IEqualityComparer<TKey> comparer, Func<TKey, Task<TValue>> valueFactory) {
			if (null == comparer) {
				throw new ArgumentNullException("comparer");
			}
			if (null == valueFactory) {
				throw new ArgumentNullException("valueFactory");
			}
			_valueFactory = valueFactory;
			_dict = new ConcurrentDictionary<TKey, Lazy<Task<TValue>>>(comparer);
		}

		public AsyncCache(IEnumerable<KeyValuePair<TKey, Lazy<Task<TValue>>>> initialValues, IEqualityComparer<TKey> comparer, Func<TKey, Task<TValue>> valueFactory) {
			if (null == initialValues) {
				throw new ArgumentNullException("initialValues");
			}
			if (null == comparer) {
				throw new ArgumentNullException("comparer");
			}
			if (null == valueFactory) {
				throw new ArgumentNullException("valueFactory");
			}
			_valueFactory = valueFactory;
			_dict = new ConcurrentDictionary<TKey, Lazy<Task<TValue>>>(initialValues, comparer);
		}

		public Task<TValue> this[TKey key] {
			get {
				// Only a null reference key is rejected; for a value-type TKey this test is always
				// false.
				if (null == key)
					throw new ArgumentNullException("key");

				// The Lazy wrapper makes sure the factory runs at most once per key, even if
				// several callers race in GetOrAdd; all of them get the same task back.
				return _dict.GetOrAdd(key, toAdd => new Lazy<Task<TValue>>(() => _valueFactory(toAdd))).Value;
			}
		}

		public List<Task<TValue>> Values {
			get {
				// Reading Value runs any seeded Lazy that has not started yet. The list is a
				// snapshot, so keys added later are not in it.
				return this._dict.Values.Select(lv => lv.Value).ToList();
			}
		}
	}
} //  End namespace EvmeDex.Platform.Utility

/*
 * Exposes a string-keyed dictionary as Prism dialog parameters, seeded by the constructor with the
 * request context under the key "Context". Each key holds one value, so GetValues yields either
 * nothing or a single element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Views.Common.Interfaces;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views
{
    public sealed class DialogParametersDictionary : IDialogParameters
    {
        private Dictionary<string, object> _dict = new Dictionary<string, Object>();

        public DialogParametersDictionary(IRequestContext context)
        {
            _dict.Add("Context", context);
        }

        #region IDialogParameters implementation

        public int Count => _dict.Count;

        public IEnumerable<string> Keys => _dict.Keys;

        /// <summary>
        /// Indexer assignment replaces any existing entry instead of throwing on a duplicate, so
        /// Add("Context", x) overwrites the seeded context.
        /// </summary>
        public void Add(string key, object value) => _dict[key] = value;

        public bool ContainsKey(string key) => _dict.ContainsKey(key);

        public T GetValue<T>(string key)
        { // returns the first element
            // A missing key throws KeyNotFoundException, and a stored value of another type throws
            // InvalidCastException.
            return (T)_dict[key];
        }

        public IEnumerable<T> GetValues<T>(string key)
        {
            // The sequence is empty when the key is absent or when the cast fails.
            if (false == TryGetValue(key, out T value)) return Enumerable.Empty<T>();
            return new List<T> { value };

        }

        public bool TryGetValue<T>(string key, out T value)
        {
            // A failed cast is caught and reported as false even though the key exists; a null
            // stored under a value-type T also ends here, because unboxing null throws.
            try
            {
                bool status = _dict.TryGetValue(key, out object val);
                value = status ? (T)val : default(T);
                return status;
            }
            catch
            {
                value = default(T);
                return false;
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Pseudo-bidirectional mapping from enumerable pairs
    /// </summary>
    public class ValueMap<T, U>
    {
        private readonly IDictionary<T, U> _from_t_to_u;
        private readonly IDictionary<U, T> _from_u_to_t;
        private readonly T _unmapped_u;
        private readonly U _unmapped_t;

        /// <summary>
        /// Duplicate keys on either side throw ArgumentException while the map is built. This means
        /// T values must be distinct, and so must U values. A null Item2 also throws, because it is
        /// a key in the reverse dictionary.
        /// </summary>
        public ValueMap(IEnumerable<Tuple<T, U>> map, T unmapped_u, U unmapped_t)
        {
            _from_t_to_u = new Dictionary<T, U>();
            _from_u_to_t = new Dictionary<U, T>();
            _unmapped_t = unmapped_t;
            _unmapped_u = unmapped_u;
            foreach (var tuple in map)
            {
                _from_t_to_u.Add(tuple.Item1, tuple.Item2);
                _from_u_to_t.Add(tuple.Item2, tuple.Item1);
            }
        }

        /// <summary>
        /// Given a 'U' return a 'T'.  Give back value unmapped if requested 'U' doesn't exist
        /// </summary>        
        public T Convert(U value)
        {
            T t;
            // A null value cannot be a dictionary key, so it goes straight to the fallback.
            if (value != null && _from_u_to_t.TryGetValue(value, out t))
                return t;
            // This fallback is the T returned for any U that is not mapped. Its parameter is named
            // unmapped_u for that reason.
            return _unmapped_u;
        }

        /// <summary>
        /// Given a 'T' return a 'U'.  Give back value unmapped if requested 'T' doesn't exist
        /// </summary>        
        public U Convert(T value)
        {
            U u;
            // If T and U are the same type, calls to the two Convert overloads are ambiguous and
            // will not compile.
            if (value != null && _from_t_to_u.TryGetValue(value, out u))
                return u;
            return _unmapped_t;
        }
    }

    /// <summary>
    /// This is a pass by reference equivalent of the value 'T'. 
    /// </summary>
    public class ValueRef<T> where T : struct
    {
        public T Value { get; set; }
        public ValueRef() { }
        public ValueRef(T val)
        {
            Value = val;
        }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class BoolRef : ValueRef<bool>
    {
        public BoolRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class SByteRef : ValueRef<sbyte>
    {
        public SByteRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class ByteRef : ValueRef<byte>
    {
        public ByteRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class ShortRef : ValueRef<short>
    {
        public ShortRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class UShortRef : ValueRef<ushort>
    {
        public UShortRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class IntRef : ValueRef<int>
    {
        public IntRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class UIntRef : ValueRef<uint>
    {
        public UIntRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class LongRef : ValueRef<long>
    {
        public LongRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class ULongRef : ValueRef<ulong>
    {
        public ULongRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class FloatRef : ValueRef<float>
    {
        public FloatRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class DoubleRef : ValueRef<double>
    {
        public DoubleRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class DecimalRef : ValueRef<decimal>
    {
        public DecimalRef() { }
    }
    /// <summary>
    /// Reference type for external use.
    /// </summary>
    public class CharRef : ValueRef<char>
    {
        public CharRef() { }
    }
}

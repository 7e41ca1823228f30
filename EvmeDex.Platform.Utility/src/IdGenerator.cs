using System;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// IIdGenerator with random ids, so new ids rarely meet ids already in a document (callers retry on a clash).
    /// </summary>
    public class IdGenerator : IIdGenerator
    {
        private readonly Random _random = new Random(Guid.NewGuid().GetHashCode());

        public int NewIntId()
        {
            lock (_random)
                return _random.Next(1, int.MaxValue);
        }

        public uint NewUintId()
        {
            byte[] bytes = new byte[4];
            lock (_random)
                _random.NextBytes(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        public Guid NewGuidId()
        {
            return Guid.NewGuid();
        }

        public string NewFieldId()
        {
            return NewGuidId().ToString("N");
        }
    }
}

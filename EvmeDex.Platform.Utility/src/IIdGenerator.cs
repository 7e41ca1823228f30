using System;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Provides a way to generate new IDs of various types
    /// </summary>
    public interface IIdGenerator
    {
        /// <summary>
        /// Returns a new integer ID
        /// </summary>
        /// <returns></returns>
        int NewIntId();

        /// <summary>
        /// Returns a new unsigned integer ID
        /// </summary>
        /// <returns></returns>
        uint NewUintId();

        /// <summary>
        /// Returns a new GUID ID
        /// </summary>
        /// <returns></returns>
        Guid NewGuidId();

        /// <summary>
        /// Returns a new field ID
        /// </summary>
        /// <returns></returns>
        string NewFieldId();
    }
}

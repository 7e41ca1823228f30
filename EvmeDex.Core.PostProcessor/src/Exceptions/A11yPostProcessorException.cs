/*
 * Exception type for this post-processing library, derived from the core library's base exception,
 * with constructors that pass a message, an inner exception or serialization data straight to the
 * base.
 */
using EvmeDex.Core.Exceptions;
using System;
using System.Runtime.Serialization;

namespace EvmeDex.Core.PostProcessor.Exceptions
{
    [Serializable]
    public class A11yPostProcessorException : EvmeDexCoreException, ISerializable
    {
        #region Constructors

        public A11yPostProcessorException(string message) : base(message)
        {
        }

        public A11yPostProcessorException(string message, Exception innerException) : base(
            message, innerException)
        {
        }

        protected A11yPostProcessorException(SerializationInfo info, StreamingContext context) : base(
            info, context)
        {
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Adds no fields of its own, so serialization only stores what the base class records.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion Public methods
    }
}

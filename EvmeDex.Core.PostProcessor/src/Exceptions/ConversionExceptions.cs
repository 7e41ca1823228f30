/*
 * Four exceptions for document conversion, each a serializable EvmeDexCoreException with the same
 * three constructors, so a caller can catch one kind of conversion failure or all of them through
 * the common base. The message-only constructor reports a new failure, and the two-argument one
 * keeps the exception that caused it as InnerException.
 */
using System;
using System.Runtime.Serialization;
using EvmeDex.Core.Exceptions;

namespace EvmeDex.Core.PostProcessor
{
    /// <summary>The converter failed on a document.</summary>
    [Serializable]
    public class ConversionFailedException : EvmeDexCoreException
    {
        public ConversionFailedException(string message) : base(message) { }
        public ConversionFailedException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// The [Serializable] attribute needs this constructor to rebuild the exception from
        /// serialized data; without it, deserializing this type fails.
        /// </summary>
        protected ConversionFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>The converter does not convert between the asked types.</summary>
    [Serializable]
    public class UnsupportedConversionException : EvmeDexCoreException
    {
        public UnsupportedConversionException(string message) : base(message) { }
        public UnsupportedConversionException(string message, Exception innerException) : base(message, innerException) { }
        protected UnsupportedConversionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>A conversion took longer than it is allowed to.</summary>
    [Serializable]
    public class ConversionTimeoutException : EvmeDexCoreException
    {
        /// <summary>
        /// None of the four types derives from another, so catching ConversionFailedException does
        /// not catch a timeout, an unsupported conversion or a bad encoding; catch
        /// EvmeDexCoreException to get all of them.
        /// </summary>
        public ConversionTimeoutException(string message) : base(message) { }
        public ConversionTimeoutException(string message, Exception innerException) : base(message, innerException) { }
        protected ConversionTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>The text encoding named in the conversion options is not one the converter knows.</summary>
    [Serializable]
    public class InvalidEncodingException : EvmeDexCoreException
    {
        public InvalidEncodingException(string message) : base(message) { }
        public InvalidEncodingException(string message, Exception innerException) : base(message, innerException) { }
        protected InvalidEncodingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

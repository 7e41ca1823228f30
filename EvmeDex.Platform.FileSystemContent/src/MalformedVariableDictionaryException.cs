/*
 * Exception raised when the variable dictionary CSV is badly formatted. Each constructor logs its
 * message at debug level under the Components subsystem, and the inner-exception overload also
 * logs the inner exception.
 */
using System;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.FileSystemContent
{
	class MalformedVariableDictionaryException : Exception
	{
		/// <summary>
		/// This form logs a fixed message but passes nothing to the base, so Message keeps the
		/// default exception text.
		/// </summary>
		public MalformedVariableDictionaryException()
		{
			Logger.Log.Debug(SubSystem.Components, "The variable dictionary definition is misconfigured. Please check the format of the dictionary CSV file.");
		}

		public MalformedVariableDictionaryException(string message) : base(message)
		{
			Logger.Log.Debug(SubSystem.Components, message);
		}

		public MalformedVariableDictionaryException(string message, Exception inner) : base(message, inner)
		{
			Logger.Log.Debug(SubSystem.Components, message);
			Logger.Log.Exception(inner);
		}
	}
}

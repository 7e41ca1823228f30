/*
 * Three exceptions of the core: a common base, one for a failed template assembly, and one for a
 * session state that forbids a request, which also carries a message fit for the user. Each keeps
 * the protected serialization constructor that [Serializable] needs. InvalidStateException writes
 * FriendlyMessage in GetObjectData and reads it back under the same key.
 */
using System;
using System.Runtime.Serialization;

namespace EvmeDex.Core.Exceptions
{
	/// <summary>Base of the core's own exceptions.</summary>
	[Serializable]
	public class EvmeDexCoreException : Exception
	{
		public EvmeDexCoreException(string message) : base(message) { }
		public EvmeDexCoreException(string message, Exception innerException) : base(message, innerException) { }
		protected EvmeDexCoreException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	/// <summary>A template could not be assembled.</summary>
	[Serializable]
	public class AssembleDocumentException : EvmeDexCoreException
	{
		public AssembleDocumentException(string message) : base(message) { }
		public AssembleDocumentException(string message, Exception innerException) : base(message, innerException) { }
		protected AssembleDocumentException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	/// <summary>A session was asked for something its state does not allow; FriendlyMessage is fit to show to the user.</summary>
	[Serializable]
	public class InvalidStateException : EvmeDexCoreException
	{
		/// <summary>
		/// With one string, the same text is both the technical and the friendly message.
		/// </summary>
		public InvalidStateException(string message) : this(message, message) { }
		public InvalidStateException(string message, string friendlyMessage) : base(message) { FriendlyMessage = friendlyMessage; }
		/// <summary>
		/// With an inner exception, the message itself becomes FriendlyMessage.
		/// </summary>
		public InvalidStateException(string message, Exception innerException) : base(message, innerException) { FriendlyMessage = message; }
		/// <summary>
		/// The key here must match the one GetObjectData writes, or deserializing fails.
		/// </summary>
		protected InvalidStateException(SerializationInfo info, StreamingContext context) : base(info, context) { FriendlyMessage = info.GetString(nameof(FriendlyMessage)); }

		public string FriendlyMessage { get; }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(FriendlyMessage), FriendlyMessage);
		}
	}
}

using System;
using System.Runtime.Serialization;

namespace EvmeDex.Platform.Answers
{
	/// <summary>
	/// Exception indicating that an answer in a answer set (XML) has an invalid value for the answer type.
	/// </summary>
	public class AnswerXmlInvalidAnswerTypeException : Exception, ISerializable
	{
		/// <summary>
		/// Construct a new answer set invalid answer type exception.
		/// </summary>
		public AnswerXmlInvalidAnswerTypeException()
		{
			// Undefined shows that no answer type was supplied.
			this.AnswerType = ValType.Undefined;
		}

		/// <summary>
		/// Construct a new answer set invalid answer type exception with a display message.
		/// </summary>
		/// <param name="message">Exception display message.</param>
		public AnswerXmlInvalidAnswerTypeException(string message)
			: base(message)
		{
			this.AnswerType = ValType.Undefined;
		}

		/// <summary>
		/// Construct a new answer set invalid answer type exception with answer type.
		/// </summary>
		/// <param name="answerType">The unrecognized/invalid answer type.</param>
		public AnswerXmlInvalidAnswerTypeException(ValType answerType)
		{
			this.AnswerType = answerType;
		}

		/// <summary>
		/// Construct a new answer set invalid answer type exception with answer type and display message.
		/// </summary>
		/// <param name="answerType">The unrecognized/invalid answer type.</param>
		/// <param name="message">Exception display message.</param>
		public AnswerXmlInvalidAnswerTypeException(ValType answerType, string message)
			: base(message)
		{
			this.AnswerType = answerType;
		}

		/// <summary>
		/// Construct an answer set invalid answer type exception from serialized state.
		/// </summary>
		/// <param name="info">Serialized Exception information.</param>
		/// <param name="context">Serialized Exception context.</param>
		protected AnswerXmlInvalidAnswerTypeException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Null info is tolerated and leaves AnswerType at its default.
			if (info != null)
			{
				this.AnswerType = (ValType)info.GetValue("AnswerType", typeof(ValType));
			}
		}

		/// <summary>
		/// Gets the invalid answer type encountered.
		/// </summary>
		public ValType AnswerType
		{
			get;
		}

		/// <summary>
		/// Adds object data to the serialization stream.
		/// </summary>
		/// <param name="info">state information</param>
		/// <param name="context">serialization context</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			if (info != null)
			{
				// The type is saved under the same "AnswerType" name the deserializing constructor
				// reads.
				info.AddValue("AnswerType", this.AnswerType);
			}
		}
	}
}

/*
 * Exception for answer XML serialization failures that can carry the failing XML in its Data
 * dictionary, but only when the environment setting read at construction converts to true.
 */
using System;
using EvmeDex.Platform.Utility;

using System.Runtime.Serialization;

namespace EvmeDex.Platform.Answers
{
    public class AnswerXmlSerializationException : Exception, ISerializable
    {
        const string OriginalAnswerXmlDataKey = "OriginalAnswerXml";
        const string LogXmlOnFailureAppSettingKey = "AppSettingLogXmlOnFailure";
        public AnswerXmlSerializationException() : base() { }
        public AnswerXmlSerializationException(string message) : base(message) { }
        public AnswerXmlSerializationException(string message, Exception innerException) : base(message, innerException) { }
        public AnswerXmlSerializationException(string message, Exception innerException, string originalXml) : base(message, innerException) {
            // With the setting absent or false, originalXml is dropped and Data stays without the
            // entry.
            if (EnvironmentVariableReader.GetEnvironmentVariable(LogXmlOnFailureAppSettingKey).StrToBool(false)) {
                Data.Add(OriginalAnswerXmlDataKey, originalXml);
            }
        }

        /// <summary>
        /// Deserialization constructor; the base restores message, inner exception and Data.
        /// </summary>
        protected AnswerXmlSerializationException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// No extra fields exist, so the base does all the work.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
        }
    }
}

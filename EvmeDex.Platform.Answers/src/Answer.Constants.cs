using System;

namespace EvmeDex.Platform.Answers
{
    public partial class Answer
    {
        public const int OLD_ANSWER_KEY_LENGTH = 30;
        public const int ANSWER_KEY_LENGTH = 100;

        /// <summary>
        /// The bits are combined and tested independently; the value 0x04 is not used by any
        /// member.
        /// </summary>
        [Flags]
        public enum AnswerState
        {
            AnswerModified = 0x01,            /* answer has been modified */
            UnansweredOnLoad = 0x02,          /* answer was unanswered when loading */
            /// <summary>
            /// A flag that keeps this answer out of the file; it is separate from AnswerDirty,
            /// which SetModified may still set.
            /// </summary>
            AnswerDontSave = 0x8,             /* answer should not be saved in a file */
            AnswerDirty = 0x10,               /* answer has been modified, but not saved in a file */
            MCValVarNamesUpdated = 0x20,      /* the var names of the records that are part of an MC answer need to be set */
        };

        private Value _value;               // The value
        private AnswerState _state;         // Flags
        private int _changeCount;

        public Answer(string name, ValType valType)
            : this(name, valType, null)
        {

        }
        public Answer(string name, ValType valType, Value value)
            : this(new AnswerKey(name, valType, false), value)
        {
        }

        /// <summary>
        /// A new answer starts with no state flags and a zero change count, and users may add new
        /// answers of this type by default.
        /// </summary>
        private Answer(AnswerKey key, Value value)
        {
            this.Key = key;
            _value = value;
            _state = 0; _changeCount = 0;
            IsUserExtendible = true;
        }
    }
}

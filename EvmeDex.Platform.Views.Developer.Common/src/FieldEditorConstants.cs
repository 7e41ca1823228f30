/*
 * Holds shared field editor timings of 500 milliseconds and the VariableType key string.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class FieldEditorConstants
    {
        /// <summary>
        /// Using the const declared below is valid, because consts are compile-time values.
        /// </summary>
        public static readonly TimeSpan FieldValidationThrottleTime = TimeSpan.FromMilliseconds(FIELD_VALIDATION_THROTTLE_DELAY);
        public const int FIELD_PERSISTENCE_THROTTLE_DELAY = 500;
        public const int FIELD_VALIDATION_THROTTLE_DELAY = 500;
        public const string VariableType = "VariableType";
    }
}

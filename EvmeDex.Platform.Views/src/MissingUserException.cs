/*
 * Exception whose fixed message states that an ITutorialUser must be supplied.
 */
using System;

namespace EvmeDex.Platform.Views
{
    public class MissingUserException : Exception
    {
        public MissingUserException(): base("A ITutorialUser must be provided.")
        {
        }
    }
}

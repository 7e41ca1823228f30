/*
 * Event data that carries a single token string, fixed at construction and read-only afterwards.
 */
using System;

namespace EvmeDex.Platform.Author.Views.Authentication
{
    public class AuthenticationCompletedEventArgs : EventArgs
    {
        public AuthenticationCompletedEventArgs(string token)
        {
            Token = token;
        }

        public string Token
        {
            get;
        }
    }
}

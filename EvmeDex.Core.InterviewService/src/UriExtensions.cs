using System;

namespace EvmeDex.Core.InterviewService
{
    public static class UriExtensions
    {
        /// <summary>
        /// True when the text is an absolute http(s) address, as an image that lives outside the session is named.
        /// </summary>
        public static bool IsAbsoluteImageUri(this string text)
        {
            return Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EvmeDex.Platform.Author.Cookies;

public static class NativeCookieMethods
{

    // set 2nd parameter to null to return all cookies
    [DllImport("wininet.dll", EntryPoint = "InternetGetCookieEx", SetLastError = true)] 
    private 
    static extern bool InternetGetCookieEx(string url,
                                  string cookieName,
                                  // Pass a StringBuilder instance for efficiency reasons.
                                  StringBuilder cookieData,
                                  ref Int32 size,
                                  Int32 dwFlags,
                                  IntPtr lpReserved);
    /// <summary>
    /// This flag makes the call include HttpOnly cookies as well.
    /// </summary>
    private const int InternetCookieHttponly = 0x2000;

    /// <summary>
    ///    Gets all cookies, including HttpOnly ones, stored for the given host.
    /// </summary>
    /// <param name="host"></param>
    public static string GetCookie(Uri host)
    {
        var datasize = 10000; // Our cookies can exceed 2000 characters!
        var cookieData = new StringBuilder(datasize);
        // If the buffer is too small, the call fails and writes the size it needs back into
        // datasize, so the retry below can grow the buffer to fit.
        if (!InternetGetCookieEx(host.ToString(), null, cookieData, ref datasize, InternetCookieHttponly, IntPtr.Zero))
        {
            // A negative size gives no usable length to allocate, so this is treated as having no
            // cookies.
            if (datasize < 0)
            {
                return string.Empty;
            }
            // Allocate stringbuilder large enough to hold the cookie
            cookieData.EnsureCapacity(datasize);
            // This is the second and last attempt. If it also fails, callers get an empty string
            // rather than an exception.
            if (!InternetGetCookieEx(host.ToString(), null, cookieData, ref datasize, InternetCookieHttponly, IntPtr.Zero))
            {
                return string.Empty;
            }
        }
        return cookieData.ToString();
    }
}

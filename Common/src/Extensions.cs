/*
 * Extension methods that accept only absolute http or https URL strings and copy a seekable
 * stream's whole content into a byte array sized to fit. ReadAllBytes always reads from the start
 * of the stream and restores the caller's position afterwards, even if reading throws.
 */
using System;
using System.IO;

namespace Common
{
    public static class Extensions
    {

        /// <summary>
        /// Determines if a string is a valid url.  Cannot be null, empty, or whitespace and must be absolute and
        /// either http or https scheme.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsValidUrl(this string url)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            Uri validatedUri;
            // A string without a scheme such as "example.com" fails TryCreate, and absolute URLs
            // with other schemes such as ftp fail the scheme test.
            return (Uri.TryCreate(url, UriKind.Absolute, out validatedUri) && (validatedUri.Scheme == Uri.UriSchemeHttp || validatedUri.Scheme == Uri.UriSchemeHttps));
        }

        public static byte[] ReadAllBytes(this Stream source)
        {
            long originalPos = source.Position;
            // Reading from zero returns the whole stream no matter where the caller left it; this
            // requires a seekable stream.
            source.Position = 0;

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead =
                        source.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // When the buffer fills, one byte is probed to tell the end of the stream from
                    // more data. For 5000 bytes: 4096 are read, the probe takes byte 4097, the
                    // buffer doubles to 8192, and the last 903 bytes bring the total to 5000.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = source.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Trims the oversized buffer so the result's length equals the bytes read; an
                // exact fit is returned without a copy.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                //restore the position to what it was before this method was called
                source.Position = originalPos;
            }
        }
    }
}

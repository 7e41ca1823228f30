using System;
using System.Text;

namespace EvmeDex.Platform.Utility {
/// <summary>
/// This is a helper class for encoding and decoding a
/// byte array into a z-base-32 encoded string.
/// </summary>
public static class Base32 {
    private const string Base32StandardAlphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
    /// <summary>
    /// Each character carries 5 bits, and its index in this string is its value.
    /// </summary>
    private const string ZBase32Alphabet = "ybndrfg8ejkmcpqxot1uwisza345h769";

    /// <summary>
    /// Encodes a given byte array into a z-base-32 encoded string.
    /// </summary>
    /// <param name="a">The byte array to encode.</param>
    /// <returns>The z-base-32 encoded version of the given byte array.</returns>
    public static string ToZBase32String(byte[] a) {
        // Null or empty input gives an empty string; decoding one gives an empty array.
        if (((a == null) || (a.Length == 0))) return string.Empty;

        StringBuilder builder = new StringBuilder();
        byte index = 0x00;

        // hi is the number of bits still needed to fill the current 5-bit group. Output length is
        // ceil(8n/5) with no padding characters: 1 byte gives 2 characters, 2 bytes give 4, 5
        // bytes give 8.
        byte hi = 0x05;

        foreach (byte c in a) {
            index = (byte)(index | (c >> (8 - hi)));
            builder.Append(ZBase32Alphabet[index]);

            if ((hi < 4)) {
                index = (byte)((c >> (3 - hi)) & 0x1F);
                builder.Append(ZBase32Alphabet[index]);
                hi += 5;
            }

            hi -= 3;
            index = (byte)((c << hi) & 0x1F);
        }

        // A partial final group is emitted with zero bits on the right. A hi of 5 means the last
        // group was already complete.
        if ((hi % 5) != 0) {
            builder.Append(ZBase32Alphabet[index]);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Decodes a given z-base-32 encoded string.
    /// </summary>
    /// <param name="s">The string to decode.</param>
    /// <returns>The byte array representing the given z-base-32 encoded string.</returns>
    public static byte[] FromZBase32String(string s) {
        if (((s == null) || (s.Length == 0))) return new byte[] { };

        // This rounds down, so trailing pad bits are dropped: 2 characters (10 bits) decode to 1
        // byte.
        var byteCount = ((s.Length * 5) / 8);
        byte[] result = new byte[byteCount];

        byte b = 0x00;

        // digit counts the unfilled bits left in the current output byte b.
        byte digit = 0x08;

        int bits = 0;
        int index = 0;

        foreach (char c in s) {
            // The lookup is case-sensitive, and any character outside the alphabet throws
            // InvalidOperationException.
            var value = ZCharToValue(c);

            if ((digit > 5)) {
                bits = value << (digit - 5);
                b = (byte)(b | bits);
                digit -= 5;
            }
            else {
                bits = value >> (5 - digit);
                b = (byte)(b | bits);
                result[index++] = b;
                b = (byte)(value << (3 + digit));
                digit += 3;
            }
        }

        if ((index < byteCount)) result[index] = b;

        return result;
    }

    /// <summary>
    /// Converts a character to its value in the z-base-32 alphabet.
    /// </summary>
    /// <param name="c">The character to decode.</param>
    /// <returns>The character's value in the z-base-32 alphabet.</returns>
    /// <exception cref="System.InvalidOperationException">
    /// Thrown if <c>c</c> is invalid or not a member of the z-base-32 alphabet.
    /// </exception>
    private static int ZCharToValue(char c) {
        var value = ZBase32Alphabet.IndexOf(c);
        if ((value == -1)) throw new InvalidOperationException("The specified string is not a valid z-base-32 encoded string.");
        return value;
    }
}
}

// Stand-in for jcifs.util.Base64 (JCIFS): Base64 text from bytes and back. Decoding skips characters outside the
// alphabet, so a garbled challenge reaches the message parser (which rejects it) instead of failing here.
using System;
using System.Linq;

namespace Jcifs.Util
{
    public static class Base64
    {
        public static string Encode(byte[] bytes) => Convert.ToBase64String(bytes);

        public static byte[] Decode(string text)
        {
            string clean = new string((text ?? "").Where(c => char.IsAsciiLetterOrDigit(c) || c == '+' || c == '/').ToArray());
            if (clean.Length % 4 == 1)
                clean = clean.Substring(0, clean.Length - 1);
            return Convert.FromBase64String(clean.PadRight((clean.Length + 3) / 4 * 4, '='));
        }
    }
}

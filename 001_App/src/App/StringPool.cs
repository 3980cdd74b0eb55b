using System;
using System.IO;
using System.Reflection;
namespace App
{
    /// <summary>
    /// Strings live in an embedded resource as length-prefixed UTF-16 runs and are looked up by
    /// byte offset.
    /// </summary>
    internal sealed class StringPool
    {
        static StringPool()
        {
            if (StringPool.poolBytes == null)
            {
                // Base64 form of the resource name. The stream is read once, when the class is
                // first used.
                string key = "Y28k";
                byte[] utf8 = Convert.FromBase64String(key);
                string value = System.Text.Encoding.UTF8.GetString(utf8, 0, utf8.Length);
                Stream manifestResourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(value);
                StringPool.poolBytes = ResourceDecoder.DecodeResource(97L, manifestResourceStream);
            }
        }
        internal static readonly byte[] poolBytes;
        public StringPool()
        {
        }
        /// <summary>
        /// val is a byte offset, not a string index. If the top bit is clear, one byte holds the
        /// length (0 to 127). Prefix bits 10 mean two bytes, so 0x81 0x04 gives 260. Bits 11 mean
        /// four bytes. The length counts bytes, not characters.
        /// </summary>
        internal static string DecodeString(int val)
        {
            int num = 0;
            if ((StringPool.poolBytes[val] & 128) == 0)
            {
                num = (int)StringPool.poolBytes[val];
                val++;
            }
            else if ((StringPool.poolBytes[val] & 64) == 0)
            {
                num = ((int)StringPool.poolBytes[val] & -129) << 8;
                num |= (int)StringPool.poolBytes[val + 1];
                val += 2;
            }
            else
            {
                num = (((int)StringPool.poolBytes[val] & -193) << 24);
                num |= ((int)StringPool.poolBytes[val + 1] << 16);
                num |= ((int)StringPool.poolBytes[val + 2] << 8);
                num |= (int)StringPool.poolBytes[val + 3];
                val += 4;
            }
            // A zero length returns empty without reading any string bytes.
            if (num < 1)
            {
                return string.Empty;
            }
            string str = System.Text.Encoding.Unicode.GetString(StringPool.poolBytes, val, num);
            // Interning makes repeated lookups of one offset share a single instance.
            return string.Intern(str);
        }
    }
}

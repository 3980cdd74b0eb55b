using System.Text;

namespace Native.Storage
{
    /// <summary>
    /// Reads little-endian values from a byte array, moving on past each one.
    /// </summary>
    internal sealed class ByteReader
    {
        private readonly byte[] data;
        private int position;

        internal ByteReader(byte[] data)
        {
            this.data = data;
        }

        internal void ReadUInt32(out uint value)
        {
            value = (uint)(data[position] | data[position + 1] << 8 | data[position + 2] << 16 | data[position + 3] << 24);
            position += 4;
        }

        internal void ReadUInt16(out ushort value)
        {
            value = (ushort)(data[position] | data[position + 1] << 8);
            position += 2;
        }

        /// <summary>
        /// Reads UTF-8 text up to a zero byte, or to the end of the data, and moves past the zero.
        /// </summary>
        internal void ReadCString(out string value)
        {
            int end = position;
            while (end < data.Length && data[end] != 0)
            {
                end++;
            }
            value = Encoding.UTF8.GetString(data, position, end - position);
            position = end + 1;
        }
    }
}

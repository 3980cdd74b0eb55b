namespace Native.Storage
{

    internal sealed class DebugDirectoryEntry
    {
        internal uint Characteristics;
        internal string Name;
        internal ushort MajorVersion;
        internal uint SizeOfData;
        internal uint PointerToRawData;

        /// <summary>
        /// Reads three 32-bit values, two 16-bit values and a terminated string, in that fixed
        /// order; fields are then copied to their members.
        /// </summary>
        internal DebugDirectoryEntry(ByteReader reader, out uint sequence)
        {
            Metadata header = default(Metadata);
            reader.ReadUInt32(out header.Generation);
            reader.ReadUInt32(out header.Sequence);
            reader.ReadUInt32(out header.Offset);
            reader.ReadUInt16(out header.Major);
            reader.ReadUInt16(out header.Code);
            reader.ReadCString(out header.Title);

            Characteristics = header.Generation;
            Name = header.Title;
            MajorVersion = header.Major;
            SizeOfData = header.Code;
            PointerToRawData = header.Offset;
            sequence = header.Sequence;
        }
    }
}

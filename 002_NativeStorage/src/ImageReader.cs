/*
 * Opens an image file, parses its PE headers once, and keeps the debug directory's RVA in an Image
 * object. ResolveVirtualAddress later maps an RVA such as that one to a byte offset in the file,
 * using the section table.
 */
using System.IO;
using System.Reflection.PortableExecutable;

namespace Native.Storage
{
    /// <summary>
    /// Reads the PE headers of an output image.
    /// </summary>
    internal sealed class ImageReader
    {
        internal readonly Image Image;
        private readonly PEHeaders headers;

        internal ImageReader(string fileName)
        {
            // The stream is closed once the headers are read, so later lookups use only the parsed
            // headers and do not reopen the file.
            using (FileStream stream = File.OpenRead(fileName))
            {
                this.headers = new PEHeaders(stream);
            }
            this.Image = new Image((uint)headers.PEHeader.DebugTableDirectory.RelativeVirtualAddress);
        }

        /// <summary>
        /// Turns an RVA into a file offset through the section that holds it.
        /// </summary>
        internal uint ResolveVirtualAddress(uint rva)
        {
            // GetContainingSectionIndex returns -1 when no section holds the RVA, and indexing
            // with -1 then throws.
            SectionHeader section = headers.SectionHeaders[headers.GetContainingSectionIndex((int)rva)];
            // Example: RVA 0x2100 in a section with VirtualAddress 0x2000 and PointerToRawData
            // 0x400 gives 0x100 + 0x400 = 0x500.
            return rva - (uint)section.VirtualAddress + (uint)section.PointerToRawData;
        }
    }

    internal sealed class Image
    {
        internal readonly ImageHeader Header = new ImageHeader();

        internal Image(uint debugDirectoryAddress)
        {
            Header.DebugDirectory.VirtualAddress = debugDirectoryAddress;
        }
    }

    internal sealed class ImageHeader
    {
        internal DataDirectory DebugDirectory;
    }

    internal struct DataDirectory
    {
        internal uint VirtualAddress;
    }
}

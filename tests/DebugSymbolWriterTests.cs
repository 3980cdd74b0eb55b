/*
 * Drives DebugSymbolWriter against the recording SymbolSink. The tests check the call order for a
 * MethodBodyInfo and a MethodDebugInfo, and that a method with no documents yields no calls. They
 * check that Dispose writes Update's record into a copied image, sets the entry point and seals
 * the sink. A last test checks the field order DebugDirectoryEntry reads from a byte record.
 */
using System;
using System.IO;
using System.Reflection.PortableExecutable;
using Native.Storage;
using Xunit;

namespace Tests
{
    // One class, so the tests that move the shared document counter do not run at once.
    public class DebugSymbolWriterTests
    {
        private const string CSharp = "3f5162f8-07c6-11d3-9053-00c04fa302a1";

        private static DocumentSpan Span(DocumentRef source, int line)
        {
            return new DocumentSpan { Source = source, StartLine = line, StartColumn = 1, EndLine = line, EndColumn = 9 };
        }

        [Fact]
        public void WriteMethodBodyNamesDocumentsInTurnAndEndsTheScopeAfterTheLastInstruction()
        {
            var source = new DocumentRef { Url = "body.cs", Language = CSharp };
            var info = new MethodBodyInfo { Method = new MethodMember { Metadata = new MetadataToken(0x06000001) }, LocalVarToken = 0x11000001 };
            info.SequencePoints.Add(new SequencePoint { Offset = 0, Size = 2, Document = Span(source, 3) });
            info.SequencePoints.Add(new SequencePoint { Offset = 2, Size = 1, Document = Span(source, 4) });
            // This point has no Document, so it adds no sequence point, yet its Size still counts:
            // the scope is expected to end at 3 + 5 = 8.
            info.SequencePoints.Add(new SequencePoint { Offset = 3, Size = 5 });
            info.Variables.Add(new ScopeInfo { Name = "total", Index = 1 });
            var sink = new SymbolSink();
            var writer = new DebugSymbolWriter(new WriterContext { IsRuntimePortablePdb = true, IncludeLocals = true }, sink, null);
            // body.cs is expected to be named c plus the shared counter's current value, so the
            // counter is read before WriteMethod moves it.
            string name = "c" + DebugSymbolWriter.documentCounter;

            writer.WriteMethod(info);

            // 100663297 and 285212673 are the tokens 0x06000001 and 0x11000001 in decimal. The
            // local is expected at address 1, its Index, over offsets 0 to 8.
            Assert.Equal(new[]
            {
                "document " + name + " " + CSharp + " " + Guid.Empty + " " + Guid.Empty,
                "method 100663297",
                "scope 0",
                "point " + name + " 0 3:1-3:9",
                "point " + name + " 2 4:1-4:9",
                "local total 285212673 ILOffset 1 0-8",
                "end scope 8",
                "end method",
            }, sink.Calls);
            Assert.Equal(name, DebugSymbolWriter.documentAliases["body.cs"]);
        }

        [Fact]
        public void WriteMethodDebugInfoDefinesEachUrlOnceAndLeavesLocalsOut()
        {
            var info = new MethodDebugInfo { MethodToken = new MetadataToken(0x06000003), CodeSize = 12, LocalVarToken = new MetadataToken(0x11000002) };
            info.SequencePoints.Add(new SequencePoint { Offset = 4, Document = Span(new DocumentRef { Url = "debug.cs" }, 7) });
            info.Variables.Add(new ScopeInfo { Name = "unused" });
            var sink = new SymbolSink();
            var writer = new DebugSymbolWriter(new WriterContext(), sink, null);

            writer.WriteMethod(info);
            // Writing the same method twice must still define debug.cs only once.
            writer.WriteMethod(info);

            Assert.Single(sink.Calls.FindAll(c => c.StartsWith("document debug.cs ")));
            // The first write made six calls: document, method, scope, point, end scope and end
            // method. GetRange(6, 5) therefore takes the second write's five calls. Its scope ends
            // at CodeSize 12, since the point has no size.
            Assert.Equal(new[] { "method 100663299", "scope 0", "point debug.cs 4 7:1-7:9", "end scope 12", "end method" }, sink.Calls.GetRange(6, 5));
            Assert.DoesNotContain(sink.Calls, c => c.StartsWith("local"));
        }

        [Fact]
        public void WriteMethodBodySkipsAMethodWithoutDocuments()
        {
            // No point has a Document, so not even the method may reach the sink.
            var info = new MethodBodyInfo { Method = new MethodMember() };
            info.SequencePoints.Add(new SequencePoint { Offset = 0, Size = 1 });
            var sink = new SymbolSink();

            new DebugSymbolWriter(new WriterContext(), sink, null).WriteMethod(info);

            Assert.Empty(sink.Calls);
        }

        [Fact]
        public void DisposeStampsTheIdentityAfterTheDebugDirectoryAndSetsTheEntryPoint()
        {
            string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dll");
            // Dispose writes into the image, so a temporary copy of this assembly is used and
            // deleted in the finally block.
            File.Copy(typeof(DebugSymbolWriter).Assembly.Location, image);
            try
            {
                var context = new WriterContext { Reader = new ImageReader(image) };
                context.Module.EntryPoint = new MethodMember { Metadata = new MetadataToken(0x06000002) };
                var sink = new SymbolSink();

                new DebugSymbolWriter(context, sink, image).Dispose();

                int offset;
                using (FileStream stream = File.OpenRead(image))
                {
                    var headers = new PEHeaders(stream);
                    // TryGetDirectoryOffset maps the debug directory RVA to a file offset without
                    // going through ImageReader, which checks that arithmetic.
                    Assert.True(headers.TryGetDirectoryOffset(headers.PEHeader.DebugTableDirectory, out offset));
                }
                PdbIdentity identity;
                // The sink's calls are unchanged since Dispose, so Update gives the same bytes
                // Dispose was expected to write.
                byte[] expected = sink.Update(out identity);
                byte[] written = new byte[expected.Length];
                Array.Copy(File.ReadAllBytes(image), offset + 28, written, 0, written.Length);
                Assert.Equal(expected, written);
                Assert.Contains("entry point 100663298", sink.Calls);
                Assert.True(sink.Sealed);
            }
            finally
            {
                File.Delete(image);
            }
        }

        [Fact]
        public void DebugDirectoryEntryReadsTheRecordInOrder()
        {
            // Little-endian fields: 1, then 2, then 0x00000103 = 259, then 4 and 5 as 16-bit
            // values, then the zero-ended name cv.
            byte[] record = { 1, 0, 0, 0, 2, 0, 0, 0, 3, 1, 0, 0, 4, 0, 5, 0, (byte)'c', (byte)'v', 0 };
            uint sequence;

            // The second 32-bit field comes back through the out parameter, not as a member of the
            // entry.
            var entry = new Native.Storage.DebugDirectoryEntry(new ByteReader(record), out sequence);

            Assert.Equal(1u, entry.Characteristics);
            Assert.Equal(2u, sequence);
            Assert.Equal(259u, entry.PointerToRawData);
            Assert.Equal(4, entry.MajorVersion);
            Assert.Equal(5u, entry.SizeOfData);
            Assert.Equal("cv", entry.Name);
        }
    }
}

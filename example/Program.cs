/*
 * Copies the input assembly to the output path, records the input's entry-point token, and writes
 * debug information for two made-up methods through DebugSymbolWriter into a SymbolSink. After
 * disposing the writer, it prints each call the sink received. It then reads the output file from
 * 28 bytes past the debug directory's file offset and prints as many bytes as Update returns.
 */
using System;
using System.IO;
using System.Reflection;
using Native.Storage;

namespace Example
{
    /// <summary>
    /// Writes the debug information of two methods for a copy of a built assembly, then prints
    /// what reached the symbol writer and the identity stamped into the copy.
    /// Usage: Example.exe INPUT-ASSEMBLY OUTPUT-IMAGE
    /// </summary>
    internal static class Program
    {
        private const string CSharp = "3f5162f8-07c6-11d3-9053-00c04fa302a1";

        private static void Main(string[] args)
        {
            // Passing true overwrites an existing output; the reader and writer below work on this
            // copy, args[1], not on the input.
            File.Copy(args[0], args[1], true);

            var context = new WriterContext { IncludeLocals = true, Reader = new ImageReader(args[1]) };
            // LoadFile needs an absolute path. EntryPoint is null for a library, and then no entry
            // point is recorded.
            MethodInfo main = Assembly.LoadFile(Path.GetFullPath(args[0])).EntryPoint;
            if (main != null)
            {
                context.Module.EntryPoint = new MethodMember { Metadata = new MetadataToken(main.MetadataToken) };
            }
            var sink = new SymbolSink();
            var writer = new DebugSymbolWriter(context, sink, args[1]);

            var program = new DocumentRef { Url = "Program.cs", Language = CSharp };
            var helpers = new DocumentRef { Url = "Helpers.cs", Language = CSharp };

            var body = new MethodBodyInfo { Method = new MethodMember { Metadata = new MetadataToken(0x06000001) }, LocalVarToken = 0x11000001 };
            body.SequencePoints.Add(new SequencePoint { Offset = 0, Size = 6, Document = Span(program, 10) });
            body.SequencePoints.Add(new SequencePoint { Offset = 6, Size = 5, Document = Span(helpers, 4) });
            body.Variables.Add(new ScopeInfo { Name = "count", Index = 0 });
            writer.WriteMethod(body);

            // These points have no Size, so CodeSize 14 gives the method's length.
            var debug = new MethodDebugInfo { MethodToken = new MetadataToken(0x06000002), CodeSize = 14 };
            debug.SequencePoints.Add(new SequencePoint { Offset = 0, Document = Span(helpers, 8) });
            debug.SequencePoints.Add(new SequencePoint { Offset = 7, Document = Span(program, 12) });
            writer.WriteMethod(debug);

            writer.Dispose();

            foreach (string call in sink.Calls)
            {
                Console.WriteLine(call);
            }
            PdbIdentity identity;
            int length = sink.Update(out identity).Length;
            // A debug directory entry is 28 bytes long, so this offset lies just past the first
            // entry.
            int offset = (int)context.Reader.ResolveVirtualAddress(context.Reader.Image.Header.DebugDirectory.VirtualAddress) + 28;
            Console.WriteLine("stamped at " + offset + ": " + BitConverter.ToString(File.ReadAllBytes(args[1]), offset, length));
        }

        private static DocumentSpan Span(DocumentRef source, int line)
        {
            return new DocumentSpan { Source = source, StartLine = line, StartColumn = 9, EndLine = line, EndColumn = 30 };
        }
    }
}

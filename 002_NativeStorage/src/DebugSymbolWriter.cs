/*
 * Turns per-method debug information (sequence points, a whole-method scope and locals) into calls
 * on an ISymbolSink, then finishes the output when disposed. Both WriteMethod overloads follow the
 * same sink sequence: OpenMethod, OpenScope at offset 0, sequence points, locals, CloseScope at
 * the end offset, then EmitMethod. Source documents are defined in the sink on first use and
 * cached by URL. In runtime portable PDB mode, document names come from a static counter and a
 * static alias map that every instance shares. Dispose sets the entry point, writes the sink's
 * Update bytes into the output file and then seals the sink, so it belongs after the last
 * WriteMethod.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics.SymbolStore;
using System.Security.Cryptography;

namespace Native.Storage
{
    //
    // Methods for supporting debugging
    //
    public sealed class DebugSymbolWriter : IPdbWriter, IDisposable
    {
        /// <summary>
        /// Supplies the IncludeLocals and IsRuntimePortablePdb switches, the module entry point,
        /// and the image reader used to locate the debug directory.
        /// </summary>
        private readonly WriterContext file;

        private readonly ISymbolSink documentWriter;
        /// <summary>
        /// Keyed by document URL, so each source document is defined in the sink only once per
        /// writer instance.
        /// </summary>
        private readonly Dictionary<string, SourceDocument> documents;

        /// <summary>
        /// The output image that SaveChecksum reopens to overwrite bytes in place.
        /// </summary>
        private string outputFilename;

        internal DebugSymbolWriter(WriterContext file, ISymbolSink documentWriter, string filename)
        {
            this.file = file;
            this.documentWriter = documentWriter;
            this.documents = new Dictionary<string, SourceDocument>();
            this.outputFilename = filename;
        }
        /// <summary>
        /// Static, so numbering continues across writer instances: the first generated name is c0,
        /// the next c1, and so on.
        /// </summary>
        public static int documentCounter = 0;
        /// <summary>
        /// Keeps only the first generated name for a URL, because ContainsKey skips later additions
        /// for the same URL.
        /// </summary>
        public static Dictionary<string, string> documentAliases = new Dictionary<string, string>();

        /// <summary>
        /// Returns true whatever Update yields.
        /// </summary>
        public bool TryGetSymbolBytes(out PdbIdentity identity, out byte[] data)
        {
            data = this.documentWriter.Update(out identity);

            return true;
        }



        public void WriteMethod(MethodBodyInfo info)
        {

            var method = info.Method.Metadata;

            var methodToken = new SymbolToken(method.ToInt32());

            // Only points with a non-null Document are kept, and each of their documents is
            // defined as a side effect.
            var entries = GetSequencePoints(info);

            // If no point has a document, nothing is opened in the sink for this method.
            if (entries.Count == 0)
            {
                //no symbols, bail
                return;
            }

            int methodStartOffset = 0;

            //hopefully to be the last entry, presumably last is not null !
            var lastSeqPoint = info.SequencePoints[info.SequencePoints.Count - 1];
            // Uses the last entry of the unfiltered list, so a final point at offset 40 with size
            // 2 gives a scope end of 42.
            int methodEndOffset = lastSeqPoint.Offset + lastSeqPoint.GetSize();

            // value must be from token deduced
            documentWriter.OpenMethod(methodToken);

            //An extra scope covering the entire method is opened, because we don't know
            //if the user has put a local scope starting at offset 0 as well
            documentWriter.OpenScope(methodStartOffset);

            // Sequence points and locals are both written inside the open whole-method scope,
            // which is closed only after them.
            WriteSequencePoints(entries);
            WriteScopeAndLocals(info, methodStartOffset, methodEndOffset);

            documentWriter.CloseScope(methodEndOffset);

            documentWriter.EmitMethod();

        }

        private SequencePointList<SequencePoint> GetSequencePoints(MethodBodyInfo info)
        {
            var entries = new SequencePointList<SequencePoint>();

            foreach (SequencePoint sp in info.SequencePoints)
            {
                var doc = sp.Document;
                if (doc != null)
                {
                    this.GetDocument(doc.Source);
                    entries.Add(sp);
                }
            }
            return entries;
        }

        /// <summary>
        /// Each local gets the same signature token and the whole-method offset range, because no
        /// per-local range is used.
        /// </summary>
        private void WriteScopeAndLocals(MethodBodyInfo info, int scopeStart, int scopeEnd)
        {
            if (!info.HasVariables)
            {
                return;
            }

            var localToken = new SymbolToken(info.LocalVarToken);
            var variables = info.Variables;
            for (int i = 0; i < variables.Count; i++)
            {
                var local = variables[i];
                this.WriteLocal(local, localToken, scopeStart, scopeEnd);
            }
        }

        /// <summary>
        /// Each point becomes its own DefineSequencePoints call with one-element arrays; the offset
        /// comes from the entry and the line and column span from its document reference.
        /// </summary>
        private void WriteSequencePoints(SequencePointList<SequencePoint> entries)
        {
            for (int index = 0; index < entries.Count; index++)
            {
                var entry = entries[index];
                var doc = entry.Document;
                var sDoc = this.GetDocument(doc.Source);

                int[] offsets = new int[1];
                offsets[0] = entry.Offset;
                int[] lines = new int[1];
                lines[0] = doc.StartLine;
                int[] cols = new int[1];
                cols[0] = doc.StartColumn;
                int[] endLines = new int[1];
                endLines[0] = doc.EndLine;
                int[] endCols = new int[1];
                endCols[0] = doc.EndColumn;

                documentWriter.DefineSequencePoints(sDoc, offsets, lines, cols, endLines, endCols);
            }
        }

        /// <summary>
        /// Does nothing when IncludeLocals is off; otherwise the name and slot index come from the
        /// ScopeInfo cast, with an IL-offset address kind.
        /// </summary>
        private void WriteLocal(LocalScope local, SymbolToken localToken, int fallbackStart, int fallbackEnd)
        {
            if (!this.file.IncludeLocals)
            {
                return;
            }

            documentWriter.DefineLocalVariable(((ScopeInfo)local).Name, ScopeKind.None, localToken, SymAddressKind.ILOffset, ((ScopeInfo)local).Index, 0, 0, fallbackStart, fallbackEnd);

        }


        /// <summary>
        /// A 16-byte MD5 digest, written as two lowercase hex digits per byte after a leading 'c',
        /// gives a 33-character name.
        /// </summary>
        internal static string ComputeMd5Name(string toEncode)
        {
            MD5 md5Hash = MD5.Create();

            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(toEncode));

            StringBuilder sBuilder = new StringBuilder();
            sBuilder.Append('c');
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            return sBuilder.ToString();
        }

        /// <summary>
        /// Returns null for a null reference; otherwise returns the cached document or defines a
        /// new one and caches it.
        /// </summary>
        private SourceDocument GetDocument(DocumentRef doc)
        {
            if (doc == null)
            {
                return null;
            }
            else
            {
                SourceDocument result;
                if (documents.TryGetValue(doc.Url, out result))
                    return result;

                var documentName = doc.Url;
                // The URL is replaced by a counter-based name. Because the cache is per instance
                // and the counter is static, the same URL seen by another writer gets a new name,
                // while the alias map keeps the first one.
                if (file.IsRuntimePortablePdb)
                {
                    documentName = "c" + (documentCounter).ToString();
                    documentCounter++;
                    if (!documentAliases.ContainsKey(doc.Url))
                    {
                        documentAliases.Add(doc.Url, documentName);
                    }
                }

                // Language, vendor and document type are converted to GUIDs for the sink.
                result = documentWriter.DefineDocument(documentName, ValueConverter.ToGuid(doc.Language), ValueConverter.ToGuid(doc.LanguageVendor), ValueConverter.ToGuid(doc.DocumentType));
                documents[doc.Url] = result;
                return result;
            }
        }

        /// <summary>
        /// Unlike the other overload, the end offset is CodeSize, and there is no early return when
        /// there are no sequence points.
        /// </summary>
        public void WriteMethod(MethodDebugInfo symbols)
        {
            var methodToken = new SymbolToken(symbols.MethodToken.ToInt32());

            int methodStartOffset = 0;
            int methodEndOffset = symbols.CodeSize;


            // value must be from token deduced
            documentWriter.OpenMethod(methodToken);

            //An extra scope covering the entire method is opened, because we don't know
            //if the user has put a local scope starting at offset 0 as well
            documentWriter.OpenScope(methodStartOffset);

            WriteSequencePoints(symbols);
            WriteScopeAndLocals(symbols, methodStartOffset, methodEndOffset);

            documentWriter.CloseScope(methodEndOffset);

            documentWriter.EmitMethod();

        }

        /// <summary>
        /// Points are passed on unfiltered, in list order, one call per point.
        /// </summary>
        private void WriteSequencePoints(MethodDebugInfo symbols)
        {
            var entries = symbols.SequencePoints;

            for (int index = 0; index < entries.Count; index++)
            {
                var entry = entries[index];
                var doc = entry.Document;
                var sDoc = this.GetDocument(doc.Source);

                int[] offsets = new int[1];
                offsets[0] = entry.Offset;
                int[] lines = new int[1];
                lines[0] = doc.StartLine;
                int[] cols = new int[1];
                cols[0] = doc.StartColumn;
                int[] endLines = new int[1];
                endLines[0] = doc.EndLine;
                int[] endCols = new int[1];
                endCols[0] = doc.EndColumn;

                documentWriter.DefineSequencePoints(sDoc, offsets, lines, cols, endLines, endCols);
            }
        }

        private void WriteScopeAndLocals(MethodDebugInfo symbols, int scopeStart, int scopeEnd)
        {
            if (!symbols.HasVariables)
            {
                return;
            }

            // The token is built with ToInt32 here, whereas the other overload takes LocalVarToken
            // directly.
            var localToken = new SymbolToken(symbols.LocalVarToken.ToInt32());
            var localVariables = symbols.Variables;
            for (int i = 0; i < localVariables.Count; i++)
            {
                var local = localVariables[i];
                this.WriteLocal(local, localToken, scopeStart, scopeEnd);
            }
        }

        /// <summary>
        /// Seal comes last, so the entry point and checksum steps can still use the sink.
        /// </summary>
        public void Dispose()
        {
            var entryPoint = this.file.Module.EntryPoint;
            if (entryPoint != null)
            {
                documentWriter.SetUserEntryPoint(new SymbolToken(entryPoint.Metadata.ToInt32()));
            }

            SaveChecksum();

            documentWriter.Seal();
        }

        /// <summary>
        /// The bytes returned by Update are written 28 bytes past the file offset of the debug
        /// directory. For example, a directory at file offset 0x400 gives a write at 0x41C.
        /// </summary>
        private void SaveChecksum()
        {
            //save Checksum
            PdbIdentity identity;
            var data = this.documentWriter.Update(out identity);

            var debugAddress = this.file.Reader.Image.Header.DebugDirectory.VirtualAddress;
            // The directory's virtual address must be mapped to a raw file offset before seeking.
            var fileOffset = this.file.Reader.ResolveVirtualAddress(debugAddress);

            //The position in the file that we need to seek to right before the checksum
            uint posSeek = 28;

            long seekOffset = fileOffset + posSeek;
            // FileMode.Open needs the file to exist already. Bytes at the position are overwritten
            // rather than inserted.
            using (var fsEdit = new FileStream(this.outputFilename, FileMode.Open, FileAccess.Write))
            {
                //Write the new checksum to the file
                BinaryWriter bw = new BinaryWriter(fsEdit);
                bw.BaseStream.Position = seekOffset;
                bw.Write(data);
            }
        }
    }
}

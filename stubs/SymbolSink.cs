// Stand-in for the native symbol writer, which cannot be had here. It keeps, as one line a
// call, the documents, methods, scopes, sequence points, locals and entry point it is given;
// Update returns an identity record whose GUID is the MD5 of those lines. It writes no file.
using System;
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;
using System.Security.Cryptography;
using System.Text;

namespace Native.Storage
{
    internal sealed class SymbolSink : ISymbolSink
    {
        internal readonly List<string> Calls = new List<string>();
        internal bool Sealed;
        private int scopes;

        public SourceDocument DefineDocument(string url, Guid language, Guid languageVendor, Guid documentType)
        {
            Calls.Add("document " + url + " " + language + " " + languageVendor + " " + documentType);
            return new SourceDocument(url);
        }

        public void OpenMethod(SymbolToken method)
        {
            Calls.Add("method " + method.GetToken());
        }

        public int OpenScope(int startOffset)
        {
            Calls.Add("scope " + startOffset);
            return scopes++;
        }

        public void CloseScope(int endOffset)
        {
            Calls.Add("end scope " + endOffset);
        }

        public void DefineSequencePoints(SourceDocument document, int[] offsets, int[] lines, int[] columns, int[] endLines, int[] endColumns)
        {
            for (int i = 0; i < offsets.Length; i++)
            {
                Calls.Add("point " + document.Url + " " + offsets[i] + " " + lines[i] + ":" + columns[i] + "-" + endLines[i] + ":" + endColumns[i]);
            }
        }

        public void DefineLocalVariable(string name, ScopeKind attributes, SymbolToken signature, SymAddressKind addressKind, int address1, int address2, int address3, int startOffset, int endOffset)
        {
            Calls.Add("local " + name + " " + signature.GetToken() + " " + addressKind + " " + address1 + " " + startOffset + "-" + endOffset);
        }

        public void EmitMethod()
        {
            Calls.Add("end method");
        }

        public void SetUserEntryPoint(SymbolToken entryPoint)
        {
            Calls.Add("entry point " + entryPoint.GetToken());
        }

        /// <summary>
        /// "RSDS", the 16-byte MD5 of the calls kept so far, then age 1.
        /// </summary>
        public byte[] Update(out PdbIdentity identity)
        {
            identity = new PdbIdentity();
            byte[] record = new byte[24];
            Encoding.ASCII.GetBytes("RSDS").CopyTo(record, 0);
            using (MD5 md5 = MD5.Create())
            {
                md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", Calls))).CopyTo(record, 4);
            }
            BitConverter.GetBytes(1).CopyTo(record, 20);
            return record;
        }

        public void Seal()
        {
            Sealed = true;
        }
    }
}

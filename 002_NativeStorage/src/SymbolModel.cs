/*
 * Declares the records a debug symbol writer reads and the sink it reports to. A method record
 * carries a token, sequence points and local scopes. A sequence point may point at a span in a
 * source document. ISymbolSink receives documents, methods, scopes, points and locals, and returns
 * from Update the identity record as bytes. WriterContext carries the options and the image reader
 * for one writing run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;

namespace Native.Storage
{
    /// <summary>
    /// A writer of the symbol file that goes with an output image.
    /// </summary>
    public interface IPdbWriter
    {
    }

    /// <summary>
    /// The native symbol writer that DebugSymbolWriter hands each document, method, scope,
    /// sequence point and local to.
    /// </summary>
    internal interface ISymbolSink
    {
        /// <summary>
        /// The returned handle is what DefineSequencePoints takes back, so each batch of points
        /// belongs to one document.
        /// </summary>
        SourceDocument DefineDocument(string url, Guid language, Guid languageVendor, Guid documentType);
        void OpenMethod(SymbolToken method);
        int OpenScope(int startOffset);
        void CloseScope(int endOffset);
        /// <summary>
        /// The five arrays are parallel: entry i of each describes the same point, so all must be
        /// as long as offsets.
        /// </summary>
        void DefineSequencePoints(SourceDocument document, int[] offsets, int[] lines, int[] columns, int[] endLines, int[] endColumns);
        void DefineLocalVariable(string name, ScopeKind attributes, SymbolToken signature, SymAddressKind addressKind, int address1, int address2, int address3, int startOffset, int endOffset);
        void EmitMethod();
        void SetUserEntryPoint(SymbolToken entryPoint);
        byte[] Update(out PdbIdentity identity);
        void Seal();
    }

    internal sealed class WriterContext
    {
        internal bool IncludeLocals;
        internal bool IsRuntimePortablePdb;
        internal ModuleInfo Module = new ModuleInfo();
        internal ImageReader Reader;
    }

    internal sealed class ModuleInfo
    {
        /// <summary>
        /// Stays null unless set; the example sets it only when the loaded assembly has an entry
        /// point.
        /// </summary>
        internal MethodMember EntryPoint;
    }

    /// <summary>
    /// Wraps a raw 32-bit token and returns it unchanged; 0x06000001 comes back as 100663297.
    /// </summary>
    internal struct MetadataToken
    {
        private readonly int value;

        internal MetadataToken(int value)
        {
            this.value = value;
        }

        internal int ToInt32()
        {
            return value;
        }
    }

    internal sealed class MethodMember
    {
        internal MetadataToken Metadata;
    }

    /// <summary>
    /// Holds the method and the local-signature token as plain values, with each sequence point
    /// carrying its own Size. MethodDebugInfo instead holds MetadataToken values and one CodeSize
    /// for the whole method.
    /// </summary>
    public sealed class MethodBodyInfo
    {
        internal MethodMember Method;
        internal SequencePointList<SequencePoint> SequencePoints = new SequencePointList<SequencePoint>();
        internal int LocalVarToken;
        internal List<LocalScope> Variables = new List<LocalScope>();

        internal bool HasVariables
        {
            get { return Variables.Count > 0; }
        }
    }

    public sealed class MethodDebugInfo
    {
        internal MetadataToken MethodToken;
        internal int CodeSize;
        internal SequencePointList<SequencePoint> SequencePoints = new SequencePointList<SequencePoint>();
        internal MetadataToken LocalVarToken;
        internal List<LocalScope> Variables = new List<LocalScope>();

        internal bool HasVariables
        {
            get { return Variables.Count > 0; }
        }
    }

    internal sealed class SequencePointList<T> : List<T>
    {
    }

    /// <summary>
    /// An instruction at an IL offset; Document is null where no source line starts there.
    /// </summary>
    internal sealed class SequencePoint
    {
        /// <summary>
        /// Offset plus Size is the first IL offset after the instruction; for example, 6 and 5 give
        /// 11.
        /// </summary>
        internal int Offset;
        internal int Size;
        internal DocumentSpan Document;

        internal int GetSize()
        {
            return Size;
        }
    }

    internal sealed class DocumentSpan
    {
        internal DocumentRef Source;
        internal int StartLine;
        internal int StartColumn;
        internal int EndLine;
        internal int EndColumn;
    }

    /// <summary>
    /// Language, LanguageVendor and DocumentType hold GUIDs in text form.
    /// </summary>
    internal sealed class DocumentRef
    {
        internal string Url;
        internal string Language;
        internal string LanguageVendor;
        internal string DocumentType;
    }

    internal static class ValueConverter
    {
        /// <summary>
        /// A null or empty value gives Guid.Empty.
        /// </summary>
        internal static Guid ToGuid(string value)
        {
            // Any other text must parse as a GUID, or the Guid constructor throws FormatException.
            return string.IsNullOrEmpty(value) ? Guid.Empty : new Guid(value);
        }
    }

    internal class LocalScope
    {
    }

    internal sealed class ScopeInfo : LocalScope
    {
        internal string Name;
        internal int Index;
    }

    internal enum ScopeKind
    {
        None = 0
    }

    public struct PdbIdentity
    {
    }

    /// <summary>
    /// Url is fixed at construction and is how the sink names the document in each batch of points.
    /// </summary>
    internal sealed class SourceDocument
    {
        internal readonly string Url;

        internal SourceDocument(string url)
        {
            this.Url = url;
        }
    }
}

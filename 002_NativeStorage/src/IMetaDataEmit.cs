/*
 * Declares a COM import of the metadata emitter interface, alongside data-only structs and enums
 * for Native.Storage. The interface carries ComImport, a fixed Guid and IUnknown-based layout. The
 * runtime therefore resolves each method by its declared position in the vtable rather than by
 * name, and each call goes straight to the native object behind the interface pointer. The structs
 * and enums carry no behavior. Default struct instances hold zero numbers and null arrays and
 * strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Native.Storage
{
	internal struct Snapshot
	{
		internal UInt32 Begin;
		internal UInt32 Finish;
		internal UInt16 Level;
		internal String Name;
	}

	internal struct Marker
	{
		internal UInt32 Position;
	}

	internal struct Vector2f
	{
		internal Single Horizontal;
		internal Single Vertical;
	}

	internal struct Envelope
	{
		internal UInt32 Serial;
		internal UInt32 Epoch;
		internal UInt16 Scale;
		internal UInt16 Level;
		internal Byte Flag;
		internal Byte[] Payload;
		internal String Title;
	}

	internal struct Packet
	{
		internal UInt16 Major;
		internal UInt16 Minor;
		internal UInt32 Size;
		internal Byte[] Data;
		internal String Name;
	}

	internal struct DataHolder
	{
		internal Byte[] Bytes;
	}

	/// <summary>
	/// Member order must match the native vtable slot order exactly: inserting, removing or
	/// reordering a method shifts every later slot, so calls land on the wrong native method. No
	/// method carries PreserveSig, so the runtime treats each native return as an HRESULT and
	/// throws on a failure code. It also turns the declared UInt32 return into the trailing out
	/// value.
	/// </summary>
	[ComImport]
	[Guid ("BA3FEE4C-ECB9-4e41-83B7-183FA41CD859")]
	[InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IMetaDataEmit
	{
		void SetModuleProps (String szName);
		void Save (String szFile, UInt32 dwSaveFlags);
		/// <summary>
		/// pIStream is a raw COM pointer passed as IntPtr, so interop does no reference counting
		/// for it. The caller keeps that stream alive for the whole call.
		/// </summary>
		void SaveToStream (IntPtr pIStream, UInt32 dwSaveFlags);
		UInt32 GetSaveSize (UInt32 fSave);
		/// <summary>
		/// Name and array arguments typed IntPtr, such as szTypeDef and rtkImplements, pass through
		/// untouched by the marshaller. The caller allocates, fills and frees that memory itself.
		/// </summary>
		UInt32 DefineTypeDef (IntPtr szTypeDef, UInt32 dwTypeDefFlags, UInt32 tkExtends, IntPtr rtkImplements);
		UInt32 DefineNestedType (IntPtr szTypeDef, UInt32 dwTypeDefFlags, UInt32 tkExtends, IntPtr rtkImplements, UInt32 tdEncloser);
		/// <summary>
		/// Object parameters marked IUnknown pass any COM-visible object as its IUnknown pointer.
		/// In marks this one as input only.
		/// </summary>
		void SetHandler ([MarshalAs (UnmanagedType.IUnknown)] [In] Object pUnk);
		/// <summary>
		/// Signature blobs travel as a pointer plus a byte count (pvSigBlob, cbSigBlob). The count
		/// must match the bytes the pointer actually covers: a 6-byte signature passes cbSigBlob 6.
		/// </summary>
		UInt32 DefineMethod (UInt32 td, IntPtr szName, UInt32 dwMethodFlags, IntPtr pvSigBlob, UInt32 cbSigBlob, UInt32 ulCodeRVA, UInt32 dwImplFlags);
		void DefineMethodImpl (UInt32 td, UInt32 tkBody, UInt32 tkDecl);
		UInt32 DefineTypeRefByName (UInt32 tkResolutionScope, IntPtr szName);
		UInt32 DefineImportType (IntPtr pAssemImport, IntPtr pbHashValue, UInt32 cbHashValue, ItemIdentifier pImport, UInt32 tdImport, IntPtr pAssemEmit);
		/// <summary>
		/// Unlike DefineTypeRefByName, this method takes its name as a String. The runtime marshals
		/// it with its default for COM interface strings, so the caller keeps no buffer of its own.
		/// </summary>
		UInt32 DefineMemberRef (UInt32 tkImport, String szName, IntPtr pvSigBlob, UInt32 cbSigBlob);
		UInt32 DefineImportMember (IntPtr pAssemImport, IntPtr pbHashValue, UInt32 cbHashValue, ItemIdentifier pImport, UInt32 mbMember, IntPtr pAssemEmit, UInt32 tkParent);
		UInt32 DefineEvent (UInt32 td, String szEvent, UInt32 dwEventFlags, UInt32 tkEventType, UInt32 mdAddOn, UInt32 mdRemoveOn, UInt32 mdFire, IntPtr rmdOtherMethods);
		void SetClassLayout (UInt32 td, UInt32 dwPackSize, IntPtr rFieldOffsets, UInt32 ulClassSize);
		void DeleteClassLayout (UInt32 td);
		void SetFieldMarshal (UInt32 tk, IntPtr pvNativeType, UInt32 cbNativeType);
		void DeleteFieldMarshal (UInt32 tk);
		UInt32 DefinePermissionSet (UInt32 tk, UInt32 dwAction, IntPtr pvPermission, UInt32 cbPermission);
		void SetRVA (UInt32 md, UInt32 ulRVA);
		UInt32 GetTokenFromSig (IntPtr pvSig, UInt32 cbSig);
		UInt32 DefineModuleRef (String szName);
		void SetParent (UInt32 mr, UInt32 tk);
		UInt32 GetTokenFromTypeSpec (IntPtr pvSig, UInt32 cbSig);
		/// <summary>
		/// Writes into a caller-owned buffer of cbData bytes. pbData must stay valid, for example
		/// pinned, until the call returns. GetSaveSize gives a byte count that can size that
		/// buffer.
		/// </summary>
		void SaveToMemory (IntPtr pbData, UInt32 cbData);
		/// <summary>
		/// cchString counts characters, not bytes, so a five-character string passes 5.
		/// </summary>
		UInt32 DefineUserString (String szString, UInt32 cchString);
		void DeleteToken (UInt32 tkObj);
		void SetMethodProps (UInt32 md, UInt32 dwMethodFlags, UInt32 ulCodeRVA, UInt32 dwImplFlags);
		void SetTypeDefProps (UInt32 td, UInt32 dwTypeDefFlags, UInt32 tkExtends, IntPtr rtkImplements);
		void SetEventProps (UInt32 ev, UInt32 dwEventFlags, UInt32 tkEventType, UInt32 mdAddOn, UInt32 mdRemoveOn, UInt32 mdFire, IntPtr rmdOtherMethods);
		UInt32 SetPermissionSetProps (UInt32 tk, UInt32 dwAction, IntPtr pvPermission, UInt32 cbPermission);
		void DefinePinvokeMap (UInt32 tk, UInt32 dwMappingFlags, String szImportName, UInt32 mrImportDLL);
		void SetPinvokeMap (UInt32 tk, UInt32 dwMappingFlags, String szImportName, UInt32 mrImportDLL);
		void DeletePinvokeMap (UInt32 tk);
		/// <summary>
		/// Attribute values go in as a raw blob pointer with its byte length, in the same way as
		/// signatures.
		/// </summary>
		UInt32 DefineCustomAttribute (UInt32 tkOwner, UInt32 tkCtor, IntPtr pCustomAttribute, UInt32 cbCustomAttribute);
		void SetCustomAttributeValue (UInt32 pcv, IntPtr pCustomAttribute, UInt32 cbCustomAttribute);
		UInt32 DefineField (UInt32 td, String szName, UInt32 dwFieldFlags, IntPtr pvSigBlob, UInt32 cbSigBlob, UInt32 dwCPlusTypeFlag, IntPtr pValue, UInt32 cchValue);
		UInt32 DefineProperty (UInt32 td, String szProperty, UInt32 dwPropFlags, IntPtr pvSig, UInt32 cbSig, UInt32 dwCPlusTypeFlag, IntPtr pValue, UInt32 cchValue, UInt32 mdSetter, UInt32 mdGetter, IntPtr rmdOtherMethods);
		UInt32 DefineParam (UInt32 md, UInt32 ulParamSeq, String szName, UInt32 dwParamFlags, UInt32 dwCPlusTypeFlag, IntPtr pValue, UInt32 cchValue);
		void SetFieldProps (UInt32 fd, UInt32 dwFieldFlags, UInt32 dwCPlusTypeFlag, IntPtr pValue, UInt32 cchValue);
		void SetPropertyProps (UInt32 pr, UInt32 dwPropFlags, UInt32 dwCPlusTypeFlag, IntPtr pValue, UInt32 cchValue, UInt32 mdSetter, UInt32 mdGetter, IntPtr rmdOtherMethods);
		void SetParamProps (UInt32 pd, String szName, UInt32 dwParamFlags, UInt32 dwCPlusTypeFlag, IntPtr pValue, UInt32 cchValue);
		UInt32 DefineSecurityAttributeSet (UInt32 tkObj, IntPtr rSecAttrs, UInt32 cSecAttrs);
		void ApplyEditAndContinue ([MarshalAs (UnmanagedType.IUnknown)] Object pImport);
		/// <summary>
		/// The IMetaDataEmit parameter is marshalled as an interface pointer to this same
		/// interface type.
		/// </summary>
		UInt32 TranslateSigWithScope (IntPtr pAssemImport, IntPtr pbHashValue, UInt32 cbHashValue, ItemIdentifier import, IntPtr pbSigBlob, UInt32 cbSigBlob, IntPtr pAssemEmit, IMetaDataEmit emit, IntPtr pvTranslatedSig, UInt32 cbTranslatedSigMax);
		void SetMethodImplFlags (UInt32 md, UInt32 dwImplFlags);
		void SetFieldRVA (UInt32 fd, UInt32 ulRVA);
		/// <summary>
		/// Merge and MergeEnd work as a pair: Merge records another scope to combine, and MergeEnd
		/// carries the combining out, so MergeEnd comes after the Merge calls.
		/// </summary>
		void Merge (ItemIdentifier pImport, IntPtr pHostMapToken, [MarshalAs (UnmanagedType.IUnknown)] Object pHandler);
		void MergeEnd ();
	}

	internal struct RangeInfo
	{
		internal UInt32 FirstIndex;
		internal UInt32 LastIndex;
		internal String Description;
	}

	internal struct Delta
	{
		internal Int16 Step;
	}

	internal struct ItemSlot
	{
		internal ExtraFlags Context;
		internal Byte Index;
	}

	internal struct FlagSet
	{
		internal UInt32 Mask;
		internal Byte Enabled;
		internal Byte Priority;
	}

	internal struct Indexed
	{
		internal UInt16 Index;
	}

	internal struct Descriptor
	{
		internal UInt32 Offset;
		internal UInt16 Width;
		internal UInt16 Height;
		internal UInt32 Extent;
	}

	internal struct Profile
	{
		internal UInt32 Minimum;
		internal UInt32 Maximum;
		internal UInt32 Median;
		internal UInt32 Tag;
		internal UInt32 Checksum;
		internal UInt32 Version;
		internal UInt32 FirstGap;
		internal UInt32 SecondGap;
		internal UInt32 ThirdGap;
		internal UInt32 FourthGap;
		internal UInt32 Sequence;
		internal UInt32 Timestamp;
		internal UInt16 Mode;
		internal Byte Flags;
		internal Byte Kind;
		internal String Label;
	}

	internal struct Weight
	{
		internal UInt16 Value;
	}

	/// <summary>
	/// Primary is the only named value, so a default SpecialMode, which is 0, matches no member.
	/// </summary>
	internal enum SpecialMode : UInt16
	{
		Primary  = 1,
	}

	internal struct Header
	{
		internal UInt16 Kind;
		internal UInt32 Generation;
		internal String Label;
	}

	internal struct NamedRange
	{
		internal UInt32 Start;
		internal String Name;
	}

	/// <summary>
	/// Each higher level contains the lower level's bits: ReadWrite 6 is ReadOnly 4 plus 2, and
	/// Admin 7 is 6 plus 1. A mask test against ReadOnly therefore succeeds for all three non-None
	/// levels.
	/// </summary>
	internal enum AccessLevel : Int32
	{
		None      = 0,
		ReadOnly  = 4,
		ReadWrite = 6,
		Admin     = 7,
	}

	internal struct Offset64
	{
		internal Int64 Value;
	}

	/// <summary>
	/// Digest embeds a whole Palette by value, so copying a Checksummed copies all ten Palette
	/// bytes instead of sharing them.
	/// </summary>
	internal struct Checksummed
	{
		internal Palette Digest;
	}

	internal struct Balance
	{
		internal Int32 Amount;
	}

	/// <summary>
	/// Many names come in triples where the Shared form adds 0x400 and the Append form adds 0x600
	/// to the base, such as Temporary 0x10, TemporaryShared 0x410 and TemporaryAppend 0x610. The
	/// Indexed group and names built on values 0 to 8, such as CreateNew 0x103, follow other
	/// patterns. There is no Flags attribute, and OR-ing members can land on another name:
	/// Temporary OR Hidden gives 0x70, which is Random. OpenOptions.ReadOnly is 1 while
	/// AccessLevel.ReadOnly is 4, so the two are not interchangeable.
	/// </summary>
	internal enum OpenOptions : Int32
	{
		Default            = 0,
		ReadOnly           = 1,
		WriteOnly          = 2,
		ReadWrite          = 3,
		Append             = 8,
		ReadOnlyShared     = 0x408,
		ReadWriteShared    = 0x608,
		CreateNew          = 0x103,
		CreateAlways       = 0x203,
		CreateOverwrite    = 0x303,
		WriteShared        = 0x403,
		AppendShared       = 0x603,
		Truncate           = 4,
		ExclusiveAccess    = 7,
		Hidden             = 0x60,
		HiddenReadOnly     = 0x61,
		Temporary          = 0x10,
		TemporaryShared    = 0x410,
		TemporaryAppend    = 0x610,
		Sequential         = 0x20,
		SequentialShared   = 0x420,
		SequentialAppend   = 0x620,
		Random             = 0x70,
		RandomShared       = 0x470,
		RandomAppend       = 0x670,
		Encrypted          = 0x71,
		EncryptedShared    = 0x471,
		EncryptedAppend    = 0x671,
		Compressed         = 0x68,
		CompressedShared   = 0x468,
		CompressedAppend   = 0x668,
		Buffered           = 0x69,
		BufferedShared     = 0x469,
		BufferedAppend     = 0x669,
		Locked             = 0x11,
		LockedShared       = 0x411,
		LockedAppend       = 0x611,
		Cached             = 0x21,
		CachedShared       = 0x421,
		CachedAppend       = 0x621,
		Mapped             = 0x72,
		MappedShared       = 0x472,
		MappedAppend       = 0x672,
		Streamed           = 0x73,
		StreamedShared     = 0x473,
		StreamedAppend     = 0x673,
		Indexed            = 0x12,
		IndexedSequential  = 0x22,
		IndexedShared      = 0x412,
		IndexedAlways      = 0x422,
		IndexedRandom      = 0x612,
		IndexedAppend      = 0x622,
		Versioned          = 0x74,
		VersionedShared    = 0x474,
		VersionedAppend    = 0x674,
		Journaled          = 0x75,
		JournaledShared    = 0x475,
		JournaledAppend    = 0x675,
		Logged             = 0x13,
		LoggedShared       = 0x413,
		LoggedAppend       = 0x613,
		Replicated         = 0x23,
		ReplicatedShared   = 0x423,
		ReplicatedAppend   = 0x623,
		Archived           = 0x76,
		ArchivedShared     = 0x476,
		ArchivedAppend     = 0x676,
		Exported           = 0x77,
		ExportedShared     = 0x477,
		ExportedAppend     = 0x677,
		Imported           = 0x14,
		ImportedShared     = 0x414,
		ImportedAppend     = 0x614,
		Synced             = 0x24,
		SyncedShared       = 0x424,
		SyncedAppend       = 0x624,
		Pinned             = 0x78,
		PinnedShared       = 0x478,
		PinnedAppend       = 0x678,
		Scratch            = 0x79,
		ScratchShared      = 0x479,
		ScratchAppend      = 0x679,
		Paged              = 0x40,
		PagedShared        = 0x440,
		PagedAppend        = 0x640,
		Aligned            = 0x41,
		AlignedShared      = 0x441,
		AlignedAppend      = 0x641,
		Prefetched         = 0x42,
		PrefetchedShared   = 0x442,
		PrefetchedAppend   = 0x642,
		Direct             = 0x43,
		DirectShared       = 0x443,
		DirectAppend       = 0x643,
		Deferred           = 0x50,
		DeferredShared     = 0x450,
		DeferredAppend     = 0x650,
		Throttled          = 0x51,
		ThrottledShared    = 0x451,
		ThrottledAppend    = 0x651,
		Batched            = 0x52,
		BatchedShared      = 0x452,
		BatchedAppend      = 0x652,
		Verified           = 0x53,
		VerifiedShared     = 0x453,
		VerifiedAppend     = 0x653,
		Reserved           = 0x30,
		ReservedShared     = 0x430,
		ReservedAppend     = 0x630,
		Migrated           = 0x31,
		MigratedShared     = 0x431,
		MigratedAppend     = 0x631,
		Restored           = 0x32,
		RestoredShared     = 0x432,
		RestoredAppend     = 0x632,
		Snapshotted        = 0x33,
		SnapshottedShared  = 0x433,
		SnapshottedAppend  = 0x633,
	}

	/// <summary>
	/// Closed is 0, so a zeroed ConnectionState field reads as Closed rather than as unset.
	/// </summary>
	internal enum ConnectionState : Int32
	{
		Closed  = 0,
		Opening = 1,
		Open    = 2,
		Closing = 3,
		Broken  = 4,
	}

	/// <summary>
	/// Count is a separate field from Values, and nothing here ties it to Values.Length. Code
	/// building an IdentifiedList sets both, and a default instance has Count 0 with Values null.
	/// </summary>
	internal struct IdentifiedList
	{
		internal Guid Identifier;
		internal UInt32 Count;
		internal UInt32[] Values;
	}

	internal struct LabeledCounter
	{
		internal UInt32 Low;
		internal UInt32 Count;
		internal UInt32 Total;
		internal String Label;
	}

	/// <summary>
	/// Created is 0, so it is also what a field of this type holds before any assignment.
	/// </summary>
	internal enum Phase : Int32
	{
		Created   = 0,
		Queued    = 1,
		Active    = 2,
		Suspended = 3,
		Resumed   = 4,
		Finished  = 5,
		Aborted   = 6,
	}

	/// <summary>
	/// FieldCount and Columns are likewise independent, so each must be set to agree.
	/// </summary>
	internal struct Schema
	{
		internal UInt32 Major;
		internal UInt32 Minor;
		internal UInt16 FieldCount;
		internal ContentDescriptor[] Columns;
	}

	internal struct Toggle
	{
		internal Byte State;
	}

	internal struct Sizer
	{
		internal UInt32 Size;
	}

	internal struct Cursor
	{
		internal Int32 Position;
		internal UInt16 Stride;
		internal UInt16 Kind;
		internal UInt32 Sequence;
	}

	internal struct ExtendedPacket
	{
		internal UInt16 Major;
		internal UInt16 Minor;
		internal UInt32 Size;
		internal UInt32 Offset;
		internal UInt32 Checksum;
		internal Byte[] Data;
		internal String Name;
	}

	internal struct Palette
	{
		internal Byte Red;
		internal Byte Green;
		internal Byte Blue;
		internal Byte Alpha;
		internal Byte Shade;
		internal Byte Tint;
		internal Byte Contrast;
		internal Byte Brightness;
		internal Byte Saturation;
		internal Byte Hue;
	}

	/// <summary>
	/// The edges are unsigned, so Right minus Left wraps in unchecked code when Right is smaller: 3
	/// minus 5 gives 4294967294.
	/// </summary>
	internal struct Region
	{
		internal UInt32 Left;
		internal UInt32 Right;
		internal UInt32 Top;
		internal UInt32 Bottom;
		internal UInt16 Mode;
		internal String Name;
	}

	/// <summary>
	/// Length is stored apart from Bytes and is not derived from the array, so the two must be kept
	/// equal by whoever fills the Blob.
	/// </summary>
	internal struct Blob
	{
		internal UInt32 Length;
		internal Byte[] Bytes;
	}

	internal struct Caption
	{
		internal String Text;
	}

	internal struct Bundle
	{
		internal UInt32 FirstId;
		internal UInt32 SecondId;
		internal Byte[] Data;
		internal String Name;
	}

	internal struct Chunk
	{
		internal UInt32 Size;
		internal UInt16 Kind;
		internal Byte[] Data;
	}
}

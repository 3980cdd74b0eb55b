/*
 * Declares data-only structs, a state enum and the public IItemSource contract for the
 * Native.Storage namespace. The structs hold fields and no methods, so whatever fills or reads
 * them must set every field itself. A default instance has zero in every number and null in every
 * array or string.
 */
using System;
using System.Collections.Generic;

namespace Native.Storage
{
	internal struct FrameHeader
	{
		internal Int32 Timestamp;
		internal UInt16 Flags;
		internal Int32 Length;
		internal Byte Kind;
	}

	internal struct ChunkEntry
	{
		internal UInt16 Tag;
		internal Byte[] Payload;
	}

	/// <summary>
	/// Values 0 through 7 run in sequence, while Unknown sits apart at 0xF. A default ServiceState
	/// is Idle because that member is 0.
	/// </summary>
	internal enum ServiceState : Int32
	{
		Idle      = 0,
		Starting  = 1,
		Running   = 2,
		Paused    = 3,
		Stopped   = 4,
		Faulted   = 5,
		Cancelled = 6,
		Completed = 7,
		Unknown   = 0xF,
	}

	internal struct TimingRecord
	{
		internal UInt32 StartTick;
		internal UInt32 EndTick;
		internal UInt32 ElapsedTicks;
		internal Byte Priority;
		internal Byte Retries;
		internal UInt16 Channel;
		internal UInt32 Serial;
		internal Int32 Offset;
	}

	internal struct DetailedRecord
	{
		internal UInt32 Width;
		internal UInt32 Height;
		internal UInt32 Depth;
		internal UInt32 Tag;
		internal UInt32 Checksum;
		internal UInt32 Version;
		internal UInt32 Sequence;
		internal UInt32 Timestamp;
		internal UInt16 Mode;
		internal Byte Code;
		internal String Label;
	}

	internal struct Pair64
	{
		internal UInt64 Low;
		internal UInt64 High;
	}

	internal struct Coordinates2D
	{
		internal Double X;
		internal Double Y;
	}

	internal struct Metadata
	{
		internal UInt32 Generation;
		internal UInt32 Sequence;
		internal UInt32 Offset;
		internal UInt16 Major;
		internal UInt16 Code;
		internal String Title;
	}

	internal struct Ratio
	{
		internal Single Scale;
	}

	internal struct Assignment
	{
		internal UInt32 OwnerId;
		internal OptionFlags Target;
	}

	internal struct TaggedItem
	{
		internal UInt16 Kind;
		internal UInt32 Generation;
		internal String Label;
	}

	internal struct Counter
	{
		internal UInt32 Total;
	}

	/// <summary>
	/// Any type that hands out storage items implements this single read-only Items property. With
	/// no setter or add method, consumers can only enumerate what the implementer exposes.
	/// </summary>
	public interface IItemSource
	{
		IEnumerable<StorageItem> Items {
			get;
		}
	}
}

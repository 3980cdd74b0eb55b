/*
 * Loads an embedded manifest resource once, decodes it into a byte array, and serves
 * length-prefixed UTF-16 strings from it by byte offset. StringTable's static constructor decodes
 * a Base64 resource name, opens that resource and passes the stream to
 * ResourceDecoder.DecodeResource. DecodeResource takes a lock around DecodeStreamCore, and decodes
 * again without the lock if HostProtectionException is thrown. DecodeStreamCore reads a header
 * byte whose complement holds flags: 0x2 selects DES decryption into a shared static buffer, and
 * 0x8 selects Deflate decompression into a second shared buffer. If neither flag produces a
 * result, the rest of the input is returned unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Reflection;
using System.IO;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Policy;

namespace App 
{
	[System.Security.SecuritySafeCritical]
	class StringTable 
	{
		/// <summary>
		/// Decoded table, filled once by the static constructor; GetString takes byte offsets into
		/// it, not string ordinals.
		/// </summary>
		static internal readonly byte[] StringData;

		static StringTable()
		{
			if (StringTable.StringData == null)
			{
				// The resource name is stored as Base64 of its UTF-8 text and is decoded before
				// the lookup.
				String resourceName = "TG9naWNOUC5DcnlwdG9PYmZ1c2NhdG9yLkV4Y2VwdGlvblJlcG9ydGluZ1NlcnZpY2Uk";
				Byte[] nameBytes = Convert.FromBase64String(resourceName);
				resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				// If no resource has this name, the stream is null, the first ReadByte in
				// DecodeStreamCore throws, and type initialization fails.
				Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
				StringTable.StringData = 
					global::App.ResourceDecoder.DecodeResource(97L, resourceStream);
			}
		}

		/// <summary>
		/// The index is the byte offset of a length prefix. Top bit clear gives a one-byte length
		/// (0–127), bits 10 give two bytes (14 bits), and bits 11 give four bytes (30 bits). The
		/// length counts UTF-16LE bytes, so bytes 0x81 0x04 give (0x01&lt;&lt;8)|0x04 = 260 bytes,
		/// or 130 characters.
		/// </summary>
		static internal String GetString(Int32 index)
		{
			Int32 length = 0;
			if ((StringData[index] & 0x80) == 0)
			{
				length = StringData[index++];
			}
			else if ((StringData[index] & 0x40) == 0)
			{
				// Masking with ~0x80 drops the marker bit before shifting.
				length  = (StringData[index++] & ~0x80) << 8;
				length |= StringData[index++];
			}
			else
			{
				// Masking with ~0xc0 drops both marker bits, which leaves a 30-bit length.
				length  = (StringData[index++] & ~0xc0) << 24;
				length |= StringData[index++] << 16;
				length |= StringData[index++] << 8;
				length |= StringData[index++];
			}
			// A zero length returns String.Empty without touching the bytes after the prefix.
			if (length < 1) return String.Empty;
			var value = Encoding.Unicode.GetString(StringData, index, length);
			// Interning makes repeated lookups of the same offset return one shared instance.
			return String.Intern(value);
		}
	}

	[System.Security.SecuritySafeCritical]
	class ResourceDecoder
	{
		/// <summary>
		/// Guards the two shared static buffers during DecodeSynchronized.
		/// </summary>
		static private readonly object syncRoot;

		/// <summary>
		/// MaxValue and MinValue are sentinels: they tell the capacity branches in DecodeStreamCore
		/// to size from the input instead.
		/// </summary>
		static private readonly int decryptCapacity;
		static private readonly int decompressCapacity;

		/// <summary>
		/// Shared by every call and only rewound, never recreated, which is why decoding normally
		/// runs under syncRoot.
		/// </summary>
		static private readonly MemoryStream decryptBuffer = null;
		// this caches the uncompressed stream
		static private readonly MemoryStream decompressBuffer = null;

		static ResourceDecoder() 
		{ 
			decryptCapacity = Int32.MaxValue;
			decompressCapacity = Int32.MinValue;
			decryptBuffer = new MemoryStream(0);
			decompressBuffer = new MemoryStream(0);

			syncRoot = new Object();
		}

		/// <summary>
		/// Returns the public key token bytes from the assembly's FullName.
		/// </summary>
		static private Byte[] GetPublicKeyToken(Assembly assembly)
		{
			// Any failure, such as a name too short for 16 hex digits or invalid hex, falls
			// through to null.
			try
			{
				String name = assembly.FullName;
				int index = name.IndexOf("PublicKeyToken=");
				if (index < 0) index = name.IndexOf("publickeytoken=");
				if (index < 0) return null;

				// Skips the 15 characters of the "PublicKeyToken=" label.
				index += 15;
				// A token written as "null" means the assembly has no token.
				if (name[index] == 'n' || name[index] == 'N') return null;

				var value = name.Substring(index, 16);
				long token = Int64.Parse(value, 
					System.Globalization.NumberStyles.HexNumber);
				Byte[] buffer = BitConverter.GetBytes(token);

				// BitConverter gives the bytes low-first on little-endian machines; reversing
				// restores text order, so "0011223344556677" becomes 0x00, 0x11 … 0x77.
				Array.Reverse(buffer);
				return buffer;
			}
			catch
			{
			}
			return null;
		}

		static internal byte[] DecodeSynchronized(System.IO.Stream input)
		{
			Object lockObject;
			// Assigning lockObject inside the Enter call means Exit always releases the same
			// object that was entered.
			Monitor.Enter(
				lockObject = 
				syncRoot);
			
			try
			{
				return DecodeStreamCore(97L, input);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		/// <summary>
		/// On HostProtectionException, for example when the host forbids synchronization, decoding
		/// is retried without the lock.
		/// </summary>
		static internal byte[] DecodeResource(long resourceKey, Stream input)
		{
			try
			{
				return DecodeSynchronized(input);
			}
			catch(System.Security.HostProtectionException)
			{
				return DecodeStreamCore(97L, input);
			}
		}

		/// <summary>
		/// Layout: one flag byte, two ignored bytes, then an optional 8-byte IV and 8-byte key,
		/// then the payload.
		/// </summary>
		static internal byte[] DecodeStreamCore(long resourceKey, Stream input)
		{
			System.IO.Stream stream = input;
			MemoryStream result = null;

			UInt16 flags = (UInt16)input.ReadByte();
			// Flags are stored inverted: a stored 0xF5 becomes 0xFF0A, which sets both 0x2 and
			// 0x8, so the data is decrypted and then decompressed.
			flags = (UInt16)~flags;
			Int32 count = 1;
			// Reads and discards header bytes 1 and 2 while count goes from 1 to 3.
			while (count < 3) {
				int curByte = input.ReadByte();
				count++;
			}
			if ((flags & 0x2) != 0)
			{
				System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();

				var iv = new byte[8];

				int ivRead = input.Read(iv, 0, 8);

				des.IV = iv;
				
				var desKey = new byte[8];
				int keyRead = input.Read(desKey, 0, 8);

				// A stored key with no nonzero byte is replaced by the assembly's public key
				// token, so no key needs to be stored in the resource.
				bool emptyKey = true;
				foreach (byte keyByte in desKey)
					if (keyByte != 0)
					{
						emptyKey = false;
						break;
					}
				if (emptyKey)
				{
					desKey = GetPublicKeyToken(Assembly.GetExecutingAssembly());
				}

				des.Key = desKey;

				if (decryptBuffer == null)
				{
					// attempt to allocate the same size as the original stream (max is int.MaxValue)
					if (decryptCapacity == Int32.MaxValue)
						decryptBuffer.Capacity = (Int32)input.Length;
					else
						decryptBuffer.Capacity = decryptCapacity;
				}

				// Writing restarts at the start of the shared buffer.
				decryptBuffer.Position = 0L;

				System.Security.Cryptography.ICryptoTransform decryptor = des.CreateDecryptor();

				int inputLen  = decryptor.InputBlockSize;
				int outputLen = decryptor.OutputBlockSize;

				byte[] outputBuffer = new byte[decryptor.OutputBlockSize];
				byte[] inputBuffer  = new byte[decryptor.InputBlockSize];

				int position = (int)input.Position;
				// The strict less-than keeps the last block for TransformFinalBlock. Example: with
				// length 35 and a 19-byte header, one block (19–26) goes through the loop, and
				// bytes 27–34 become the final block.
				while (position + inputLen < input.Length)
				{
					input.Read(inputBuffer, 0, inputLen);
					int transformLen = decryptor.TransformBlock(inputBuffer, 0, inputLen, outputBuffer, 0);

					decryptBuffer.Write(outputBuffer, 0, transformLen);
					position += inputLen;
				}

				input.Read(inputBuffer, 0, 
					(int)(input.Length - position));

				// The final transform removes the cipher's padding, so the output can be shorter
				// than the input.
				byte[] finalBlock = decryptor.TransformFinalBlock(inputBuffer, 
					0, (int)(input.Length - position));
				
				decryptBuffer.Write(finalBlock, 0, finalBlock.Length);

				// The decrypted buffer becomes the source for the decompression step below.
				stream = decryptBuffer;
				stream.Position = 0L;

				result = decryptBuffer;
			}
			// Decompresses from stream, which is the decrypted buffer if 0x2 was set and the raw
			// input otherwise.
			if ((flags & 0x8) != 0)
			{
				// Decompression errors are swallowed, so result keeps the decrypted buffer, or
				// null.
				try
				{
					if (decompressBuffer == null)
					{
						// attempt to allocate twice as much as the size of the original stream
						if (decompressCapacity == Int32.MinValue)
							decompressBuffer.Capacity = (Int32)stream.Length * 2;
						else
							decompressBuffer.Capacity = decompressCapacity;
					}

					decompressBuffer.Position = 0L;

					DeflateStream z = new DeflateStream(stream, CompressionMode.Decompress);

					int bufferSize = 1000;
					var buffer = new byte[bufferSize];
					while(true)
					{
						int bytesRead = z.Read(buffer, 0, bufferSize);
						if (bytesRead > 0) 
							decompressBuffer.Write(buffer, 0, bytesRead);
						// Any read shorter than 1000 bytes, including 0 at the end, ends the loop.
						if (bytesRead < bufferSize) break;
					}
					result = decompressBuffer;
				}
				catch (Exception)
				{
				}
			}
			// A null result means no branch produced output, so the remaining input bytes after
			// the header are returned raw.
			if (result != null)
				return result.ToArray();
			else
			{
				var remaining = new byte[input.Length - input.Position];
				input.Read(remaining, 0, remaining.Length);
				return remaining;
			}
		}
	}
}

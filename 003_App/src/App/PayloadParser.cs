/*
 * Helpers for reading report payloads. ReadHeader reads a four-byte flag word. The XML helpers
 * return an attribute's value, or the given default when the attribute is missing or unreadable.
 */
using System;
using System.Xml;
using System.IO.Compression;
using System.Security.Cryptography;

namespace App {
	/// <summary>
	/// The constructor discards its argument, so the attribute carries no data.
	/// </summary>
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}

	class PackedFlags
	{
		public PackedFlags()
		{
		}

		internal FeatureFlags Flags;
		internal bool HasFlag(FeatureFlags flag) { return (Flags & flag) != 0; }
	}

	class PayloadParser
	{
		public PayloadParser()
		{
		}

		internal static PackedFlags ReadHeader( Byte[] data, 
			ref Int32 index)
		{
			PackedFlags flags = new PackedFlags();
			flags.Flags = (FeatureFlags) 
				BitConverter.ToUInt32(data, 0);
			index += 4;
			return flags;
		}

		internal static string GetXmlString(XmlNode node, 
			string attributeName, string defaultValue)
		{
			var result = defaultValue;
			// Any exception, such as a node whose Attributes is null, leaves the default in place.
			try
			{
				XmlAttribute attribute = node.Attributes[attributeName];
				if (attribute != null)
				{
					result = attribute.Value;
				}
			}
			catch
			{
			}
			return result;
		}

		internal static DateTime GetXmlDate(XmlNode node, 
			string attributeName, DateTime defaultValue)
		{
			var result = defaultValue;
			try
			{
				XmlAttribute attribute = node.Attributes[attributeName];
				if (attribute != null)
				{
					// The value is a DateTime tick count; for example, "0" gives
					// DateTime.MinValue. A parse failure returns the default.
					Int64 ticks = Int64.Parse(attribute.Value);
					result = new DateTime(ticks);
				}
			}
			catch
			{
			}
			return result;
		}
	}
}

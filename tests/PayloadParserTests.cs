/*
 * Tests PayloadParser's reading of packed feature flags from a byte header through a ref cursor,
 * and of string and tick-based date attributes from XML nodes with fallbacks. Each test builds its
 * own input inline and shares no state.
 */
using System;
using System.Xml;
using App;
using Xunit;

namespace Tests
{
    public class PayloadParserTests
    {
        /// <summary>
        /// Returns the root element, so attribute lookups act on the element written in the XML
        /// string.
        /// </summary>
        private static XmlNode Node(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void ReadHeaderTakesFlagsFromTheFirstFourBytes()
        {
            int index = 0;
            // The fifth byte, 8, lies past the header, so index must stop at 4 and the flags come
            // only from 3, 0, 0, 0.
            PackedFlags flags = PayloadParser.ReadHeader(new byte[] { 3, 0, 0, 0, 8 }, ref index);

            Assert.Equal(4, index);
            Assert.Equal(FeatureFlags.Read | FeatureFlags.Write, flags.Flags);
            Assert.True(flags.HasFlag(FeatureFlags.Write));
            Assert.False(flags.HasFlag(FeatureFlags.Delete));
        }

        [Fact]
        public void GetXmlStringFallsBackWhenTheAttributeIsAbsent()
        {
            XmlNode node = Node("<r a=\"x\"/>");

            Assert.Equal("x", PayloadParser.GetXmlString(node, "a", "d"));
            Assert.Equal("d", PayloadParser.GetXmlString(node, "b", "d"));
        }

        [Fact]
        public void GetXmlDateReadsTicksAndFallsBackWhenAbsentOrUnparsable()
        {
            var fallback = new DateTime(2000, 1, 1);

            // The attribute holds a raw tick count, so "12345" becomes new DateTime(12345), not a
            // calendar date.
            Assert.Equal(new DateTime(12345), PayloadParser.GetXmlDate(Node("<r t=\"12345\"/>"), "t", fallback));
            Assert.Equal(fallback, PayloadParser.GetXmlDate(Node("<r/>"), "t", fallback));
            Assert.Equal(fallback, PayloadParser.GetXmlDate(Node("<r t=\"soon\"/>"), "t", fallback));
        }
    }
}

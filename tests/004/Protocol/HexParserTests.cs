/*
 * Checks that HexParser fills each HexField-marked property from its offset, length and type. It
 * accepts hex text with or without spaces, or a byte array, and leaves fields that run beyond the
 * data unset. It also covers pulling printable strings out of hex, collapsing whitespace, and how
 * CommandResult keeps its command text.
 */
using System;
using SYDENOR.Common.CommonDevice.EntityOut;
using SYDENOR.Common.CommonDeviceHid.DataLink.HexUtils;
using Xunit;

namespace Tests.Sydenor.Protocol
{
    /// <summary>Hex fields into report objects (HexParser, OutDeviceInfo*), string extraction, CommandResult.</summary>
    public class HexParserTests
    {
        [Fact]
        public void DeviceInfoReports_ReadTheirCommandByteAndStrings()
        {
            // 0A 01 30, two unmapped bytes, 16 string bytes at 5: "ESC" 00 "V1.2" 00 and padding.
            OutDeviceInfo info = HexParser.Parse<OutDeviceInfo>("0A0130FFFF" + "45534300" + "56312E3200" + "00000000000000" + "EE");
            // The command byte is at offset 2; the strings fill bytes 5 to 20, so the trailing EE
            // falls outside them.
            Assert.Equal(0x30, info.CommandType);
            Assert.Equal("ESC,V1.2", info.DataString);

            // The eight tap bytes follow at offsets 6 to 13.
            OutDeviceInfoTap tap = HexParser.Parse<OutDeviceInfoTap>("00 00 31 00 00 00 01 02 03 04 05 06 07 08");
            Assert.Equal(new byte[] { 0x31, 1, 2, 3, 4, 5, 6, 7, 8 },
                new[] { tap.CommandType, tap.DataTap1, tap.DataTap2, tap.DataTap3, tap.DataTap4, tap.DataTap5, tap.DataTap6, tap.DataTap7, tap.DataTap8 });

            byte[] esc = new byte[74];
            esc[3] = 0x40;
            System.Text.Encoding.ASCII.GetBytes("MDM3157").CopyTo(esc, 10);
            // In this report the command byte is at offset 3 and the string starts at offset 10.
            OutDeviceInfoEsc e = HexParser.Parse<OutDeviceInfoEsc>(esc);
            Assert.Equal(0x40, e.CommandType);
            Assert.Equal("MDM3157", e.DataString);

            // A field that does not fit is left unset; an empty string gives an all-default object.
            OutDeviceInfo shortInfo = HexParser.Parse<OutDeviceInfo>("0a0130");
            // Lower-case hex works, and with only three bytes the command byte is still read.
            Assert.Equal(0x30, shortInfo.CommandType);
            Assert.Null(shortInfo.DataString);
            Assert.Equal(0, HexParser.Parse<OutDeviceInfoTap>("").CommandType);
        }

        private class Fields
        {
            /// <summary>
            /// Fields may overlap: Little, Big and Raw all start at offset 0.
            /// </summary>
            [HexField(0, 2, FieldType.Short)] public short Little { get; set; }
            [HexField(0, 2, FieldType.Short, reverseBytes: true)] public short Big { get; set; }
            [HexField(2, 4, FieldType.Int)] public int Int { get; set; }
            [HexField(6, 2, FieldType.Crc16)] public ushort Crc { get; set; }
            [HexField(0, 3, FieldType.ByteArray)] public byte[] Raw { get; set; }
            [HexField(2, 4, FieldType.Int)] public byte WrongType { get; set; }
            /// <summary>
            /// Without the attribute, parsing leaves the initial 9 untouched.
            /// </summary>
            public byte Unmarked { get; set; } = 9;
        }

        [Fact]
        public void Fields_AreLittleEndianUnlessReversed_AndAMismatchedTypeStaysDefault()
        {
            Fields f = HexParser.Parse<Fields>("01 02 78 56 34 12 cd ab");
            Assert.Equal(0x0201, f.Little);
            Assert.Equal(0x0102, f.Big);
            Assert.Equal(0x12345678, f.Int);
            // Crc16 reads its bytes little-endian too: cd ab gives 0xABCD.
            Assert.Equal(0xABCD, f.Crc);
            Assert.Equal(new byte[] { 1, 2, 0x78 }, f.Raw);
            // An int field does not fit a byte property, so the property stays 0 rather than
            // taking a truncated value.
            Assert.Equal(0, f.WrongType);
            Assert.Equal(9, f.Unmarked);
        }

        [Fact]
        public void Strings_RunFromAPrintableByteToZeroOrTheEnd()
        {
            // 00 ends "AB"; 01 is not printable and is skipped, so "CD" starts at the next byte.
            Assert.Equal(new[] { "AB", "CD" }, HexStringExtractor.ExtractStrings("41420001434400"));
            // A string may run to the end of input without a terminating 00.
            Assert.Equal(new[] { "Hi" }, HexStringExtractor.ExtractStrings("00004869"));
            Assert.Empty(HexStringExtractor.ExtractStrings(""));
            Assert.Throws<ArgumentException>(() => HexStringExtractor.ExtractStrings("414"));
            // Spaces, tabs and newlines in one run all collapse to a single space.
            Assert.Equal("a b c", HexStringExtractor.ReplaceMultipleSpaces("a \t\n b  c"));
        }

        [Fact]
        public void CommandResult_StripsSpacesFromItsCommandOnly()
        {
            var c = new CommandResult("读取", "A8 07 F8 8A", "A8", "EE", 200);
            Assert.Equal("A807F88A", c.hex);
            // RxTotal defaults to 1, and the last constructor argument is the timeout.
            Assert.Equal((1, 200), (c.RxTotal, c.Timeout));
            c.SetTx("A8 00");
            // SetTx stores its text as given, spaces kept.
            Assert.Equal("A8 00", c.hex);
        }
    }
}

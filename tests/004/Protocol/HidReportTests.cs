/*
 * Checks HidReportTool's builders and parsers for reports 0x0A, 0x0B and 0x0C, along with their
 * argument checks and packet numbering. It also checks how SmartHIDPacker chooses a report form
 * from the data source and length. Packet numbers use seven bits, with 0x80 marking the last
 * report of a split, so numbering wraps from 0x7F to 0x00.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.Common.CommonDeviceHid.DataLink;
using Xunit;
using static Tests.Sydenor.Protocol.Hex;
using Source = SYDENOR.Common.CommonDeviceHid.DataLink.SmartHIDPacker.DataSource;

namespace Tests.Sydenor.Protocol
{
    /// <summary>HID reports 0x0A/0x0B/0x0C (HidReportTool) and SmartHIDPacker.</summary>
    public class HidReportTests
    {
        private static byte[] Seq(int n, int from = 1) => Enumerable.Range(from, n).Select(i => (byte)i).ToArray();

        [Fact]
        public void Reports0A0B_BuildToTheirLayout_AndParseBack()
        {
            byte[] a = HidReportTool.BuildReport0x0A(Seq(47), 5);
            // The report id, 47 data bytes and the valid-length byte make 49 bytes.
            Assert.Equal(49, a.Length);
            HidReportTool.Report0x0A ra = HidReportTool.ParseReport0x0A(a);
            Assert.Equal(Seq(47), ra.Data);
            // The valid length is stored as given, independent of the data length.
            Assert.Equal(5, ra.ValidLength);

            // ID, A0, byte count, packet, frame id and signature little-endian, 51 data bytes, 2 checksum bytes.
            byte[] b = HidReportTool.BuildReport0x0B(8, 3, 0x12345678, 0xABCD, Seq(51));
            // 1 + 1 + 1 + 1 + 4 + 2 + 51 + 2 = 63 bytes.
            Assert.Equal(63, b.Length);
            Assert.Equal(B("0B A0 08 03 78 56 34 12 CD AB 01"), b.Take(11));
            HidReportTool.Report0x0B rb = HidReportTool.ParseReport0x0B(b);
            Assert.Equal(0x12345678u, rb.CanFrameId);
            Assert.Equal(0xABCD, rb.Signature);
            Assert.Equal(Seq(51), rb.Data);
            // The checksum bytes of this built report parse as 0.
            Assert.Equal(0, rb.Checksum);
        }

        [Fact]
        public void ReportArguments_AreChecked()
        {
            Assert.Throws<ArgumentException>(() => HidReportTool.BuildReport0x0A(new byte[46], 1));
            // 0x80 is refused as a packet number because it is the last-packet mark.
            Assert.Throws<ArgumentException>(() => HidReportTool.BuildReport0x0B(1, 0x80, 0, 0, new byte[51]));
            Assert.Throws<ArgumentException>(() => HidReportTool.BuildReport0x0B(1, 0, 0, 0, new byte[52]));
            Assert.Throws<ArgumentException>(() => HidReportTool.BuildReport0x0C(new byte[1], 0x80));
            Assert.Throws<ArgumentNullException>(() => HidReportTool.BuildReport0x0C(null));
            // The parsers check length: 48 bytes are too few for 0x0A, and 63 are too few for
            // 0x0C.
            Assert.Throws<ArgumentException>(() => HidReportTool.ParseReport0x0A(new byte[48]));
            Assert.Throws<ArgumentException>(() => HidReportTool.ParseReport0x0C(new byte[63]));
            Assert.Throws<ArgumentException>(() => HidReportTool.MarkAsLastPacket(0x80));
        }

        [Fact]
        public void BigData_SplitsInto60BytePadded0CReports_LastOneMarked()
        {
            // 130 bytes from packet 0x7F: 60 (0x7F), 60 (wraps to 0x00), 10 (0x01 | 0x80).
            List<byte[]> reports = HidReportTool.BuildReport0x0C(Seq(130, 0), 0x7F);
            Assert.Equal(3, reports.Count);
            HidReportTool.Report0x0C[] parsed = reports.Select(HidReportTool.ParseReport0x0C).ToArray();
            // The numbers run 0x7F, then 0x00 after wrapping, then 0x01 with the mark: 0x01 | 0x80
            // = 0x81.
            Assert.Equal(new byte[] { 0x7F, 0x00, 0x81 }, parsed.Select(r => r.PacketNum));
            Assert.Equal(new byte[] { 60, 60, 10 }, parsed.Select(r => r.ValidBytes));
            // Only the first ValidBytes of each report are data; joining those parts gives back
            // the input.
            Assert.Equal(Seq(130, 0), parsed.SelectMany(r => r.Data.Take(r.ValidBytes)));
            Assert.True(HidReportTool.IsLastPacket(parsed[2].PacketNum));
            Assert.False(HidReportTool.IsLastPacket(parsed[1].PacketNum));
            // A caller-given final number replaces the mark.
            Assert.Equal(0x55, HidReportTool.BuildReport0x0C(Seq(10), 0, 0x55)[0][61]);
            Assert.Empty(HidReportTool.BuildReport0x0C(new byte[0]));
            // 0x05 | 0x80 = 0x85; the sum below keeps only the low 16 bits.
            Assert.Equal(0x85, HidReportTool.MarkAsLastPacket(0x05));
            // Plain 16-bit sum: 300 × 0xFF = 76500 = 0x12AD4.
            Assert.Equal(0x2AD4, HidReportTool.CalculateChecksum(Enumerable.Repeat((byte)0xFF, 300).ToArray()));
        }

        [Fact]
        public void SmartPack_FixedLengths_GetTheirSourcesReportId()
        {
            // Four DATALINK bytes get report id 05 in front and nothing else.
            Assert.Equal(B("05").Concat(Seq(4)), Assert.Single(SmartHIDPacker.Instance.SmartPack(Source.DATALINK, Seq(4))));
        }

        [Fact]
        public void SmartPack_OtherLengths_GoToTuningReportsOrSplitBigData()
        {
            // PC 1..47 → 0x0A: data then its length.
            Assert.Equal(B("0A 01 02 03 04 05 05"), Assert.Single(SmartHIDPacker.Instance.SmartPack(Source.PC, Seq(5))));
            // DATALINK 10..60 → 0x0B A0 len, 7 zero bytes, data, then the XOR of A0, len and data twice:
            // A0 ^ 0A ^ (1^2^…^10 = 0B) = A1.
            Assert.Equal(B("0B A0 0A 00 00 00 00 00 00 00 01 02 03 04 05 06 07 08 09 0A A1 A1"),
                Assert.Single(SmartHIDPacker.Instance.SmartPack(Source.DATALINK, Seq(10))));
            // PC 100 bytes → 0x0C reports, unpadded: 60 bytes + packet 00 + 60, then 40 bytes + 0x81 + 40.
            List<byte[]> big = SmartHIDPacker.Instance.SmartPack(Source.PC, Seq(100));
            // Here numbering starts at 0, and the last of the two reports carries the mark.
            Assert.Equal(2, big.Count);
            Assert.Equal(B("0C").Concat(Seq(60)).Concat(B("00 3C")), big[0]);
            // Seq(40, 61) is bytes 61 to 100, the second report's share.
            Assert.Equal(B("0C").Concat(Seq(40, 61)).Concat(B("81 28")), big[1]);
            // Just past the tuning limits (PC 48, DATALINK 62) the data is split, not refused.
            Assert.Equal(B("0C").Concat(Seq(48)).Concat(B("80 30")), Assert.Single(SmartHIDPacker.Instance.SmartPack(Source.PC, Seq(48))));
            // 62 bytes exceed one 60-byte report; the next-to-last byte of each report is its
            // packet number, 00 then 0x81.
            Assert.Equal(new[] { 0x00, 0x81 }, SmartHIDPacker.Instance.SmartPack(Source.DATALINK, Seq(62)).Select(r => (int)r[r.Length - 2]));
        }
    }
}

/*
 * Checks the data-link command builders and reply parsers through one shared instance. Box frames
 * start with A8, or A6 for a CAN channel scan, and end with 8A. Fixed commands carry a code and
 * its complement; mode and rate commands carry a CRC-16 in differing byte orders. The parsers read
 * fields at fixed offsets from byte three: the rate and acknowledgement parsers return false on a
 * bad byte, while short arrays and wrong scan markers throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.Common.CommonDeviceHid.DataLink;
using SYDENOR.CommonDevice.Entity;
using Xunit;
using static Tests.Sydenor.Protocol.Hex;

namespace Tests.Sydenor.Protocol
{
    /// <summary>DataLink box commands (A8 … 8A), CRC-carrying commands and their replies, channel scans.</summary>
    public class DataLinkBoxTests
    {
        private readonly MelvatoProtocolTool_DataLinik _dl = MelvatoProtocolTool_DataLinik.Instance;

        [Fact]
        public void ModeAndRateCommands_CarryTheModbusCrcInTheirStatedByteOrder()
        {
            // CRC-16/Modbus of 15 00 02 02 is 0x8984, sent high byte first; header and footer lie outside it.
            Assert.Equal(B("A8 15 00 02 02 89 84 8A"), _dl.GenerateDatalinkModeCommand_02CanEsc().Data);
            // This enum pair yields the same bytes as the dedicated 02 command, so the two paths
            // must stay in step.
            Assert.Equal(_dl.GenerateDatalinkModeCommand_02CanEsc().Data,
                _dl.GenerateDatalinkModeCommand(MelvatoEnum.DatalinkMode.串口电调升级, MelvatoEnum.DatalinkStyle.CAN电调参数设定).Data);
            // Rate: CRC of A8 16 02 01 00 is 0xC0E1, stored low byte first.
            byte[] rate = _dl.GenerateDatalinkRateCommand(MelvatoEnum.RateType.CanRate, 2).Data;
            Assert.Equal(B("A8 16 02 01 00 E1 C0 8A"), rate);
            // The parser accepts the builder's own frame, so a rate reply is checked against the
            // same eight-byte layout and CRC.
            Assert.True(_dl.ParseDatalinkRateResponse(rate));
            // The host's DatalinkHexGenerator writes the same frame layout as text (style before mode).
            Assert.Equal("A800FF8A", DatalinkHexGenerator.GenerateHandshakeRequest());
            // The handshake is code 00 followed by its complement FF. In the set-mode text the
            // second argument (1) is written before the first (2), and the two CRC bytes are taken
            // as given, not computed.
            Assert.Equal("A815000102AB0C8A", DatalinkHexGenerator.GenerateSetModeCommand(2, 1, 0xAB, 0x0C));
        }

        [Theory]
        [InlineData("A8 16 02 01 00 E1 C1 8A", false)] // CRC byte changed
        [InlineData("A7 16 02 01 00 E1 C0 8A", false)] // header
        [InlineData("A8 16 02 01 00 E1 C0 8B", false)] // footer
        public void RateReply_FailsOnAnyBadByte(string reply, bool ok)
        {
            Assert.Equal(ok, _dl.ParseDatalinkRateResponse(B(reply)));
        }

        [Fact]
        public void RateArguments_AndReplyLength_AreChecked()
        {
            // UART value 5 and CAN value 6 are refused, while CAN value 2 is accepted in the test
            // above.
            Assert.Throws<ArgumentOutOfRangeException>(() => _dl.GenerateDatalinkRateCommand(MelvatoEnum.RateType.UartRate, 5));
            Assert.Throws<ArgumentOutOfRangeException>(() => _dl.GenerateDatalinkRateCommand(MelvatoEnum.RateType.CanRate, 6));
            Assert.Throws<ArgumentException>(() => _dl.ParseDatalinkRateResponse(new byte[7]));
        }

        [Fact]
        public void FixedCommands_HaveNoCrc_AndTheirThirdByteIsFFMinusTheCode()
        {
            var fixedFrames = new[]
            {
                _dl.GenerateDatalinkHandshake(), _dl.GenerateDatalinkDetailInfoCommand(), _dl.GenerateDatalinkStatusCommand(),
                _dl.GenerateGetDeviceIdCommand(), _dl.GenerateGetDeviceVersionCommand(),
                _dl.GenerateGetDeviceSerialNumberCommand(), _dl.GenerateGetDeviceStatusCommand()
            };
            foreach (MessagePackage p in fixedFrames)
            {
                Assert.Equal(4, p.Data.Length);
                Assert.Equal(new byte[] { 0xA8, 0x8A }, new[] { p.Data[0], p.Data[3] });
                // For the status command, code 0x17 gives 0xFF - 0x17 = 0xE8.
                Assert.Equal(0xFF - p.Data[1], p.Data[2]);
            }
            Assert.Equal(B("A8 17 E8 8A"), _dl.GenerateGetDeviceStatusCommand().Data);
        }

        [Fact]
        public void BoxReplies_AreDecodedFromByteThree()
        {
            Assert.True(_dl.ParseDatalinkResponse(B("A8 02 FD 8A")));
            Assert.False(_dl.ParseDatalinkResponse(B("A8 02 FC 8A")));
            Assert.False(_dl.ParseDatalinkResponse(null));

            Assert.Equal(9, _dl.ParseDeviceIdResponse(B("A8 14 00 09 00 8A")));
            // Bytes 3 to 5 (01 02 0A) are printed in decimal and joined with dots.
            Assert.Equal("1.2.10", _dl.ParseDeviceVersionResponse(B("A8 15 00 01 02 0A 00 8A")));
            // Six bytes from byte 3 are written as upper-case hex without separators; nine bytes
            // in all are too few.
            Assert.Equal("12AB0001FF0E", _dl.ParseDeviceSerialNumberResponse(B("A8 16 00 12 AB 00 01 FF 0E 8A")));
            Assert.Throws<ArgumentException>(() => _dl.ParseDeviceSerialNumberResponse(new byte[9]));

            // mode 3, style 3, CAN up, UART down, 45 °C, 0x012C = 30.0 V, error 7
            Dictionary<string, object> s = _dl.ParseDatalinkStatusResponse(B("A8 02 00 03 03 01 00 2D 01 2C 07 00 8A"));
            // Fields come from fixed bytes: 3 and 4 the two enums, 5 and 6 the link flags, 7 the
            // temperature, 8 and 9 the voltage big-endian in tenths, and 10 the error code.
            Assert.Equal(MelvatoEnum.DatalinkMode.CAN模块升级, s["工作模式"]);
            Assert.Equal(MelvatoEnum.DatalinkStyle.CAN大数据转发, s["子模式"]);
            Assert.Equal(true, s["CAN 连接状态"]);
            Assert.Equal(false, s["UART 连接状态"]);
            // The value is expected as a byte, the type the dictionary stores for this field.
            Assert.Equal((byte)45, s["温度"]);
            Assert.Equal(30.0, s["电压"]);
            Assert.Equal((byte)7, s["错误码"]);

            Dictionary<string, object> d = _dl.ParseDatalinkDetailInfoResponse(B("A8 07 00 01 02 03 04 03 02 04 01 01 00 64 00 00 8A"));
            // Bytes 3–4 and 5–6 give the versions "1.2" and "3.4"; the 0x64 comes back as quality
            // 100.
            Assert.Equal("1.2", d["硬件版本"]);
            Assert.Equal("3.4", d["固件版本"]);
            Assert.Equal(MelvatoEnum.DatalinkBaudRate.Baud921600, d["波特率"]);
            Assert.Equal(MelvatoEnum.CanBusRate.Rate500Kbps, d["CAN 速率"]);
            Assert.Equal(true, d["连接状态"]);
            Assert.Equal((byte)100, d["通信质量"]);
        }

        [Fact]
        public void ChannelScans_MapBitIOfBytes4And5ToChannels()
        {
            Assert.Equal(B("A8 11 00 00 00 00 00 8A"), _dl.GenerateUartChannelScanRequest().Data);
            // The CAN scan starts with A6 and carries its argument in byte 4; 1 is accepted and 2
            // is refused.
            Assert.Equal(B("A6 11 00 00 01 00 00 8A"), _dl.GenerateCanChannelScanRequest(1).Data);
            Assert.Throws<ArgumentOutOfRangeException>(() => _dl.GenerateCanChannelScanRequest(2));

            // 05 80: channels 0, 2 and 15.
            List<bool> uart = _dl.ParseUartChannelScanResponse(B("A8 11 00 00 05 80 00 8A 00 00 00 00"));
            // Byte 4 maps to channels 0–7 and byte 5 to channels 8–15, with bit i giving channel
            // i. So 0x05 sets bits 0 and 2, and 0x80 in byte 5 is channel 8 + 7 = 15.
            Assert.Equal(new[] { 0, 2, 15 }, Enumerable.Range(0, 16).Where(i => uart[i]));
            Assert.Equal(16, uart.Count);
            // The CAN reply has A6 first and 6A at byte 7; 0x01 in byte 5 is channel 8.
            List<bool> can = _dl.ParseCanChannelScanResponse(B("A6 11 00 00 00 01 00 6A 00 00 00 00"));
            Assert.Equal(new[] { 8 }, Enumerable.Range(0, 16).Where(i => can[i]));

            // Each reply must carry its own marker at byte 7 (8A for UART, 6A for CAN) and be
            // twelve bytes long; otherwise it throws.
            Assert.Throws<ArgumentException>(() => _dl.ParseUartChannelScanResponse(B("A8 11 00 00 05 80 00 6A 00 00 00 00")));
            Assert.Throws<ArgumentException>(() => _dl.ParseCanChannelScanResponse(B("A6 11 00 00 05 80 00 8A 00 00 00 00")));
            Assert.Throws<ArgumentException>(() => _dl.ParseUartChannelScanResponse(B("A8 11 00 00 05 80 00 8A 00 00 00")));
        }
    }
}

/*
 * Checks the exact bytes that the shared CAN protocol tool and the upgrade tool build for the CAN
 * module and ESC bootloader upgrade steps. Each expected frame is written as a spaced hex string
 * and turned into bytes by B, so a frame can be traced field by field against the builder's
 * inputs. Inputs of the wrong size are expected to raise ArgumentException. The reply parsers are
 * expected to accept only an exact reply and to return false for null. A device-info reply and
 * module-info replies are cut into fixed-width fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.Common.CommonDeviceHid.DataLink;
using Xunit;
using static Tests.Sydenor.Protocol.Hex;

namespace Tests.Sydenor.Protocol
{
    /// <summary>Upgrade frames for the CAN module (A6/A8 … 6A/8A) and the ESC bootloader (F5 …), reply checks, device info.</summary>
    public class UpgradeFrameTests
    {
        /// <summary>
        /// All tests use the tool's single Instance, and no builder or parser is set up before it
        /// is called.
        /// </summary>
        private readonly MelvatoProtocolTool_DataLinik_Can _can = MelvatoProtocolTool_DataLinik_Can.Instance;

        [Fact]
        public void CanModuleFrames_AppendTheModbusCrcLowByteFirst()
        {
            // CRC-16/Modbus(A8 15 00 01 02) = 0x85C1; (A6 12 00 00 03) = 0x6069.
            Assert.Equal(B("A8 15 00 01 02 C1 85 8A"), _can.GenerateCanUpgradeModeRequest().Data);
            // The channel argument 3 becomes the last byte before the CRC, in the same A6 12 00 00
            // position that the mode request fills with 15 00 01 02.
            Assert.Equal(B("A6 12 00 00 03 69 60 6A"), _can.GenerateSelectCanChannelRequest(3).Data);
            // The scan request is only four bytes and carries no CRC; its third byte is 0xFF -
            // 0x11 = 0xEE.
            Assert.Equal(B("A6 11 EE 6A"), _can.GenerateCanChannelScanRequest().Data);
            byte[] chunk = _can.GenerateCanModuleUpgradeDataRequest(1, 2, new byte[16]).Data;
            // Sixteen data bytes give a 24-byte frame.
            Assert.Equal(24, chunk.Length);
            // The two arguments 1 and 2 appear as bytes 2 and 3, right after A6 0C.
            Assert.Equal(B("A6 0C 01 02 00"), chunk.Take(5));
            // A 15-byte chunk raises an exception rather than being padded.
            Assert.Throws<ArgumentException>(() => _can.GenerateCanModuleUpgradeDataRequest(1, 2, new byte[15]));
        }

        [Fact]
        public void BootloaderFrames_CarryLittleEndianSizesAndTheModbusCrc()
        {
            // CRC-16/Modbus(F5 01 FE 01 00) = 0x89C9, low byte first; both tools build the same handshake.
            Assert.Equal(B("F5 01 FE 01 00 C9 89"), _can.GenerateHandshakeRequest().Data);
            // The handshake from the upgrade tool must match the CAN tool's byte for byte.
            Assert.Equal(_can.GenerateHandshakeRequest().Data, new MelvatoProtocolTool_Upgrade().GenerateUpgradeHandshake().Data);

            // 1000 bytes at 256 a packet: size 0x3E8, 4 packets, 0x100 each, each 4 bytes little-endian,
            // then 4 zero bytes; length 0x0012 covers the 2-byte packet id and those 16 bytes.
            Assert.Equal(B("F5 21 DE 05 00 12 00 00 00 E8 03 00 00 04 00 00 00 00 01 00 00 00 00 00 00 2A 7A"),
                _can.GenerateSetPacketFormatRequest(1000, 256).Data);
            // A packet size of 100 is rejected for the same 1000-byte image that 256 accepts.
            Assert.Throws<ArgumentException>(() => _can.GenerateSetPacketFormatRequest(1000, 100));

            // 40 bytes at 16 a packet: 3 packets numbered 0..2; the last holds bytes 32..39,
            // length 10 (8 data + 2 id) in 4 bytes, packet id 2 in 2 bytes.
            byte[] firmware = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            // 40 bytes split by 16 give packets of 16, 16 and 8 bytes, so the count is 3.
            List<MessagePackage> packets = _can.GenerateFirmwareDatasRequest(firmware, 16);
            Assert.Equal(3, packets.Count);
            // The fourth byte selects the step: 05 sets the packet format, 06 carries data and 07
            // verifies, matching the command bytes in the replies below.
            Assert.Equal(B("F5 21 DE 06 00 0A 00 00 00 02 00 20 21 22 23 24 25 26 27 61 2D"), packets[2].Data);
            // Empty firmware yields an empty list, not a frame with no data.
            Assert.Empty(_can.GenerateFirmwareDatasRequest(new byte[0], 16));

            byte[] info = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
            // The verify frame's third byte is 0xFF - 0x21 = 0xDE, as in the other 0x21 frames.
            Assert.Equal(B("F5 21 DE 07 00 05 00 00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F CF DC"),
                _can.GenerateFirmwareVerifyRequest(5, info).Data);
            // Verify info must be 16 bytes; 15 raises an exception.
            Assert.Throws<ArgumentException>(() => _can.GenerateFirmwareVerifyRequest(5, new byte[15]));

            // The ESC bootloader's transfer frame: 16-bit length and packet number, CRC high byte first.
            Assert.Equal(B("F5 21 DE 06 00 10 00 01 00 00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 26 97"),
                new MelvatoProtocolTool_Upgrade().GenerateFirmwareTransferCommand(1, info).Data);
            // Seventeen bytes of transfer data raise an exception, while the 16 bytes above are
            // accepted.
            Assert.Throws<ArgumentException>(() => new MelvatoProtocolTool_Upgrade().GenerateFirmwareTransferCommand(1, new byte[17]));
        }

        /// <summary>
        /// Each row names a parser, a reply and the expected result. One trailing byte too many, a
        /// changed final byte, a missing byte or the wrong command byte turns true into false. In
        /// every reply the third byte is 0xFF minus the second: FD for 02, FE for 01, 7E for 81.
        /// </summary>
        public static TheoryData<string, string, bool> Replies => new TheoryData<string, string, bool>
        {
            { "mode", "A8 02 FD 8A", true },
            { "mode", "A8 02 FD 8A 00", false },
            { "select", "A6 02 FD 6A", true },
            { "module", "A6 01 FE 6A", true },
            { "module", "A6 02 FD 6A", false },
            { "handshake", "F5 81 7E 01 00 00 00", true },
            { "handshake", "F5 81 7E 01 00 00 01", false },
            { "format", "F5 81 7E 05 00 AA BB CC", true },
            { "format", "F5 81 7E 05 00 AA BB", false },
            { "data", "F5 81 7E 06 00 00 00", true },
            { "verify", "F5 81 7E 07 00 00 00", true },
            { "verify", "F5 81 7E 06 00 00 00", false },
        };

        [Theory]
        [MemberData(nameof(Replies))]
        public void Replies_AreMatchedWhole(string which, string reply, bool ok)
        {
            // Any name not listed, here only "verify", falls through to the verify parser.
            Func<byte[], bool> parse = which switch
            {
                "mode" => _can.ParseCanUpgradeModeResponse,
                "select" => _can.ParseSelectCanChannelResponse,
                "module" => _can.ParseCanModuleHandshakeResponse,
                "handshake" => _can.ParseHandshakeResponse,
                "format" => _can.ParseSetPacketFormatResponse,
                "data" => _can.ParseFirmwareDataResponse,
                _ => _can.ParseFirmwareVerifyResponse,
            };
            Assert.Equal(ok, parse(B(reply)));
            // Every parser must return false on null instead of throwing.
            Assert.False(parse(null));
        }

        [Fact]
        public void DeviceInfoAndModuleInfo_AreCutIntoTheirFields()
        {
            // A 70-byte reply holds four 16-byte fields starting at offset 6. The loop marks the
            // first byte of each field at offsets 6, 22, 38 and 54. The last field ends at byte
            // 69.
            byte[] reply = new byte[70];
            for (int i = 0; i < 4; i++) reply[6 + 16 * i] = (byte)(0x10 + i);
            var info = _can.ParseDeviceInfoResponse(reply);
            Assert.Equal(16, info.SoftwareVersion.Length);
            Assert.Equal(new byte[] { 0x10, 0x11, 0x12, 0x13 },
                new[] { info.SoftwareVersion[0], info.HardwareVersion[0], info.DeviceType[0], info.CommunicationVersion[0] });
            // A 23-byte reply is too short and raises an exception.
            Assert.Throws<ArgumentException>(() => _can.ParseDeviceInfoResponse(new byte[23]));

            byte[] module = B("A6 07 00 00 01 02 03 6A 00 00 00 00 00 00 00 00 00 00 00 09");
            // The parser returns bytes 4 through 19 of the 20-byte reply, so m[15] is reply[19],
            // which is 09.
            List<byte> m = _can.ParseReadCanModuleInfoResponse(module);
            Assert.Equal(16, m.Count);
            Assert.Equal(new byte[] { 1, 2, 3, 0x6A }, m.Take(4));
            Assert.Equal(9, m[15]);
            // With the last byte cut off the reply is 19 bytes and is rejected.
            Assert.Throws<ArgumentException>(() => _can.ParseReadCanModuleInfoResponse(module.Take(19).ToArray()));
            // The first 10 bytes of the same reply give the scan result as bytes 4 through 9.
            Assert.Equal(new byte[] { 1, 2, 3, 0x6A, 0, 0 }, _can.ParseCanChannelScanResponse(module.Take(10).ToArray()));
            // The same length with A8 11 in place of A6 07 as the first two bytes raises an
            // exception.
            Assert.Throws<ArgumentException>(() => _can.ParseCanChannelScanResponse(B("A8 11 00 00 01 02 03 6A 00 00")));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.Common.CommonDevice.Entity;
using SYDENOR.Common.CommonDeviceHid.DataLink.HexUtils;
using Xunit;

namespace Tests.Sydenor.Protocol
{
    /// <summary>
    /// Firmware update over the data link, driven through its send callback, which answers at once.
    /// Frames: report id, A8, command, XMODEM CRC of A8+command low byte first, 8A; the box acknowledges 05 A8 02 FD 8A ….
    /// </summary>
    public class FirmwareUpdaterDataLinkTests
    {
        private static readonly byte[] Data1 = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray(); // 2 packets
        private static readonly byte[] Data2 = Enumerable.Repeat((byte)0xEE, 16).ToArray();           // 1 packet

        private const string P0 = "04A80C100000" + "0102030405060708090A0B0C0D0E0F10" + "ECCA8A"; // packet 0, index 00 00
        private const string P1 = "04A80C100100" + "11121314" + "58168A";                         // short last packet, length byte stays 16
        private const string V1 = "02A80C000300" + "28328A";                                       // verify: 2 written + 1
        private const string Q0 = "04A804100000" + "EEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEE" + "F7428A"; // main program uses header 04
        private const string V2 = "02A804000200" + "DA848A";

        private readonly List<string> _sent = new List<string>();
        private readonly List<string> _log = new List<string>();
        private readonly List<(string, int, int)> _steps = new List<(string, int, int)>();

        private bool Run(Func<CommandResult, string> reply)
        {
            FirmwareUpdaterDataLink.Instance.SetCallback(_log.Add, (s, stage, pct) => _steps.Add((s, stage, pct)),
                c => { _sent.Add(c.hex); return reply(c); });
            return FirmwareUpdaterDataLink.Instance.PerformFirmwareUpdate(Data1, Data2);
        }

        [Fact]
        public void Update_SendsBothImagesPacketByPacket_ThenVerifiesEach()
        {
            Assert.True(Run(c => "05 a8 02 fd 8a 00"));
            Assert.Equal(new[] { P0, P1, V1, Q0, V2 }, _sent);
            // Progress over 3 packets in all: 33, 66, then the main program's packet 100.
            Assert.Equal(new[] { ("升级写入中", 1, 0), ("通讯程序写入中", 2, 33), ("通讯程序写入中", 2, 66), ("主程序写入中", 2, 100), ("升级完成", 3, 100) }, _steps);
            Assert.Equal("升级完成", _log.Last());

            // The prepared command lists hold the same frames.
            var updater = FirmwareUpdaterDataLink.Instance;
            Assert.Equal(new[] { P0, P1 }, updater.PrepareFirmwareData1Packets(Data1).Select(p => p.commatd.hex));
            Assert.Equal(new[] { Q0 }, updater.PrepareFirmwareData2Packets(Data2).Select(p => p.commatd.hex));
            Assert.Equal(new[] { P0, P1 }, updater.PrepareFirmwareDataPacketsOptimized(Data1).Select(c => c.hex));
            Assert.Equal(200, updater.PrepareFirmwareDataPacketsOptimized(Data2, false).Single().Timeout);
            Assert.Empty(updater.PrepareFirmwareData1Packets(null));
        }

        [Theory]
        [InlineData("1发送", "05A802FD8A", "通讯程序写入失败", 1)]   // five bytes are not enough here
        [InlineData("2验证", "", "通讯程序校验失败", 3)]
        [InlineData("3发送", "05A802FD8B00", "主程序写入失败", 4)]
        [InlineData("4验证", "A802FD8A0000", "主程序校验失败", 5)]
        public void AnUnacknowledgedCommand_StopsTheUpdate(string command, string badReply, string failure, int sentCount)
        {
            Assert.False(Run(c => c.name.StartsWith(command) ? badReply : "05A802FD8A00"));
            Assert.Equal(sentCount, _sent.Count);
            Assert.Equal((failure, 4, -1), _steps.Last());
        }

        [Fact]
        public void AThrowingSend_EndsTheUpdateWithFalseAndALogLine()
        {
            Assert.False(Run(c => throw new TimeoutException("无应答")));
            Assert.Equal("升级过程中发生异常: 无应答", _log.Single());
        }
    }
}

/*
 * Checks the CRC and sum helpers on the ASCII check input "123456789", on empty input and on small
 * hand-worked inputs, plus the hex-sum argument checks and array joining; tuple results give the
 * high byte first.
 */
using System;
using System.Linq;
using System.Text;
using SYDENOR.Common.CommonDeviceHid.DataLink;
using SYDENOR.Common.CommonDeviceHid.DataLink.HexUtils;
using Xunit;
using static Tests.Sydenor.Protocol.Hex;

namespace Tests.Sydenor.Protocol
{
    /// <summary>Checksums, against the published check values of "123456789".</summary>
    public class ChecksumTests
    {
        private static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void Crcs_GiveTheStandardCheckValues()
        {
            Assert.Equal(0x4B37, MelvatoCrc.CalculateCrc16(Check));      // CRC-16/MODBUS
            Assert.Equal(0x29B1, MelvatoCrc.CalculateCrcModbus(Check));  // CRC-16/CCITT-FALSE (as its comment says)
            Assert.Equal(0x31C3, MelvatoCrc.CalculateCrcModem(Check));   // CRC-16/XMODEM
            Assert.Equal(0xF4, MelvatoCrc.CalculateCrc8(Check));         // CRC-8 (poly 07, init 0)
            Assert.Equal(0x31C3, Crc16.Compute(Check, Crc16.XModem));
            Assert.Equal(((byte)0x31, (byte)0xC3), CrcUtils.CalculateCrc(Check));
            Assert.Equal(((byte)0x4B, (byte)0x37), CrcUtils.CalculateCrcModbus(Check));
            // With no bytes, the 0xFFFF start value comes back unchanged.
            Assert.Equal(0xFFFF, MelvatoCrc.CalculateCrc16(new byte[0]));
            // A plain XOR: 0x12 ^ 0x34 = 0x26, then ^ 0x56 = 0x70.
            Assert.Equal(0x12 ^ 0x34 ^ 0x56, MelvatoCrc.CalculateDatalinkCrc(new byte[] { 0x12, 0x34, 0x56 }));
        }

        [Fact]
        public void CrcFrame_DropsTheFirstByte_AppendsXmodemCrcHighFirst_And8A()
        {
            // The CRC covers only the bytes after the dropped A8, which here are the check input,
            // hence the same 0x31C3.
            Assert.Equal("313233343536373839" + "31C3" + "8A", Crc16.CalculateCrcFrame("A8313233343536373839"));
        }

        [Theory]
        [InlineData("01 02 FF", 8, "02")]      // 0x102 masked to 8 bits
        [InlineData("FF FF", 16, "01FE")]     // padded to 4 digits
        [InlineData("  ", 16, "0000")]
        public void CalculateSum_MasksAndPadsToTheWidth(string hex, int width, string sum)
        {
            // Spaces are ignored, so an all-space string sums to zero.
            Assert.Equal(sum, MelvatoCrc.CalculateSum(hex, width));
        }

        [Fact]
        public void CalculateSum_RejectsOddLengthAndOtherWidths_CombineJoinsInOrder()
        {
            // Assert.Throws needs exactly ArgumentException, not a derived type; in these tests
            // only widths 8 and 16 are accepted.
            Assert.Throws<ArgumentException>(() => MelvatoCrc.CalculateSum("123", 8));
            Assert.Throws<ArgumentException>(() => MelvatoCrc.CalculateSum("12", 12));
            // The empty middle array adds nothing.
            Assert.Equal(B("01 02 03"), MelvatoCrc.CombineArrays(new byte[] { 1 }, new byte[0], new byte[] { 2, 3 }));
        }
    }
}

/*
 * Checks which identifier bits and payload bytes the ESC command builders write, which arguments
 * they refuse, and how ESC replies are decoded. Service frames hold priority from bit 26, the
 * service code from bit 18, a reply flag at bit 17 and the node in the low bits. Reply parsers
 * skip the four identifier bytes and read their fields big-endian.
 */
using System;
using System.Collections.Generic;
using SYDENOR.Common.CommonDeviceHid.DataLink;
using Xunit;
using static Tests.Sydenor.Protocol.Hex;

namespace Tests.Sydenor.Protocol
{
    /// <summary>ESC CAN frames (29-bit id big-endian in bytes 0-3, then the payload) and ESC replies.</summary>
    public class EscCanFrameTests
    {
        private readonly MelvatoProtocolTool _tool = new MelvatoProtocolTool();
        private readonly MelvatoProtocolTool_Param _param = new MelvatoProtocolTool_Param();

        /// <summary>
        /// Fixed commands pad the payload with zeros to eight bytes, giving twelve-byte frames;
        /// GenerateServiceFrame and the setters do not pad, so two payload bytes give six. Passing
        /// false as the fourth argument sets bit 17, turning 0x7C into 0x7E. A limit of 101 A gives
        /// 50, with the half dropped. 20001 is 0x4E21, which shifted left by 11 is 0x02710800.
        /// </summary>
        [Fact]
        public void EscCommands_PutPriorityServiceRequestBitAndNodeIntoTheId_ThenThePayload()
        {
            // 1<<26 | 0xCB<<18 | request(0)<<17 | 5 = 0x072C0005; interval 500 = 0x01F4 little-endian, 0x01 starts.
            Assert.Equal(B("07 2C 00 05 F4 01 01 00 00 00 00 00"), _tool.GenerateContinuousDataReadCommand(5, 500).Data);
            // A reply sets bit 17: 2<<26 | 0xDF<<18 | 1<<17 | 0x6A = 0x0B7E006A.
            Assert.Equal(B("0B 7E 00 6A 01 02"), MelvatoProtocolTool.GenerateServiceFrame(2, 0xDF, 0x6A, false, new byte[] { 1, 2 }, "").Data);
            // 2<<26 | 0xD9<<18 | 5: 101 A at 2 A per bit gives 50.
            Assert.Equal(B("0B 64 00 05 32 00 00 00 00 00 00 00"), _tool.GenerateCurrentLimitCommand(5, 101).Data);
            // Scan: message frame, 20001<<11 | 1 = 0x02710801.
            Assert.Equal(B("02 71 08 01 03 00 00 00 00 00 00 00"), _param.GenerateScanCommand().Data);
            // Setters end with 0xC0: ID (0xD2) new ID then 0x01; light (0xD4) 0x01, red|blue = 0x05, frequency.
            Assert.Equal(B("0B 48 00 10 20 01 C0"), _param.GenerateIdSettingCommand(0x10, 0x20).Data);
            // 0x0B50 is 2 << 26 | 0xD4 << 18 with node 1. The arguments are node, frequency 3 and
            // three flags, with the first and third flags setting bits 0 and 2.
            Assert.Equal(B("0B 50 00 01 01 05 03 C0"), _param.GenerateLightSettingCommand(1, 3, true, false, true).Data);
            // 0x0B5C is 2 << 26 | 0xD7 << 18 with node 7; true is written as 01 before the closing
            // 0xC0.
            Assert.Equal(B("0B 5C 00 07 01 C0"), _param.GenerateThrottleModeCommand(7, true).Data);
            // 0xDF sub-commands sit in the first payload byte.
            Assert.Equal(B("0B 7C 00 6A 09 00 00 00 00 00 00 00"), _param.GenerateNormalParamReadCommand(0x6A).Data);
            // Index 4 is the first payload byte, just after the identifier.
            Assert.Equal(0x11, _tool.GenerateUnlockEscCommand(1).Data[4]);
        }

        [Fact]
        public void OutOfRangeArguments_AreRejectedBeforeAFrameIsBuilt()
        {
            // Priority 32 and service code 256 are refused, and a message frame refuses nine
            // payload bytes.
            Assert.Throws<ArgumentOutOfRangeException>(() => MelvatoProtocolTool.GenerateServiceFrame(32, 0xDF, 1, true, new byte[8], ""));
            Assert.Throws<ArgumentOutOfRangeException>(() => MelvatoProtocolTool.GenerateServiceFrame(2, 256, 1, true, new byte[8], ""));
            Assert.Throws<ArgumentException>(() => MelvatoProtocolTool.GenerateMessageFrame(0, 1, 1, new byte[9], ""));
            Assert.Throws<ArgumentOutOfRangeException>(() => _tool.GenerateBuzzerTestCommand(0));
            Assert.Throws<ArgumentOutOfRangeException>(() => _tool.GenerateBuzzerTestCommand(128));
            // 1001 is refused here, while 500 is accepted in the test above.
            Assert.Throws<ArgumentOutOfRangeException>(() => _tool.GenerateContinuousDataReadCommand(1, 1001));
            Assert.Throws<ArgumentOutOfRangeException>(() => _tool.GenerateMotorStartCommand(1, 101));
            Assert.Throws<ArgumentOutOfRangeException>(() => _tool.GenerateOverTempProtectionCommand(1, 49));
            // New id 0x7E is refused while 0x20 is accepted above; frequency 6 is refused while 3
            // is accepted.
            Assert.Throws<ArgumentOutOfRangeException>(() => _param.GenerateIdSettingCommand(1, 0x7E));
            Assert.Throws<ArgumentOutOfRangeException>(() => _param.GenerateLightSettingCommand(1, 6, true, true, true));
        }

        [Fact]
        public void EscReplies_AreDecodedBigEndianWithTheirScales()
        {
            // 0x012C = 30.0 °C, 0x00FA = 25.0 A, 0x0960 = 24.00 V, 0x000186A0 = 100000 rpm.
            Dictionary<string, object> d = _tool.ParseContinuousDataResponse(B("00 00 00 00 01 2C 00 FA 09 60 00 01 86 A0"));
            // The 14-byte reply is the shortest accepted, since 13 bytes throws. Temperature and
            // current are in tenths, voltage in hundredths.
            Assert.Equal(30.0, d["温度"]);
            Assert.Equal(25.0, d["电流"]);
            Assert.Equal(24.0, d["电压"]);
            Assert.Equal(100000, d["转速"]);

            Dictionary<string, object> p = _tool.ParseGeneralParamResponse(B("00 00 00 00 07 01 01 02 00 5A 32 28"));
            Assert.Equal((byte)7, p["ID"]);
            Assert.Equal(MelvatoEnum.MotorType.外转子, p["电机类型"]);
            Assert.Equal("逆时针", p["转向"]);
            Assert.Equal(MelvatoEnum.StartType.硬启动, p["启动类型"]);
            Assert.Equal("CAN", p["油门模式"]);
            Assert.Equal(100, p["电流限制"]);

            Assert.Equal(24.0, _tool.ParseVoltageResponse(B("00 00 00 00 09 60 00 00")));
            // Four bytes read big-endian: 01 02 03 04 gives 0x01020304.
            Assert.Equal(0x01020304, _tool.ParseRpmResponse(B("00 00 00 00 01 02 03 04")));
            Assert.Throws<ArgumentException>(() => _tool.ParseContinuousDataResponse(new byte[13]));
            // A null reply is reported as ArgumentException, the exact type Assert.Throws
            // requires.
            Assert.Throws<ArgumentException>(() => _tool.ParseTemperatureResponse(null));
        }

        [Theory]
        [InlineData(0x03, "CRC 校验失败")]
        [InlineData(0x05, "未知状态")]
        public void UpgradeStatus_IsTheFirstPayloadByte(byte status, string text)
        {
            // The status byte is at index 4; 0x05 has no text of its own and gets the fallback
            // text.
            Assert.Equal(text, _tool.ParseUpgradeResponse(new byte[] { 0, 0, 0, 0, status }));
        }
    }
}

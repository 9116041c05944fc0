/*
 * Feeds AdvancedFaultParser hex dumps and checks the decoded statistics and fault records, the
 * console display and the format errors. A dump is a run of frames that each begin with the same
 * five bytes. The first frame holds device statistics and each later frame holds a group of fault
 * records. The sample dump is taken from the parser's own Test method; the short dumps are built
 * from the Stats and OneRecord pieces, whose multi-byte fields are little-endian.
 */
using Layui.Core.Common.CommonDeviceHid.Processor;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.SYDENOR.Processor
{
    /// <summary>
    /// DisableParallelization makes the "Console" tests run apart from every other collection while
    /// Console.Out is swapped.
    /// </summary>
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection { }

    [Collection("Console")]
    public class AdvancedFaultParserTests
    {
        /// <summary>The sample dump written in AdvancedFaultParser.Test() (its first string literal).</summary>
        private static string Sample()
        {
            var test = typeof(AdvancedFaultParser).GetMethod("Test");
            byte[] il = test.GetMethodBody().GetILAsByteArray();
            int at = Array.IndexOf(il, (byte)0x72); // ldstr
            // The four bytes after the opcode are the literal's metadata token, which the module
            // resolves to the string itself.
            return test.Module.ResolveString(BitConverter.ToInt32(il, at + 1));
        }

        /// <summary>
        /// Each byte takes two hex digits, so Zeros(28) gives 56 '0' characters.
        /// </summary>
        private static string Zeros(int bytes) => new string('0', bytes * 2);

        // statistics: device 7, powered on 3 times, 60 s; fault 2 seen twice, last at power-on 3, 10 s
        private static readonly string Stats = "F5A45B0A00" + "8600" + "07" + "0300" + "3C000000"
            + "0000" + "0200" + Zeros(28) + "0000" + "0300" + Zeros(28) + "00000000" + "0A000000" + Zeros(56) + "0000";
        // one record: 24.0 V, -0.2 A (0xFFFE), pulse 1500, speed 3000, throttle 50, Iq 5/-5, 80 A, status 0x0102, 45/38 °C
        private static readonly string OneRecord = "F5A45B0A00" + "0000" + "01"
            + "F000" + "FEFF" + "DC05" + "B80B" + "3200" + "0500" + "FBFF" + "5000" + "0201" + "2D" + "26" + "0000";

        [Fact]
        public void Parse_ReadsEveryRecordOfTheSampleDump()
        {
            var result = new AdvancedFaultParser().Parse(Sample());
            Assert.Equal((81u, 167u), (result.DeviceStatistics.PowerOnCount, result.DeviceStatistics.TotalRunTimeSeconds));
            // The sample yields one detail group, index 0, holding 51 records.
            Assert.Equal(new[] { 0 }, result.FaultDetails.Select(d => d.GroupIndex));
            Assert.Equal(51, result.FaultDetails[0].RecordCount);
            Assert.Equal("故障1", result.FaultDetails[0].Records[50].FaultName);
        }

        [Fact]
        public void Parse_AndDisplay_ShortDumpWithOneRecord()
        {
            var result = new AdvancedFaultParser().Parse(Stats + OneRecord + OneRecord);
            var stats = result.DeviceStatistics;
            // "0300" reads as 3 power-ons and "3C000000" reads as 60 seconds.
            Assert.Equal((7u, (ushort)3, TimeSpan.FromSeconds(60)), (stats.Id, stats.PowerOnCount, stats.TotalRunTime));
            // The second count slot holds the "0200" written for fault 2, and its last time is
            // "0A000000", which is 10 s.
            Assert.Equal((ushort)2, stats.FaultCountArray[1]);
            Assert.Equal(TimeSpan.FromSeconds(10), stats.LastFaultTime[1]);
            Assert.Equal(2, result.FaultDetails.Count);
            var detail = result.FaultDetails[1];
            Assert.Equal(("故障2", 1, 20), (detail.FaultType.Name, detail.RecordCount, detail.TotalAvailableBytes));
            var r = detail.Records[0];
            // "F000" is 240 tenths, or 24.0 V. "FEFF" is -2 tenths, or -0.2 A.
            Assert.Equal((1000u, 24.0, -0.2, 1500, 3000, 50, 5, -5, 80, 0x0102, 45, 38),
                (r.Id, r.BusVoltage, r.BusCurrent, (int)r.ThrottlePulse, (int)r.FeedbackSpeed, (int)r.OutputThrottle, (int)r.IqGiven,
                 (int)r.IqFeedback, (int)r.MaxPhaseCurrent, (int)r.StatusCode, (int)r.MosTemperature, (int)r.CapTemperature));

            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                new AdvancedFaultParser().DisplayResult(result);
                // The group is cut to 40 hex digits. It is accepted as a group but holds no full
                // record, so the display prints the no-records line.
                new AdvancedFaultParser().DisplayResult(new AdvancedFaultParser().Parse(Stats + OneRecord.Substring(0, 40)));
            }
            finally
            {
                Console.SetOut(console);
            }
            string text = output.ToString();
            Assert.Contains("累计上电次数: 3 次", text);
            Assert.Contains("故障类型 故障2: 2 次 (最后发生于第 3 次上电，时间: 00:00:10)", text);
            // Fault 1 has a count of 0, so the display leaves it out.
            Assert.DoesNotContain("故障类型 故障1:", text);
            Assert.Contains("解析记录数=1", text);
            Assert.Contains("    24.0     -0.2     1500     3000", text);
            Assert.Contains("没有可解析的故障记录", text);
        }

        [Theory]
        [InlineData(" ", typeof(ArgumentNullException))]
        [InlineData("00", typeof(FormatException))]
        [InlineData("F5A45B0A00", typeof(FormatException))]
        [InlineData("F5A45B0A00F5A45B0A00", typeof(FormatException))]
        public void Parse_RejectsMalformedDumps(string dump, Type error)
        {
            Assert.Throws(error, () => new AdvancedFaultParser().Parse(dump));
        }

        [Fact]
        public void Parse_RejectsWrongFunctionCodeShortGroupAndOddLength()
        {
            // Only the two bytes after the first frame's prefix change (8600 to 8700), and the
            // parse fails, so the parser checks that value.
            Assert.Throws<FormatException>(() => new AdvancedFaultParser().Parse(Stats.Replace("F5A45B0A008600", "F5A45B0A008700") + OneRecord));
            // A group frame with only two bytes after its prefix is too short and is rejected.
            Assert.Throws<FormatException>(() => new AdvancedFaultParser().Parse(Stats + "F5A45B0A000000"));
            // An odd number of hex digits is rejected.
            Assert.Throws<FormatException>(() => new AdvancedFaultParser().Parse(Stats + OneRecord + "0"));
        }

        [Theory]
        [InlineData("01020A0B00", new[] { 1, 2 })]
        [InlineData("123", new[] { 12, 3 })]
        [InlineData("", new int[0])]
        public void GetTaps_KeepsPositiveDecimalPairs(string hex, int[] taps)
        {
            // Hex text is read two digits at a time as decimal numbers. Pairs that are not decimal
            // (0A, 0B) or are zero are dropped, and a trailing single digit stands alone, so "123"
            // gives 12 and 3.
            Assert.Equal(taps, new AdvancedFaultParser().GetTaps(hex));
        }
    }
}

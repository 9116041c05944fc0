/*
 * Feeds hex text into a DeviceDataPacketProcessor and checks how it frames 16-byte messages and
 * groups them by sequence. A packet completes once types 524E, 534E and 544E of one sequence have
 * arrived. The tests cover leading noise, a repeated type, one-character chunks, a split start
 * marker and expiry.
 */
using Layui.Core.Common.CommonDeviceHid.Processor;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests.SYDENOR.Processor
{
    public class DeviceDataPacketProcessorTests
    {
        /// <summary>
        /// For ("07", "524E") the text is F107524E, then 22 filler characters, then EF: 32
        /// characters in all, so EF always sits 30 characters after F1.
        /// </summary>
        private static string Msg(string seq, string type, char fill = '0') => ("F1" + seq + type).PadRight(30, fill) + "EF";
        private static readonly string Three = Msg("07", "524E") + Msg("07", "534E") + Msg("07", "544E");

        [Fact]
        public void ThreeMessagesOfOneSequence_MakeOnePacket()
        {
            var processor = new DeviceDataPacketProcessor();
            // The leading 00 comes before any start marker, and sequence 08 gets only its 534E, so
            // it stays pending.
            processor.ProcessHexData("00" + Msg("08", "534E") + Three);
            Assert.Equal((1, 1), (processor.CompletePacketCount, processor.PendingPacketCount));
            Assert.True(processor.TryGetCompletePacket(out var packet));
            Assert.Equal(("07", Msg("07", "524E"), Msg("07", "534E"), Msg("07", "544E")),
                (packet.SequenceId, packet.Message524E, packet.Message534E, packet.Message544E));
            Assert.False(processor.TryGetCompletePacket(out _));
        }

        [Fact]
        public void RepeatedType_IsRefusedAndTheFirstCopyKept()
        {
            var processor = new DeviceDataPacketProcessor();
            processor.ProcessHexData(Msg("07", "524E") + Msg("07", "524E", '1') + Msg("07", "534E") + Msg("07", "544E"));
            Assert.True(processor.TryGetCompletePacket(out var packet));
            Assert.Equal(Msg("07", "524E"), packet.Message524E);
        }

        [Fact]
        public void ChunkedInput_IsReassembled()
        {
            var processor = new DeviceDataPacketProcessor();
            // There are two false starts: an F1 right before the first real F1, and a 33-character
            // fragment before the real 534E whose characters 30 and 31 are 00, not EF. Feeding one
            // character per call also checks that partial text is kept between calls.
            string input = "ABF1" + Three.Replace("F107534E", "F107534E".PadRight(33, '0') + "F107534E");
            foreach (char c in input)
                processor.ProcessHexData(c.ToString());
            Assert.Equal(1, processor.CompletePacketCount);
        }

        [Fact]
        public void StartMarkerSplitBetweenChunks_IsNotLost()
        {
            var processor = new DeviceDataPacketProcessor();
            processor.ProcessHexData(new string('0', 40) + "F");
            processor.ProcessHexData(Three.Substring(1));
            Assert.Equal(1, processor.CompletePacketCount);
        }

        [Fact]
        public void StalePendingPacket_Expires()
        {
            var processor = new DeviceDataPacketProcessor();
            processor.ProcessHexData(Msg("01", "524E"));
            Assert.Equal(1, processor.PendingPacketCount);
            // The pending packet of sequence 01 has to expire during this 5.5 s wait; the next
            // call then drops it, leaving only 02 pending.
            Thread.Sleep(5500);
            processor.ProcessHexData(Msg("02", "524E"));
            Assert.Equal(1, processor.PendingPacketCount);
            // Sequence 01 has lost its 524E, so these two messages cannot complete it.
            processor.ProcessHexData(Msg("01", "534E") + Msg("01", "544E"));
            Assert.Equal(0, processor.CompletePacketCount);
        }
    }
}

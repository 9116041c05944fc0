/*
 * Chooses a HID report layout for a payload from its source and length, and returns the finished
 * reports. SmartPack tries three routes in turn: an exact (source, length) entry in the static
 * map, a range match for UART or CAN tuning, and finally splitting into 0x0C big-data reports.
 * Every route ends in the nested HIDReportPacker, whose Pack switches on the report ID to one
 * builder per layout. The instance is created lazily and holds no state between calls.
 */
using System;
using System.Collections.Generic;


namespace SYDENOR.Common.CommonDeviceHid.DataLink
{
    public class SmartHIDPacker
    {
        /// <summary>
        /// Each value is the first byte written into its report.
        /// </summary>
        public enum ReportId : byte
        {
            PC_4Byte = 0x01,    // PC通讯，报文长度为4 (Byte0报文标识, Byte1断机控制、Byte2油门值高8位、Byte3油门值低8位)
            PC_8Byte = 0x02,    // PC通讯，报文长度为8 (Byte0报文标识, Byte1详见电调2.0, Byte2详见电调2.1, Byte3详见电调2.2, Byte4详见电调2.3, Byte5详见电调2.4, Byte6详见电调2.5, Byte7详见电调2.6)
            PC_9Byte = 0x03,    // PC通讯，报文长度为9 (Byte0报文标识, Byte1输入端口配置, Byte2输入量程配置, Byte3输入死区, Byte4输入速度响应, Byte5 RPM Limit 低字节, Byte6 RPM Limit 高字节, Byte7保留, Byte8保留)
            PC_24Byte = 0x04,    // PC通讯，报文长度为24 (Byte0报文标识， Byte1 到 Byte23详见电调1.8.x协议联调指令)

            DL_4Byte = 0x05,    // 遥控器通讯，报文长度为4 (Byte0报文标识, Byte1断机控制、Byte2油门值高8位、Byte3油门值低8位)
            DL_8Byte = 0x06,    // 遥控器通讯，报文长度为8 (Byte0报文标识, Byte1详见电调2.0, Byte2详见电调2.1, Byte3详见电调2.2, Byte4详见电调2.3, Byte5详见电调2.4, Byte6详见电调2.5, Byte7详见电调2.6)
            DL_9Byte = 0x07,    // 遥控器通讯，报文长度为9 (Byte0报文标识, Byte1输入端口配置, Byte2输入量程配置, Byte3输入死区, Byte4输入速度响应, Byte5 RPM Limit 低字节, Byte6 RPM Limit 高字节, Byte7保留, Byte8保留)
            DL_24Byte = 0x08,    // 遥控器通讯，报文长度为24 (Byte0报文标识， Byte1 到 Byte23详见电调1.8.x协议联调指令)

            // UART调参（长度1-47，Byte47为有效长度）
            UartTuning = 0x0A,

            // CAN调参（长度为11-61，Byte59、Byte60为校验和）
            CanTuning = 0x0B,

            // 大数据
            BigData = 0x0C
        }

        public enum DataSource
        {
            PC,
            DATALINK
        }

        // 实例化单例
        public static SmartHIDPacker Instance => _instance.Value;

        // 静态懒加载实例初始化所有映射
        private static readonly Lazy<SmartHIDPacker> _instance =
            new Lazy<SmartHIDPacker>(() => new SmartHIDPacker());

        // 映射表：(数据来源+数据长度) -> ReportId
        private static readonly Dictionary<Tuple<DataSource, int>, ReportId> _reportIdMap =
            new Dictionary<Tuple<DataSource, int>, ReportId>
            {
                // PC 来源映射
                { Tuple.Create(DataSource.PC, 4), ReportId.PC_4Byte },
                { Tuple.Create(DataSource.PC, 8), ReportId.PC_8Byte },
                { Tuple.Create(DataSource.PC, 9), ReportId.PC_9Byte },
                { Tuple.Create(DataSource.PC, 24), ReportId.PC_24Byte },

                // DATALINK 来源映射
                { Tuple.Create(DataSource.DATALINK, 4), ReportId.DL_4Byte },
                { Tuple.Create(DataSource.DATALINK, 8), ReportId.DL_8Byte },
                { Tuple.Create(DataSource.DATALINK, 9), ReportId.DL_9Byte },
                { Tuple.Create(DataSource.DATALINK, 24), ReportId.DL_24Byte },

                { Tuple.Create(DataSource.PC, 47), ReportId.UartTuning },
                { Tuple.Create(DataSource.DATALINK, 60), ReportId.CanTuning }
            };

        // 大数据最大包大小
        private const int MAX_BIG_DATA_PER_PACKET = 60;

        /// <summary>
        /// 智能PC端HID打包
        /// </summary>
        /// <param name="source">数据来源（PC/DATALINK）</param>
        /// <param name="data">数据</param>
        /// <returns>打包后的报文</returns>
        /// <exception cref="ArgumentException">无匹配场景且不支持分片</exception>
        public List<byte[]> SmartPack(DataSource source, byte[] data)
        {
            var result = new List<byte[]>();
            // Tuples compare by value, so a new tuple with the same source and length finds the
            // map entry. A null data array throws here.
            var key = Tuple.Create(source, data.Length);

            // 优先匹配固定场景映射
            if (_reportIdMap.TryGetValue(key, out var reportId))
            {
                // Example: 8 bytes from PC map to 0x02 and give one 9-byte report; 47 bytes from
                // PC map to UartTuning and give 49 bytes.
                result.Add(DirectPack(reportId, source, data));
                return result;
            }

            // 匹配通用场景
            if (MatchGeneralScene(source, data, out var packet))
            {
                // Reached for PC lengths 1–47 and DATALINK lengths 10–60 that the map did not
                // already take. Example: 5 bytes from PC become a 7-byte UART tuning report.
                result.Add(packet);
                return result;
            }

            // 自动分割大数据
            return AutoSplitBigData(source, data);
        }

        // 直接打包（固定场景）
        private byte[] DirectPack(ReportId reportId, DataSource source, byte[] data)
        {
            // HIDReportPacker has no fields, so a fresh one per call shares nothing with earlier
            // calls.
            return new HIDReportPacker().Pack(reportId, source, data, 0);
        }

        // 匹配通用场景（串口/CAN调参）
        private bool MatchGeneralScene(DataSource source, byte[] data, out byte[] packet)
        {
            packet = null;

            // 串口调参
            if (source == DataSource.PC && data.Length >= 1 && data.Length <= 47)
            {
                packet = new HIDReportPacker().Pack(ReportId.UartTuning, source, data, 0);
                return true;
            }

            // CAN调参
            if (source == DataSource.DATALINK && data.Length >= 10 && data.Length <= 60)
            {
                // DATALINK length 60 never gets here, because the map sends it to CanTuning first
                // with the same result.
                packet = new HIDReportPacker().Pack(ReportId.CanTuning, source, data, 0);
                return true;
            }

            return false;
        }

        // 自动分割大数据
        private List<byte[]> AutoSplitBigData(DataSource source, byte[] data)
        {
            // Reached for empty data, for PC data over 47 bytes, and for DATALINK lengths outside
            // 10–60 that the map does not list. Empty data gives an empty list. Unlike
            // HidReportTool.BuildReport0x0C, short chunks are not padded to 60 bytes.
            var packets = new List<byte[]>();
            int totalLength = data.Length;
            int processed = 0;
            byte packetNo = 0x00;

            while (processed < totalLength)
            {
                int thisLen = Math.Min(MAX_BIG_DATA_PER_PACKET, totalLength - processed);
                var dataChunk = new byte[thisLen];
                Array.Copy(data, processed, dataChunk, 0, thisLen);

                // Example: 150 bytes give chunks of 60, 60 and 30 numbered 0x00, 0x01 and 0x82.
                bool isLast = (processed + thisLen) == totalLength;
                if (isLast) packetNo = MarkEndPacket(packetNo);

                var bigPacket = new HIDReportPacker().Pack(ReportId.BigData, source, dataChunk, packetNo);
                packets.Add(bigPacket);

                processed += thisLen;
                // The number advances only between chunks, so the mark set above stays on the
                // number the last chunk used.
                if (!isLast)
                {
                    packetNo++;
                    // Numbers wrap from 0x7F to 0x00, as in HidReportTool.BuildReport0x0C, since the
                    // top bit is kept for the last-report mark.
                    if (packetNo > HidReportTool.MAX_PACKET_NUM) packetNo = 0x00;
                }
            }

            return packets;
        }

        // 标记最后一包
        private byte MarkEndPacket(byte packetNo)
        {
            // packetNo never exceeds 0x7F here because of the wrap in AutoSplitBigData, so only
            // the top bit changes.
            return (byte)(packetNo | 0x80);
        }


        // HID报文封装类
        private class HIDReportPacker
        {
            // 核心打包方法
            public byte[] Pack(ReportId reportId, DataSource source, byte[] data, byte packetNo = 0x00)
            {
                switch (reportId)
                {
                    case ReportId.PC_4Byte: return PackFixed((byte)ReportId.PC_4Byte, 4, data, source);
                    case ReportId.PC_8Byte: return PackFixed((byte)ReportId.PC_8Byte, 8, data, source);
                    case ReportId.PC_9Byte: return PackFixed((byte)ReportId.PC_9Byte, 9, data, source);
                    case ReportId.PC_24Byte: return PackFixed((byte)ReportId.PC_24Byte, 24, data, source);

                    case ReportId.DL_4Byte: return PackFixed((byte)ReportId.DL_4Byte, 4, data, source);
                    case ReportId.DL_8Byte: return PackFixed((byte)ReportId.DL_8Byte, 8, data, source);
                    case ReportId.DL_9Byte: return PackFixed((byte)ReportId.DL_9Byte, 9, data, source);
                    case ReportId.DL_24Byte: return PackFixed((byte)ReportId.DL_24Byte, 24, data, source);

                    case ReportId.UartTuning: return PackUartTuning(data);
                    case ReportId.CanTuning: return PackCanTuning(data);
                    case ReportId.BigData: return PackBigData(data, packetNo);

                    default: throw new ArgumentOutOfRangeException(nameof(reportId));
                }
            }

            // 固定报文打包
            private byte[] PackFixed(byte reportId, int dataLen, byte[] data, DataSource source)
            {
                // IDs 1–4 belong to PC and 5–8 to DATALINK. SmartPack's map always pairs them
                // correctly, so only a direct Pack call with a mismatched pair throws.
                if ((source == DataSource.PC && reportId >= 5) ||
                    (source == DataSource.DATALINK && reportId <= 4))
                {
                    throw new ArgumentException($"Report ID {reportId} 与来源 {source} 不匹配");
                }

                // The output is dataLen + 1 bytes: the ID followed by the unchanged data.
                if (data.Length != dataLen)
                    throw new ArgumentException($"需 {dataLen} 字节数据", nameof(data));

                var packet = new byte[data.Length + 1];
                packet[0] = reportId;
                Array.Copy(data, 0, packet, 1, data.Length);
                return packet;
            }

            // 串口调参打包
            private byte[] PackUartTuning(byte[] data)
            {
                if (data.Length < 1 || data.Length > 47)
                    throw new ArgumentException("串口调参数据需 1~47 字节", nameof(data));

                // Layout: ID, data, then the data length in the last byte, so the result is
                // data.Length + 2 bytes with no padding to 47. Example: 3 bytes give 5.
                var packet = new byte[data.Length + 2];
                packet[0] = (byte)ReportId.UartTuning;
                Array.Copy(data, 0, packet, 1, data.Length);
                packet[packet.Length - 1] = (byte)data.Length;
                return packet;
            }

            // CAN调参打包
            private byte[] PackCanTuning(byte[] data)
            {
                if (data.Length < 10 || data.Length > 60)
                    throw new ArgumentException("CAN 调参数据需 10~60 字节", nameof(data));

                // Header: ID, 0xA0, length, then seven zero bytes at 3–9, the positions
                // HidReportTool's 0x0B layout reads as packet number, frame ID and signature.
                var packet = new List<byte>(new byte[] { (byte)ReportId.CanTuning, HidReportTool.HEADER_0x0B, (byte)data.Length, 0, 0, 0, 0, 0, 0, 0 });
                packet.AddRange(data);

                byte crc = 0;
                // XOR of every byte after the ID, covering header, length, zeros and data. The
                // one-byte result is written twice to fill both checksum bytes, so the report is
                // data.Length + 12 bytes. HidReportTool.CalculateChecksum sums the bytes instead.
                for (int i = 1; i < packet.Count; i++) crc ^= packet[i];
                packet.Add(crc);
                packet.Add(crc);

                return packet.ToArray();
            }

            // 大数据打包
            private byte[] PackBigData(byte[] data, byte packetNo)
            {
                if (data.Length < 1 || data.Length > MAX_BIG_DATA_PER_PACKET)
                    throw new ArgumentException("大数据分片需 1~60 字节", nameof(data));

                // Layout: ID, data, packet number, data length. A full 60-byte chunk gives 63
                // bytes, the same size as HidReportTool's 0x0C report. Shorter chunks are not
                // padded, so the number and length sit right after the data.
                var packet = new byte[data.Length + 3];
                packet[0] = (byte)ReportId.BigData;
                Array.Copy(data, 0, packet, 1, data.Length);
                packet[data.Length + 1] = packetNo;
                packet[data.Length + 2] = (byte)data.Length;
                return packet;
            }
        }


    }
}

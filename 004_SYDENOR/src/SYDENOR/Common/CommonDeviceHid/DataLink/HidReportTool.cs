/*
 * Parses and builds the three HID report kinds 0x0A, 0x0B and 0x0C as fixed byte layouts, and
 * splits long payloads into numbered 0x0C reports. Parsing checks the first byte and a minimum
 * length, then copies fixed slices into the nested report classes; building writes the same
 * positions. In 0x0C packet numbers, the low seven bits count and the top bit flags the last
 * report; MarkAsLastPacket, BuildReport0x0C and IsLastPacket all follow that rule. SmartHIDPacker
 * reads MAX_PACKET_NUM and HEADER_0x0B from here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYDENOR.Common.CommonDeviceHid.DataLink
{
    public static class HidReportTool
    {
        // ************************ 常量定义 ************************
        // Report ID
        public const byte REPORT_ID_0x0A = 0x0A;  // 串口调参
        public const byte REPORT_ID_0x0B = 0x0B;  // CAN 调参
        public const byte REPORT_ID_0x0C = 0x0C;  // 大数据转发

        // CAN 调参固定头
        public const byte HEADER_0x0B = 0xA0;
        // 大数据包号最大值
        public const byte MAX_PACKET_NUM = 0x7F;


        // ************************ 报文解析 ************************
        // 解析 0x0A 报文为结构体
        public static Report0x0A ParseReport0x0A(byte[] rawData)
        {
            // Layout: ID at 0, data at 1–47, valid length at 48, so at least 49 bytes are needed.
            // Longer arrays are accepted and extra bytes ignored. Data always keeps all 47 bytes,
            // not just ValidLength of them.
            if (rawData.Length < 49 || rawData[0] != REPORT_ID_0x0A)
                throw new ArgumentException("无效的 0x0A 报文长度或 Report ID");

            return new Report0x0A
            {
                ReportId = rawData[0],       // ID（固定 0x0A）
                Data = rawData.Skip(1).Take(47).ToArray(),  // 数据区（47 字节）
                ValidLength = rawData[48]    // 有效长度
            };
        }

        // 解析 0x0B 报文为结构体
        public static Report0x0B ParseReport0x0B(byte[] rawData)
        {
            // Layout: ID 0, header 1, byte count 2, packet number 3, frame ID 4–7, signature 8–9,
            // data 10–60, checksum 61–62, so 63 bytes is the minimum. The header byte is copied
            // but not compared with 0xA0. BitConverter reads in the machine's byte order.
            if (rawData.Length < 63 || rawData[0] != REPORT_ID_0x0B)
                throw new ArgumentException("无效的 0x0B 报文长度或 Report ID");

            return new Report0x0B
            {
                ReportId = rawData[0],        // ID（固定 0x0B）
                Header = rawData[1],          // 固定头 A0
                ByteCount = rawData[2],       // 字节数
                PacketNum = rawData[3],       // 包序号
                CanFrameId = BitConverter.ToUInt32(rawData, 4),  // 4 字节帧 ID（小端）
                Signature = BitConverter.ToUInt16(rawData, 8),   // 2 字节校验
                Data = rawData.Skip(10).Take(51).ToArray(),      // 数据区（51 字节）
                Checksum = BitConverter.ToUInt16(rawData, 61)    // 2 字节校验和
            };
        }

        // 解析 0x0C 报文为结构体
        public static Report0x0C ParseReport0x0C(byte[] rawData)
        {
            // Layout: ID 0, data 1–60, packet number 61, valid count 62. PacketNum keeps its top
            // bit, so IsLastPacket can test it directly.
            if (rawData.Length < 63 || rawData[0] != REPORT_ID_0x0C)
                throw new ArgumentException("无效的 0x0C 报文长度或 Report ID");

            return new Report0x0C
            {
                ReportId = rawData[0],       // ID（固定 0x0C）
                Data = rawData.Skip(1).Take(60).ToArray(),  // 数据区（60 字节）
                PacketNum = rawData[61],     // 包号
                ValidBytes = rawData[62]     // 有效字节数
            };
        }


        // ************************ 二进制报文构建 ************************
        // 构建 0x0A 串口调参报文（固定 49 字节）
        public static byte[] BuildReport0x0A(byte[] data, byte validLength)
        {
            // With exactly 47 data bytes, the result is always 49 bytes, the same layout
            // ParseReport0x0A reads.
            if (data.Length != 47)
                throw new ArgumentException("0x0A 数据长度需为 47 字节");

            var packet = new List<byte> { REPORT_ID_0x0A };
            packet.AddRange(data);  // 47 字节数据
            packet.Add(validLength);  // 第 49 字节：有效长度

            return packet.ToArray();
        }

        // 构建 0x0B CAN 调参报文（固定 63 字节）
        public static byte[] BuildReport0x0B(byte byteCount, byte packetNum, uint canFrameId, ushort signature, byte[] data)
        {
            // Packet numbers are limited to seven bits so the top bit stays free for the
            // last-packet mark.
            if (packetNum > MAX_PACKET_NUM)
                throw new ArgumentException("包号超过最大值 0x7F");
            // Data is not padded, so the result is 12 + data.Length bytes: 4 leading bytes, 4
            // frame ID, 2 signature, the data, 2 trailing bytes. It reaches 63 only when data is
            // 51 bytes.
            if (data.Length > 51)
                throw new ArgumentException("0x0B 数据长度需 ≤51 字节");

            var packet = new List<byte>
            {
                REPORT_ID_0x0B,
                HEADER_0x0B,
                byteCount,
                packetNum
            };
            packet.AddRange(BitConverter.GetBytes(canFrameId));  // 4 字节帧 ID（小端）
            packet.AddRange(BitConverter.GetBytes(signature));  // 2 字节校验

            // 填充数据区（51 字节，不足部分不处理！由于设计上可以通过byteCount标识实际长度、原则上不进行补0处理）
            packet.AddRange(data);


            // 第 3 字节后 2 字节用于存储校验和
            packet.AddRange(BitConverter.GetBytes((ushort)0));  // 默认 0

            // The two trailing bytes stay zero; this method computes no checksum.
            return packet.ToArray();
        }

        // 分配大数据包号（最后一包设置最高位为 1）
        public static byte MarkAsLastPacket(byte packetNum)
        {
            if (packetNum > MAX_PACKET_NUM)
                throw new ArgumentException("普通包号不能超过 0x7F");
            // Example: 0x05 becomes 0x85.
            return (byte)(packetNum | 0x80);  // 最高位置 1
        }

        // 构建 0x0C 大数据报文
        public static List<byte[]> BuildReport0x0C(byte[] data, byte startPacketNum = 0x00, byte finalPacketNum = 0x00)
        {
            // Empty data returns an empty list because the loop never runs.
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (startPacketNum > MAX_PACKET_NUM)
                throw new ArgumentException("起始包号超过最大值 0x7F");

            var packets = new List<byte[]>();
            int totalLength = data.Length;
            int lengthProcessed = 0;
            byte packetNum = startPacketNum;

            while (lengthProcessed < totalLength)
            {
                int remaining = totalLength - lengthProcessed;
                int thisPacketLen = Math.Min(remaining, 60);  // 单包最大 60 字节
                // Example: 130 bytes give chunks of 60, 60 and 10, and only the third counts as
                // last.
                bool isLastPacket = (lengthProcessed + thisPacketLen) >= totalLength;

                // 数据截取
                byte[] dataPacket = new byte[thisPacketLen];
                Array.Copy(data, lengthProcessed, dataPacket, 0, thisPacketLen);

                // 构建 60 字节数据区
                byte[] fullPacket = new byte[60];
                // The rest of the 60-byte area stays zero, so every report is 63 bytes and its
                // last byte says how many data bytes are real.
                Array.Copy(dataPacket, fullPacket, thisPacketLen);

                // 标记最后一包（最高位=1）
                packetNum = isLastPacket ? (finalPacketNum == 0x00 ? (byte)(packetNum | 0x80) : finalPacketNum) : packetNum;

                // 组装报文
                var packet = new List<byte>
                {
                    REPORT_ID_0x0C
                };
                // For the last report the number has had its top bit set, or has been replaced by
                // finalPacketNum when that is non-zero. finalPacketNum is used exactly as given,
                // with no bit added.
                packet.AddRange(fullPacket);
                packet.Add(packetNum);
                packet.Add((byte)thisPacketLen);  // 有效字节数

                packets.Add(packet.ToArray());

                // 更新状态
                lengthProcessed += thisPacketLen;
                // Example starting at 0x7E with three reports: numbers 0x7E, 0x7F, then 0x00
                // marked as 0x80. The & 0x7F keeps the counter within seven bits.
                packetNum = (byte)((packetNum + 1) & 0x7F);  // 循环包号（溢出自动回绕）
            }

            return packets;
        }

        // 判断是否为最后一包（高位 =1）
        public static bool IsLastPacket(byte packetNum)
        {
            // True for any byte from 0x80 to 0xFF.
            return (packetNum & 0x80) != 0;
        }

        // ************************ 校验和计算 ************************
        public static ushort CalculateChecksum(byte[] data)
        {
            // Adds every byte as an int and keeps the low 16 bits. Example: 0xFF, 0xFF, 0x03 sum
            // to 0x0201.
            int sum = data.Sum(b => b);
            return (ushort)(sum & 0xFFFF);  // 取低 16 位（CAN 规格要求）
        }


        // 原始 0x0A 报文结构体
        public class Report0x0A
        {
            public byte ReportId { get; set; }     // Report ID
            public byte[] Data { get; set; }       // 47 字节数据区
            public byte ValidLength { get; set; }  // 第 49 字节有效长度
        }

        // 原始 0x0B 报文结构体
        public class Report0x0B
        {
            public byte ReportId { get; set; }      // Report ID
            public byte Header { get; set; }        // 固定头 A0
            public byte ByteCount { get; set; }     // 字节数
            public byte PacketNum { get; set; }     // 包序号
            public uint CanFrameId { get; set; }    // 4 字节帧 ID
            public ushort Signature { get; set; }   // 2 字节校验
            /// <summary>
            /// When parsed, this always holds the 51 bytes at 10–60, whatever ByteCount says.
            /// </summary>
            public byte[] Data { get; set; }        // 51 字节数据区
            public ushort Checksum { get; set; }    // 2 字节校验和
        }

        // 原始 0x0C 报文结构体
        public class Report0x0C
        {
            public byte ReportId { get; set; }     // Report ID
            /// <summary>
            /// When parsed, this is always 60 bytes including any zero padding; ValidBytes tells
            /// how many are payload.
            /// </summary>
            public byte[] Data { get; set; }       // 60 字节数据区
            public byte PacketNum { get; set; }    // 包号
            public byte ValidBytes { get; set; }   // 有效字节数
        }
    }
}

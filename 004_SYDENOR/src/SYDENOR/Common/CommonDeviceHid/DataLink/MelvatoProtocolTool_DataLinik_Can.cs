/*
 * Builds request frames and checks reply frames for two byte protocols: a CAN module set whose
 * frames start with 0xA6 or 0xA8 and end with 0x6A or 0x8A, and a general set whose frames start
 * with 0xF5 and end with the CRC. Most Generate methods take fixed core bytes plus any arguments,
 * compute MelvatoCrc.CalculateCrc16 over them, append the result low byte first, and wrap the
 * bytes in a labelled MessagePackage. Each Parse method either compares the whole reply with one
 * fixed byte sequence, or checks the length and possibly some positions and then slices fields
 * out. The class holds no state beyond a lazily created shared instance. Call order is left to the
 * caller, who pairs each request with its matching Parse method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;

namespace SYDENOR.Common.CommonDeviceHid.DataLink
{
    public class MelvatoProtocolTool_DataLinik_Can
    {
        // 单例实例（线程安全）
        private static readonly Lazy<MelvatoProtocolTool_DataLinik_Can> _instance =
             new Lazy<MelvatoProtocolTool_DataLinik_Can>(() => new MelvatoProtocolTool_DataLinik_Can());
        /// <summary>
        /// 获取协议工具实例
        /// </summary>
        public static MelvatoProtocolTool_DataLinik_Can Instance => _instance.Value;

        // ------------------- CAN模块帧生成 -------------------
        /// <summary>
        /// 生成CAN模块升级模式请求帧
        /// </summary>
        /// <returns></returns>
        public MessagePackage GenerateCanUpgradeModeRequest()
        {
            // The CRC is computed over these five core bytes only; the trailing 0x8A added later
            // is not covered by it.
            byte[] coreFrame = new byte[] { 0xA8, 0x15, 0x00, 0x01, 0x02 };

            ushort crc = MelvatoCrc.CalculateCrc16(coreFrame);
            // The CRC goes out low byte first: a CRC of 0x1234 becomes 0x34 followed by 0x12.
            byte[] crcLowHigh = new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
            // The resulting frame is 8 bytes: 5 core bytes, 2 CRC bytes, then 0x8A.
            byte[] request = coreFrame.Concat(crcLowHigh).Concat(new byte[] { 0x8A }).ToArray();

            return new MessagePackage("CAN 模块升级",request);
        }
        /// <summary>
        /// 解析CAN模块升级模式应答帧
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool ParseCanUpgradeModeResponse(byte[] response)
        {
            if (response == null)
                return false;

            // Only an exact four-byte match counts; a reply with any extra, missing or different
            // byte returns false, as does null.
            byte[] expectedResponse = new byte[] { 0xA8, 0x02, 0xfd, 0x8A };
            return response != null && response.SequenceEqual(expectedResponse);
        }

        /// <summary>
        /// 生成读取可用CAN通道请求帧
        /// </summary>
        /// <returns></returns>
        public MessagePackage GenerateCanChannelScanRequest()
        {
            // A fixed four-byte frame with no CRC computed, unlike the other CAN requests, which
            // compute one.
            byte[] request = new byte[] {0xA6, 0x11, 0xEE, 0x6A };
            return new MessagePackage("CAN 通道扫描",request);
        }
        /// <summary>
        /// 解析CAN通道扫描应答帧，提取可用 CAN 可用 ID 通道
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public List<byte> ParseCanChannelScanResponse(byte[] response)
        {
            // Only a length of at least 10 and the bytes at indexes 0 and 7 are checked. Take
            // stops at the array end, so a 10-byte reply yields 6 bytes, and only a reply of 16 or
            // more bytes yields all 12.
            if (response == null || response.Length < 10 || response[0] != 0xA6 || response[7] != 0x6A)
                throw new ArgumentException("无效的 CAN 通道扫描应答");

            // 从索引4开始提取12字节通道映射
            return new List<byte>(response.Skip(4).Take(12));
        }

        /// <summary>
        /// 生成选择CAN通道请求帧
        /// </summary>
        /// <param name="channelId"></param>
        /// <returns></returns>
        public MessagePackage GenerateSelectCanChannelRequest(byte channelId)
        {
            // 核心帧： A6 12 00 00 + 通道号
            byte[] coreFrame = new byte[] { 0xA6, 0x12, 0x00, 0x00, channelId };

            // CRC16 计算（校验核心帧）
            ushort crc = MelvatoCrc.CalculateCrc16(coreFrame);
            byte[] crcLowHigh = new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };

            // 组装完整帧：核心帧 + CRC + 0x6A
            byte[] request = coreFrame.Concat(crcLowHigh).Concat(new byte[] { 0x6A }).ToArray();
            // The channel number appears in the label in decimal, so channel 0x0A is shown as 10.
            return new MessagePackage($"选择 CAN 通道 {channelId} 请求",request);
        }
        /// <summary>
        /// 解析选择CAN通道应答帧
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool ParseSelectCanChannelResponse(byte[] response)
        {
            if (response == null)
                return false;

            // These are the same four bytes that ParseCanModuleUpgradeDataResponse expects, so the
            // two replies cannot be told apart by content alone.
            byte[] expectedResponse = new byte[] { 0xA6, 0x02, 0xFD, 0x6A };
            return response != null && response.SequenceEqual(expectedResponse);
        }

        /// <summary>
        /// 生成 CAN 模块连接握手请求帧
        /// </summary>
        /// <returns></returns>
        public MessagePackage GenerateCanModuleHandshakeRequest()
        {
            // 核心帧： A6 00 FF
            byte[] coreFrame = new byte[] { 0xA6, 0x00, 0xFF };

            // CRC16 计算（校验核心帧）
            ushort crc = MelvatoCrc.CalculateCrc16(coreFrame);
            // The handshake frame is 6 bytes: 3 core bytes, 2 CRC bytes, then 0x6A.
            byte[] crcLowHigh = new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };

            // 组装完整帧：核心帧 + CRC + 0x6A
            byte[] request = coreFrame.Concat(crcLowHigh).Concat(new byte[] { 0x6A }).ToArray();

            return new MessagePackage("CAN 模块连接握手请求",request);
        }
        /// <summary>
        /// 解析 CAN 模块连接握手应答帧
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool ParseCanModuleHandshakeResponse(byte[] response)
        {
            if (response == null)
                return false;

            // An exact match with this four-byte reply is required; null or any other content
            // gives false.
            byte[] expectedResponse = new byte[] { 0xA6, 0x01, 0xFE, 0x6A };
            return response != null && response.SequenceEqual(expectedResponse);
        }
        /// <summary>
        /// 生成读取 CAN 模块信息请求帧
        /// </summary>
        /// <param name="infoIndex"></param>
        /// <returns></returns>
        public MessagePackage GenerateReadCanModuleInfoRequest(byte infoIndex)
        {
            // 核心帧： A6 07 00 00 + 信息索引
            byte[] coreFrame = new byte[] { 0xA6, 0x07, 0x00, 0x00, infoIndex };

            // CRC16 计算（校验核心帧）
            ushort crc = MelvatoCrc.CalculateCrc16(coreFrame);
            byte[] crcLowHigh = new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };

            // 组装完整帧：核心帧 + CRC + 0x6A
            byte[] request = coreFrame.Concat(crcLowHigh).Concat(new byte[] { 0x6A }).ToArray();
            // The info index appears in the label in decimal.
            return new MessagePackage($"读取 CAN 模块信息（索引 {infoIndex}）请求",request);
        }
        /// <summary>
        /// 解析 CAN 模块信息应答帧
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public List<byte> ParseReadCanModuleInfoResponse(byte[] response)
        {
            // A length of at least 20 guarantees that indexes 4 to 19 exist, so the returned list
            // always has 16 entries when no exception is thrown.
            if (response == null || response.Length < 20 || response[0] != 0xA6 || response[7] != 0x6A)
                throw new ArgumentException("无效的 CAN 模块信息应答");

            // 从索引4开始提取16字节数据
            return new List<byte>(response.Skip(4).Take(16));
        }

        /// <summary>
        /// 生成 CAN 模块升级数据请求帧
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="chunkId"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public MessagePackage GenerateCanModuleUpgradeDataRequest(byte dataType, byte chunkId, byte[] payload)
        {
            // payload must be exactly 16 bytes. A null payload throws NullReferenceException on
            // this Length access rather than the ArgumentException.
            if (payload.Length != 16)
                throw new ArgumentException("升级数据需为 16 字节", nameof(payload));

            // 核心帧：A6 0C + 数据类型 + 分片ID + 0x00 + 数据（16字节）
            byte[] coreFrame = new byte[] { 0xA6, 0x0c, dataType, chunkId, 0x00 };
            // The core frame grows to 21 bytes (5 header bytes plus 16 data bytes), and the CRC
            // covers all 21. With the CRC and 0x6A the sent frame is 24 bytes.
            coreFrame = coreFrame.Concat(payload).ToArray();

            // CRC16 计算（校验核心帧）
            ushort crc = MelvatoCrc.CalculateCrc16(coreFrame);
            byte[] crcLowHigh = new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };

            // 组装完整帧：核心帧 + CRC + 0x6A
            byte[] request = coreFrame.Concat(crcLowHigh).Concat(new byte[] { 0x6A }).ToArray();

            // dataType and chunkId appear in the label in decimal.
            return new MessagePackage($"发送 CAN 升级数据（类型 {dataType}, 分片 {chunkId}）请求",request);
        }
        /// <summary>
        /// 解析 CAN 模块升级数据应答帧
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool ParseCanModuleUpgradeDataResponse(byte[] response)
        {
            if (response == null)
                return false;
            // This matches the select-channel reply byte for byte, so the caller must track which
            // request the reply answers.
            byte[] expectedResponse = new byte[] { 0xA6, 0x02, 0xFD, 0x6A };
            return response != null && response.SequenceEqual(expectedResponse);
        }


        // ------------------- 绝大部分电调的通用操作帧生成 -------------------
        /// <summary>
        /// 生成握手连接请求帧
        /// </summary>
        /// <returns></returns>
        public MessagePackage GenerateHandshakeRequest()
        {
            // Unlike the CAN frames, nothing is passed after the two CRC bytes, so no trailing
            // marker byte is added.
            byte[] coreFrame = new byte[] { 0xF5, 0x01, 0xFE, 0x01, 0x00 };
            ushort crc = MelvatoCrc.CalculateCrc16(coreFrame);
            return new MessagePackage("握手连接请求",MelvatoCrc.CombineArrays(coreFrame, new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }));
        }
        /// <summary>
        /// 解析握手连接应答帧
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool ParseHandshakeResponse(byte[] response)
        {
            if (response == null)
                return false;

            // The expected reply is 7 bytes, with the command byte 0x01 at index 3. The erase,
            // data and verify replies expected below differ from it only at that index.
            byte[] expectedResponse = new byte[] { 0xF5, 0x81, 0x7E, 0x01, 0x00, 0x00, 0x00 };
            return response != null && response.SequenceEqual(expectedResponse);
        }
        /// <summary>
        /// 生成读取设备信息请求帧
        /// </summary>
        /// <returns></returns>
        public MessagePackage GenerateGetDeviceInfoRequest()
        {
            // The layout is the same as the handshake request; only the byte at index 3 differs
            // (0x02).
            byte[] coreFrame = new byte[] { 0xF5, 0x01, 0xFE, 0x02, 0x00 };
            ushort crc = MelvatoCrc.CalculateCrc16(coreFrame);
            return new MessagePackage("获取设备信息",MelvatoCrc.CombineArrays(coreFrame, new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }));
        }

        /// <summary>
        /// 解析设备信息应答帧
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public DeviceInfo ParseDeviceInfoResponse(byte[] response)
        {
            // Only 24 bytes are required, but the slices reach index 69. Skip and Take stop at the
            // array end, so a 24-byte reply gives a full SoftwareVersion, a 2-byte HardwareVersion
            // and empty DeviceType and CommunicationVersion arrays. All four are full only from 70
            // bytes.
            if (response == null || response.Length < 24)
                throw new ArgumentException("无效的设备信息应答");

            // The four fields are consecutive 16-byte slices starting at offsets 6, 22, 38 and 54.
            return new DeviceInfo()
            {
                SoftwareVersion = response.Skip(6).Take(16).ToArray(),
                HardwareVersion = response.Skip(22).Take(16).ToArray(),
                DeviceType = response.Skip(38).Take(16).ToArray(),
                CommunicationVersion = response.Skip(54).Take(16).ToArray()
            };
        }

        /// <summary>
        /// 生成擦除FLASH请求帧（保留参数）
        /// </summary>
        /// <returns></returns>
        public MessagePackage GenerateEraseFlashRequest_KeepParams()
        {
            // The keep-params and clear-params requests differ only in the command byte, 0x03
            // versus 0x04. Both carry the same label text, so the MessagePackage label does not
            // distinguish them.
            byte[] coreFrame = new byte[] { 0xF5, 0x01, 0xFE, 0x03, 0x00 };
            ushort crc = MelvatoCrc.CalculateCrc16(coreFrame);
            return new MessagePackage("擦除FLASH",MelvatoCrc.CombineArrays(coreFrame, new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }));
        }
        /// <summary>
        /// 解析擦除FLASH应答帧（保留参数）
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool ParseEraseFlashResponse_KeepParams(byte[] response)
        {
            if (response == null)
                return false;

            // Exact 7-byte match; only the command byte 0x03 at index 3 separates it from the
            // clear-params reply.
            byte[] expectedResponse = new byte[] { 0xF5, 0x81, 0x7E, 0x03, 0x00, 0x00, 0x00 };
            return response != null && response.SequenceEqual(expectedResponse);
        }

        /// <summary>
        /// 生成擦除FLASH请求帧（清除参数）
        /// </summary>
        /// <returns></returns>
        public MessagePackage GenerateEraseFlashRequest_ClearParams()
        {
            byte[] coreFrame = new byte[] { 0xF5, 0x01, 0xFE, 0x04, 0x00 };
            ushort crc = MelvatoCrc.CalculateCrc16(coreFrame);
            return new MessagePackage("擦除FLASH",MelvatoCrc.CombineArrays(coreFrame, new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }));
        }
        /// <summary>
        /// 解析擦除FLASH应答帧（清除参数）
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool ParseEraseFlashResponse_ClearParams(byte[] response)
        {
            if (response == null)
                return false;

            // Exact 7-byte match with command byte 0x04 at index 3.
            byte[] expectedResponse = new byte[] { 0xF5, 0x81, 0x7E, 0x04, 0x00, 0x00, 0x00 };
            return response != null && response.SequenceEqual(expectedResponse);
        }

        /// <summary>
        /// 生成设定数据包格式请求帧
        /// </summary>
        /// <param name="packetId"></param>
        /// <param name="firmwareTotalBytes"></param>
        /// <param name="packetDataSize"></param>
        /// <returns></returns>
        public MessagePackage GenerateSetPacketFormatRequest(uint firmwareTotalBytes, uint packetDataSize /*必须16整数倍*/, ushort packetId = 0)
        {
            uint alignment = 16;//数据对齐

            // The packet count rounds up: 1000 total bytes with 128-byte packets gives 1000/128 =
            // 7.8125, so 8 packets.
            uint packetCount = (uint)Math.Ceiling((double)firmwareTotalBytes / (double)packetDataSize);
            // The alignment check runs after the count is computed. A size that is not a multiple
            // of 16, such as 100, throws before any frame is built.
            if (packetDataSize % alignment != 0)
                throw new ArgumentException("单个数据包数据量需为 16 的整数倍", nameof(packetDataSize));

            // 转换固件大小
            var totalBytesHex = iCommonHex.toLB(iCommonHex.ToHexString(firmwareTotalBytes, 8));
            // All three values go through the same iCommonHex conversion chain, so the three
            // fields share one byte layout.
            var packetCountHex = iCommonHex.toLB(iCommonHex.ToHexString(packetCount, 8));
            var packetSizeHex = iCommonHex.toLB(iCommonHex.ToHexString(packetDataSize, 8));

            // 组装数据部分
            List<byte> formatData = new List<byte>();
            formatData.AddRange(iCommonHex.toBytesByHexStr(totalBytesHex));
            formatData.AddRange(iCommonHex.toBytesByHexStr(packetCountHex));
            formatData.AddRange(iCommonHex.toBytesByHexStr(packetSizeHex));
            // Four zero bytes close the format data after the three converted values.
            formatData.AddRange(new byte[4]);

            // 组装完整帧
            byte[] coreFrame = new byte[] { 0xF5, 0x21, 0xDE, 0x05, 0x00 };
            // BitConverter.GetBytes on a ushort yields 2 bytes in the machine's byte order, which
            // is little-endian on common platforms; packetId defaults to 0.
            byte[] packetIdBytes = System.BitConverter.GetBytes(packetId);
            // The length value counts the packet ID bytes plus the format data, not the core frame
            // or the CRC.
            var len = iCommonHex.toLB(iCommonHex.intToHex(packetIdBytes.Length + formatData.Count, 4));
            var lenBytes = iCommonHex.toBytesByHexStr(len);

            // The pieces go in this order: core frame, length, packet ID, format data. The CRC
            // below is computed over all of them together.
            byte[] requestWithoutCrc = MelvatoCrc.CombineArrays(
                coreFrame, lenBytes, packetIdBytes, formatData.ToArray()
            );

            // 计算 CRC16
            ushort crc = MelvatoCrc.CalculateCrc16(requestWithoutCrc);
            // The CRC is appended low byte first, and no trailing marker follows it.
            byte[] request = MelvatoCrc.CombineArrays(
                requestWithoutCrc, new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }
            );

            return new MessagePackage("设定数据包格式",request);
        }
        /// <summary>
        /// 解析设定数据包格式应答帧
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool ParseSetPacketFormatResponse(byte[] response)
        {
            // Only the length of 8 and the first five bytes are checked. The bytes at indexes 5 to
            // 7 may hold any value, unlike the exact-match checks used for the other general
            // replies.
            return response != null
                && response.Length == 8
                && response[0] == 0xF5
                && response[1] == 0x81
                && response[2] == 0x7E
                && response[3] == 0x05
                && response[4] == 0x00;
        }

        /// <summary>
        /// 生成多次固件数据传输请求
        /// </summary>
        /// <param name="firmwareData"></param>
        /// <param name="packetSize"></param>
        /// <returns></returns>
        public List<MessagePackage> GenerateFirmwareDatasRequest(byte[] firmwareData, int packetSize)
        {
            // Example: 1000 bytes of firmware with packetSize 128 gives ceil(7.8125) = 8 packets.
            int totalPackets = (int)Math.Ceiling((double)firmwareData.Length / packetSize);
            List<MessagePackage> requests = new List<MessagePackage>();

            for (int i = 0; i < totalPackets; i++)
            {
                int offset = i * packetSize;
                // In the example, the last packet starts at offset 7 * 128 = 896 and takes
                // min(128, 104) = 104 bytes. The last chunk is sent short and is not padded.
                int length = Math.Min(packetSize, firmwareData.Length - offset);
                byte[] chunk = new byte[length];
                Array.Copy(firmwareData, offset, chunk, 0, length);
                // Packet IDs are the zero-based chunk indexes, so the first chunk is packet 0 and
                // the IDs match the send order.
                requests.Add(GenerateFirmwareDataRequest(chunk, (uint)i));
            }

            // An empty firmwareData gives zero packets and an empty list.
            return requests;
        }
        /// <summary>
        /// 生成单次固件数据传输请求帧
        /// </summary>
        /// <param name="firmwareData"></param>
        /// <param name="packetId"></param>
        /// <returns></returns>
        MessagePackage GenerateFirmwareDataRequest(byte[] firmwareData, uint packetId)
        {
            // Helper called once per chunk by GenerateFirmwareDatasRequest; its command byte at
            // index 3 is 0x06.
            byte[] coreFrame = new byte[] { 0xF5, 0x21, 0xDE, 0x06, 0x00 };
            string packetIdHex = iCommonHex.toLB(iCommonHex.ToHexString(packetId, 4));
            byte[] packetIdBytes = iCommonHex.toBytesByHexStr(packetIdHex);
            // BitConverter.GetBytes on an int gives a 4-byte length field counting the chunk plus
            // the packet ID bytes, in machine byte order. This differs from the length field built
            // for the packet-format frame.
            byte[] lengthBytes = System.BitConverter.GetBytes(firmwareData.Length + packetIdBytes.Length);
            // The CRC is computed over the same four pieces, in the same order in which they are
            // sent, and is then appended low byte first.
            ushort crc = MelvatoCrc.CalculateCrc16(MelvatoCrc.CombineArrays(coreFrame, lengthBytes, packetIdBytes, firmwareData));
            return new MessagePackage($"固件数据传输{packetId}",MelvatoCrc.CombineArrays(coreFrame, lengthBytes, packetIdBytes, firmwareData, new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }));
        }
        /// <summary>
        /// 解析固件数据传输应答帧
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool ParseFirmwareDataResponse(byte[] response)
        {
            if (response == null)
                return false;

            byte[] expectedResponse = new byte[] { 0xF5, 0x81, 0x7E, 0x06, 0x00, 0x00, 0x00 };
            // The reply does not carry the packet ID, so an exact match confirms a data packet
            // only, not which one.
            return response != null && response.SequenceEqual(expectedResponse);
        }
        /// <summary>
        /// 生成固件数据校验请求帧
        /// </summary>
        /// <param name="packetId"></param>
        /// <param name="firmwareInfo"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public MessagePackage GenerateFirmwareVerifyRequest(ushort packetId, byte[] firmwareInfo)
        {
            // firmwareInfo must be exactly 16 bytes. A null array throws NullReferenceException
            // here instead.
            if (firmwareInfo.Length != 16)
                throw new ArgumentException("固件信息需为 16 字节", nameof(firmwareInfo));

            byte[] coreFrame = new byte[] { 0xF5, 0x21, 0xDE, 0x07, 0x00 };
            // The 2-byte packet ID comes from BitConverter. Unlike the data and format frames, no
            // length field sits between the core frame and the ID.
            byte[] packetIdBytes = System.BitConverter.GetBytes(packetId);
            // The CRC covers the core frame, the ID and the 16 info bytes, in the same order in
            // which they are sent.
            ushort crc = MelvatoCrc.CalculateCrc16(MelvatoCrc.CombineArrays(coreFrame, packetIdBytes, firmwareInfo));
            return new MessagePackage($"固件数据校验请求（包号 {packetId}）",MelvatoCrc.CombineArrays(coreFrame, packetIdBytes, firmwareInfo, new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }));
        }

        /// <summary>
        /// 解析固件数据校验应答帧
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool ParseFirmwareVerifyResponse(byte[] response)
        {
            if (response == null)
                return false;
            // Exact 7-byte match with command byte 0x07 at index 3.
            byte[] expectedResponse = new byte[] { 0xF5, 0x81, 0x7E, 0x07, 0x00, 0x00, 0x00 };
            return response != null && response.SequenceEqual(expectedResponse);
        }

        /// <summary>
        /// 设备信息结构体
        /// </summary>
        public struct DeviceInfo
        {
            /// <summary>
            /// Each property holds a raw byte slice from the device info reply, with no decoding
            /// applied. A slice is shorter than 16 bytes, or empty, when the reply ends before that
            /// slice's offset range.
            /// </summary>
            public byte[] SoftwareVersion { get; set; }
            public byte[] HardwareVersion { get; set; }
            public byte[] DeviceType { get; set; }
            public byte[] CommunicationVersion { get; set; }
        }
    }
}

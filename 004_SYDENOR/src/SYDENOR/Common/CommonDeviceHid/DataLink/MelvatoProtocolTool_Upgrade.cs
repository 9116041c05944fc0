/*
 * Builds the upgrade frames. Four fixed commands are the bytes F5 01 FE n 00, where n from 0x01 to
 * 0x04 chooses handshake, device info or one of two flash erases. Each is followed by
 * MelvatoCrc.CalculateCrc16 over those five bytes, appended low byte first. Firmware frames carry
 * a nine-byte header with the data length and packet number low byte first, then the data, then a
 * CRC over everything before it. The class keeps no state, so nothing here enforces an order
 * between handshake, erase and transfer.
 */
using System;

namespace SYDENOR.Common.CommonDeviceHid.DataLink
{
    public class MelvatoProtocolTool_Upgrade
    {
        /// <summary>
        /// 升级握手
        /// </summary>
        public MessagePackage GenerateUpgradeHandshake()
        {
            byte[] bsGenerateUpgradeHandshake = new byte[] { 0xF5, 0x01, 0xFE, 0x01, 0x00 };
            // The CRC covers all five command bytes; the result is split into two bytes below.
            ushort crc16 = MelvatoCrc.CalculateCrc16(bsGenerateUpgradeHandshake);
            byte[] hs = new byte[bsGenerateUpgradeHandshake.Length + 2];
            Array.Copy(bsGenerateUpgradeHandshake, hs, bsGenerateUpgradeHandshake.Length);
            // The low byte goes first, then the high byte, giving a seven-byte frame.
            hs[bsGenerateUpgradeHandshake.Length] = (byte)(crc16 & 0xFF);
            hs[bsGenerateUpgradeHandshake.Length + 1] = (byte)((crc16 >> 8) & 0xFF);
            return new MessagePackage("升级握手", hs);
        }

        /// <summary>
        /// 获取设备信息
        /// </summary>
        public MessagePackage GenerateGetDeviceInfoCommand()
        {
            byte[] bsGetDeviceInfoCommand = new byte[] { 0xF5, 0x01, 0xFE, 0x02, 0x00 };
            ushort crc16 = MelvatoCrc.CalculateCrc16(bsGetDeviceInfoCommand);
            // Seven is the five command bytes plus two CRC bytes, built the same way as the
            // handshake.
            byte[] di = new byte[7];
            Array.Copy(bsGetDeviceInfoCommand, di, bsGetDeviceInfoCommand.Length);
            di[bsGetDeviceInfoCommand.Length] = (byte)(crc16 & 0xFF);
            di[bsGetDeviceInfoCommand.Length + 1] = (byte)((crc16 >> 8) & 0xFF);
            return new MessagePackage("获取设备信息", di);
        }

        /// <summary>
        /// 擦除 Flash（清除参数）
        /// </summary>
        public MessagePackage GenerateEraseFlashWithParamsCommand()
        {
            // 擦除 Flash（清除参数）：F5 01 FE 03 00 + CRC16
            byte[] bsEraseFlashWithParamsCommand = new byte[] { 0xF5, 0x01, 0xFE, 0x03, 0x00 };
            // Command byte 0x03 marks the erase that clears parameters; 0x04 in the next method
            // keeps them.
            ushort crc16 = MelvatoCrc.CalculateCrc16(bsEraseFlashWithParamsCommand);
            byte[] ef = new byte[7];
            Array.Copy(bsEraseFlashWithParamsCommand, ef, bsEraseFlashWithParamsCommand.Length);
            ef[bsEraseFlashWithParamsCommand.Length] = (byte)(crc16 & 0xFF);
            ef[bsEraseFlashWithParamsCommand.Length + 1] = (byte)((crc16 >> 8) & 0xFF);
            return new MessagePackage("擦除 Flash ", ef);
        }

        /// <summary>
        /// 擦除 Flash（保留参数）
        /// </summary>
        public MessagePackage GenerateEraseFlashWithoutParamsCommand()
        {
            // 擦除 Flash（保留参数）：F5 01 FE 04 00 + CRC16
            byte[] bsEraseFlashWithoutParamsCommand = new byte[] { 0xF5, 0x01, 0xFE, 0x04, 0x00 };
            ushort crc16 = MelvatoCrc.CalculateCrc16(bsEraseFlashWithoutParamsCommand);
            byte[] ef = new byte[7];
            Array.Copy(bsEraseFlashWithoutParamsCommand, ef, bsEraseFlashWithoutParamsCommand.Length);
            ef[bsEraseFlashWithoutParamsCommand.Length] = (byte)(crc16 & 0xFF);
            ef[bsEraseFlashWithoutParamsCommand.Length + 1] = (byte)((crc16 >> 8) & 0xFF);
            return new MessagePackage("擦除 Flash", ef);
        }

        /// <summary>
        /// 固件数据传输帧（升级专用）
        /// </summary>
        /// <param name="packetNumber">数据包号（从 0 开始）</param>
        /// <param name="firmwareData">固件二进制数据（长度需为 16 的倍数）</param>
        public MessagePackage GenerateFirmwareTransferCommand(int packetNumber, byte[] firmwareData)
        {
            // 验证固件数据长度是否为 16 的倍数
            if (firmwareData.Length % 16 != 0)
                throw new ArgumentException("固件数据长度必须是 16 的倍数", nameof(firmwareData));

            // 构建固件数据帧
            var frame = new System.Collections.Generic.List<byte>
            {
                0xF5, // 帧头
                0x21, // 模块
                0xDE, // 命令字
                0x06, // 功能码
                0x00, // 副命令
                (byte)(firmwareData.Length & 0xFF), // 数据长度低字节
                (byte)((firmwareData.Length >> 8) & 0xFF), // 数据长度高字节
                (byte)(packetNumber & 0xFF), // 数据包号低字节
                (byte)((packetNumber >> 8) & 0xFF) // 数据包号高字节
            };

            // 添加固件数据
            frame.AddRange(firmwareData);

            // 计算 CRC
            ushort crc16 = MelvatoCrc.CalculateCrc16(frame.ToArray());
            // GetBytes yields host byte order; on a little-endian host the reversal sends the high
            // CRC byte first, the opposite of the fixed commands above. With 16 data bytes the
            // frame is 9 + 16 + 2 = 27 bytes.
            byte[] crcBytes = BitConverter.GetBytes(crc16);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(crcBytes);
            frame.AddRange(crcBytes);

            // The packet number appears in the name as well as in header bytes 7 and 8, which keep
            // only its low 16 bits: packet 300 becomes 2C 01.
            return new MessagePackage($"固件数据(包号{packetNumber})", frame.ToArray());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace SYDENOR.Common.CommonDeviceHid.DataLink
{
    /// <summary>
    /// 协议工具类，处理 DATALINK 模式（带校验功能）的命令生成、解析和校验。
    /// </summary>
    public class MelvatoProtocolTool_DataLinik
    {
        /// <summary>
        /// 单例实例，使用 Lazy 实现线程安全的延迟初始化。
        /// </summary>
        private static readonly Lazy<MelvatoProtocolTool_DataLinik> _instance = new Lazy<MelvatoProtocolTool_DataLinik>(() => new MelvatoProtocolTool_DataLinik());

        /// <summary>
        /// 获取协议工具类的单例实例。
        /// </summary>
        public static MelvatoProtocolTool_DataLinik Instance => _instance.Value;

        // ==================== 类 A：构造命令 ====================

        /// <summary>
        /// 生成连接握手指令（A8 00 FF 8A），用于设备初始化。
        /// </summary>
        /// <returns>返回包含握手指令的消息包</returns>
        public MessagePackage GenerateDatalinkHandshake()
        {
            // Fixed frames carry no CRC. The third byte is 0xFF minus the command byte, e.g. 0x07
            // pairs with 0xF8 and 0x14 with 0xEB.
            byte[] command = { 0xA8, 0x00, 0xFF, 0x8A };
            return new MessagePackage("连接握手", command);
        }

        /// <summary>
        /// 生成工作模式指令（A8 15 00 <mode> <style> CRC_H CRC_L 8A），用于设置模式或检查连接。
        /// </summary>
        /// <param name="mode">工作模式，参考 DatalinkMode</param>
        /// <param name="style">子模式，参考 DatalinkStyle</param>
        /// <returns>返回包含工作模式指令的消息包</returns>
        public MessagePackage GenerateDatalinkModeCommand(MelvatoEnum.DatalinkMode mode, MelvatoEnum.DatalinkStyle style)
        {
            byte[] commandData = { 0x15, 0x00, (byte)mode, (byte)style };
            // The CRC covers only the four bytes after the header. The 0xA8 header and the 0x8A
            // footer are outside it.
            ushort crc = MelvatoCrc.CalculateCrc16(commandData);
            byte[] crcBytes = BitConverter.GetBytes(crc);
            // The CRC goes out high byte first. GetBytes yields host byte order, so the reverse is
            // needed only on little-endian hosts; without it the two CRC bytes would be swapped on
            // x86.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(crcBytes);
            // The frame is 1 header + 4 data + 2 CRC + 1 footer = 8 bytes. For example, mode 2 and
            // style 2 give A8 15 00 02 02 CRC_H CRC_L 8A.
            byte[] message = new byte[commandData.Length + 2 + 2]; // header + data + CRC + footer
            message[0] = 0xA8; // header
            Array.Copy(commandData, 0, message, 1, commandData.Length);
            message[commandData.Length + 1] = crcBytes[0];
            message[commandData.Length + 2] = crcBytes[1];
            message[message.Length - 1] = 0x8A; // footer

            return new MessagePackage($"工作模式(模式{mode},子模式{style})", message);
        }

        /// <summary>
        /// 生成工作模式指令（A8 15 00 <mode> <style> CRC_H CRC_L 8A），用于设置模式或检查连接。
        /// </summary>
        /// <param name="mode">工作模式，参考 DatalinkMode</param>
        /// <param name="style">子模式，参考 DatalinkStyle</param>
        /// <returns>返回包含工作模式指令的消息包</returns>
        public MessagePackage GenerateDatalinkModeCommand(int mode, int style)
        {
            // The casts keep only the low 8 bits, so out-of-range ints wrap without error; for
            // example, 258 becomes 2.
            byte[] commandData = { 0x15, 0x00, (byte)mode, (byte)style };
            ushort crc = MelvatoCrc.CalculateCrc16(commandData);
            byte[] crcBytes = BitConverter.GetBytes(crc);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(crcBytes);
            byte[] message = new byte[commandData.Length + 2 + 2]; // header + data + CRC + footer
            message[0] = 0xA8; // header
            Array.Copy(commandData, 0, message, 1, commandData.Length);
            message[commandData.Length + 1] = crcBytes[0];
            message[commandData.Length + 2] = crcBytes[1];
            message[message.Length - 1] = 0x8A; // footer

            return new MessagePackage($"工作模式(模式{mode},子模式{style})", message);
        }

        /// <summary>
        /// 切换到 UART_ESC 模式。
        /// </summary>
        /// <returns>返回包含 UART_ESC 模式指令的消息包</returns>
        public MessagePackage GenerateDatalinkModeCommand_01UartEsc()
        {
            return GenerateDatalinkModeCommand(0, 2); // UART_ESC, UART 数据格式
        }

        /// <summary>
        /// 切换到 CAN_ESC 模式。
        /// </summary>
        /// <returns>返回包含 CAN_ESC 模式指令的消息包</returns>
        public MessagePackage GenerateDatalinkModeCommand_02CanEsc()
        {
            return GenerateDatalinkModeCommand(2, 2); // CAN_ESC, CAN 数据格式
        }

        /// <summary>
        /// 切换到 CAN 模式。
        /// </summary>
        /// <returns>返回包含 CAN 模式指令的消息包</returns>
        public MessagePackage GenerateDatalinkModeCommand_03Can()
        {
            return GenerateDatalinkModeCommand(1, 2); // CAN, CAN 数据格式
        }

        /// <summary>
        /// 切换到 UART_ESC_Fast 模式，仅 UART 设备支持。
        /// </summary>
        /// <returns>返回包含 UART_ESC_Fast 模式指令的消息包</returns>
        public MessagePackage GenerateDatalinkModeCommand_04UartEscFast()
        {
            return GenerateDatalinkModeCommand(0, 5); // UART_ESC_Fast 模式
        }

        /// <summary>
        /// 切换到 CAN_ESC_Fast 模式。
        /// </summary>
        /// <returns>返回包含 CAN_ESC_Fast 模式指令的消息包</returns>
        public MessagePackage GenerateDatalinkModeCommand_05CanEscFast()
        {
            return GenerateDatalinkModeCommand(0, 6); // CAN_ESC_Fast, CAN 数据格式
        }

        /// <summary>
        /// 恢复到 DATALINK 模式。
        /// </summary>
        /// <returns>返回包含 DATALINK 模式指令的消息包</returns>
        public MessagePackage GenerateDatalinkModeCommand_06DataLink()
        {
            return GenerateDatalinkModeCommand(0, 1); // DATALINK, CAN_UART_AUTO 数据格式
        }

        /// <summary>
        /// 生成读取 DATALINK 详细信息的指令（A8 07 F8 8A）。
        /// </summary>
        /// <returns>返回包含 DATALINK 详细信息指令的消息包</returns>
        public MessagePackage GenerateDatalinkDetailInfoCommand()
        {
            byte[] command = { 0xA8, 0x07, 0xF8, 0x8A };
            return new MessagePackage("DATALINK详细信息", command);
        }

        /// <summary>
        /// 生成读取 DATALINK 状态的指令（A8 02 FD 8A）。
        /// </summary>
        /// <returns>返回包含 DATALINK 状态指令的消息包</returns>
        public MessagePackage GenerateDatalinkStatusCommand()
        {
            byte[] command = { 0xA8, 0x02, 0xFD, 0x8A };
            return new MessagePackage("DATALINK状态", command);
        }


        // ==================== 类 B：设备信息 ====================

        /// <summary>
        /// 生成读取设备 ID 的指令（A8 14 EB 8A）。
        /// </summary>
        /// <returns>返回包含设备 ID 指令的消息包</returns>
        public MessagePackage GenerateGetDeviceIdCommand()
        {
            byte[] command = { 0xA8, 0x14, 0xEB, 0x8A };
            return new MessagePackage("获取设备ID", command);
        }

        /// <summary>
        /// 生成读取设备版本的指令（A8 15 EA 8A）。
        /// </summary>
        /// <returns>返回包含设备版本指令的消息包</returns>
        public MessagePackage GenerateGetDeviceVersionCommand()
        {
            byte[] command = { 0xA8, 0x15, 0xEA, 0x8A };
            return new MessagePackage("获取设备版本", command);
        }

        /// <summary>
        /// 生成读取设备序列号的指令（A8 16 E9 8A）。
        /// </summary>
        /// <returns>返回包含设备序列号指令的消息包</returns>
        public MessagePackage GenerateGetDeviceSerialNumberCommand()
        {
            byte[] command = { 0xA8, 0x16, 0xE9, 0x8A };
            return new MessagePackage("获取设备序列号", command);
        }

        /// <summary>
        /// 生成读取设备状态的指令（A8 17 E8 8A）。
        /// </summary>
        /// <returns>返回包含设备状态指令的消息包</returns>
        public MessagePackage GenerateGetDeviceStatusCommand()
        {
            byte[] command = { 0xA8, 0x17, 0xE8, 0x8A };
            return new MessagePackage("获取设备状态", command);
        }

        // ==================== 类 C：设备信息响应解析 ====================

        /// <summary>
        /// 解析设备 ID 响应，ID 位于第 3 字节。
        /// </summary>
        /// <param name="response">设备返回的 ID 响应</param>
        /// <returns>返回解析出的设备 ID</returns>
        /// <exception cref="ArgumentException">当响应数据无效时抛出异常</exception>
        public int ParseDeviceIdResponse(byte[] response)
        {
            // Only the length is checked here; the header, footer and CRC bytes are not inspected.
            if (response == null || response.Length < 6) // header + data + CRC + footer
                throw new ArgumentException("无效的设备 ID 响应", nameof(response));
            return response[3];
        }

        /// <summary>
        /// 解析设备版本响应，版本 A.B.C 位于第 3~5 字节。
        /// </summary>
        /// <param name="response">设备返回的版本响应</param>
        /// <returns>返回格式化的版本字符串（A.B.C）</returns>
        /// <exception cref="ArgumentException">当响应数据无效时抛出异常</exception>
        public string ParseDeviceVersionResponse(byte[] response)
        {
            if (response == null || response.Length < 6) // header + data + CRC + footer
                throw new ArgumentException("无效的设备版本响应", nameof(response));
            return $"{response[3]}.{response[4]}.{response[5]}";
        }

        /// <summary>
        /// 解析设备序列号响应，序列号 S1~S6 位于第 3~8 字节。
        /// </summary>
        /// <param name="response">设备返回的序列号响应</param>
        /// <returns>返回格式化的序列号字符串（S1S2S3S4S5S6）</returns>
        /// <exception cref="ArgumentException">当响应数据无效时抛出异常</exception>
        public string ParseDeviceSerialNumberResponse(byte[] response)
        {
            if (response == null || response.Length < 10) // header + data + CRC + footer
                throw new ArgumentException("无效的设备序列号响应", nameof(response));
            // ToString gives dash-separated uppercase hex pairs. Removing the dashes leaves 12
            // characters, e.g. bytes 12 AB become "12AB".
            return BitConverter.ToString(response, 3, 6).Replace("-", "");
        }

        /// <summary>
        /// 解析设备状态响应（第 3 字节起依次为 bModeID、CAN 状态、UART 状态、bTemp、V1、V2、bErrorCode）。
        /// </summary>
        /// <param name="response">设备返回的状态响应</param>
        /// <returns>返回包含工作模式、状态、温度、电压和错误码的字典</returns>
        /// <exception cref="ArgumentException">当响应数据无效时抛出异常</exception>
        public Dictionary<string, object> ParseDeviceStatusResponse(byte[] response)
        {
            if (response == null || response.Length < 11) // header + data + CRC + footer
                throw new ArgumentException("无效的设备状态响应", nameof(response));
            // Voltage is V1:V2 big-endian in tenths, e.g. 0x01 0x2C gives 300, which becomes 30.0.
            // The other values are boxed bytes.
            return new Dictionary<string, object>
            {
                { "工作模式", response[3] },
                { "CAN状态", response[4] },
                { "UART状态", response[5] },
                { "温度", response[6] },
                { "电压", (response[7] << 8 | response[8]) / 10.0 },
                { "错误码", response[9] }
            };
        }

        // ==================== 类 D：DATALINK 信息解析 ====================

        /// <summary>
        /// 解析 DATALINK 详细信息响应（第 3 字节起依次为 A、B、C、D、baudrate、CANbitrate、bModeID、bStyleID、connectionstatus、bErrorCode、Signal_Quality）。
        /// </summary>
        /// <param name="response">设备返回的详细信息响应</param>
        /// <returns>返回包含硬件版本、固件版本、波特率、CAN速率、工作模式、子模式、连接状态、错误码和通信质量的字典</returns>
        /// <exception cref="ArgumentException">当响应数据无效时抛出异常</exception>
        public Dictionary<string, object> ParseDatalinkDetailInfoResponse(byte[] response)
        {
            if (response == null || response.Length < 16) // header + data + CRC + footer
                throw new ArgumentException("无效的 DATALINK 详细信息响应", nameof(response));
            // Casting a byte to an enum never fails, so codes the enums do not define come through
            // as bare numbers. Only a connection byte of 1 counts as connected.
            return new Dictionary<string, object>
            {
                { "硬件版本", $"{response[3]}.{response[4]}" },
                { "固件版本", $"{response[5]}.{response[6]}" },
                { "波特率", (MelvatoEnum.DatalinkBaudRate)response[7] },
                { "CAN 速率", (MelvatoEnum.CanBusRate)response[8] },
                { "工作模式", (MelvatoEnum.DatalinkMode)response[9] },
                { "子模式", (MelvatoEnum.DatalinkStyle)response[10] },
                { "连接状态", response[11] == 1 },
                { "错误码", response[12] },
                { "通信质量", response[13] }
            };
        }

        /// <summary>
        /// 解析 DATALINK 状态响应（第 3 字节起依次为 bModeID、bStyleID、canconnected、uartconnected、bTemp、V1、V2、bErrorCode）。
        /// </summary>
        /// <param name="response">设备返回的状态响应</param>
        /// <returns>返回包含工作模式、子模式、CAN 和 UART 连接状态、温度、电压和错误码的字典</returns>
        /// <exception cref="ArgumentException">当响应数据无效时抛出异常</exception>
        public Dictionary<string, object> ParseDatalinkStatusResponse(byte[] response)
        {
            if (response == null || response.Length < 11) // header + data + CRC + footer
                throw new ArgumentException("无效的 DATALINK 状态响应", nameof(response));
            // Voltage follows the same rule, but it sits at indexes 8 and 9 because the style byte
            // comes before it.
            return new Dictionary<string, object>
            {
                { "工作模式", (MelvatoEnum.DatalinkMode)response[3] },
                { "子模式", (MelvatoEnum.DatalinkStyle)response[4] },
                { "CAN 连接状态", response[5] == 1 },
                { "UART 连接状态", response[6] == 1 },
                { "温度", response[7] },
                { "电压", (response[8] << 8 | response[9]) / 10.0 },
                { "错误码", response[10] }
            };
        }

        /// <summary>
        /// 判断DATALINK功能是否正常
        /// </summary>
        /// <param name="response">设备返回的响应</param>
        /// <returns>true为正常</returns>
        public bool ParseDatalinkResponse(byte[] response) 
        {
            // Null or short input returns false instead of throwing.
            if (response == null || response.Length < 4) // header + data + CRC + footer
                return false;
            // This matches the status command's code and check bytes (02 FD); the header and
            // footer are not compared.
            return response[1] == 0x02
                && response[2] == 0xFD;
        }

        /// <summary>
        /// 生成设置速率指令（A8 16 <Rate> <type> 00 CRC_L CRC_H 8A）
        /// </summary>
        /// <param name="rateType">速率类型（串口或 CAN）</param>
        /// <param name="rateCode">速率编码（00-04 或 00-05）</param>
        public MessagePackage GenerateDatalinkRateCommand(MelvatoEnum.RateType rateType, byte rateCode)
        {
            if (rateType == MelvatoEnum.RateType.UartRate && (rateCode < 0 || rateCode > 4))
                throw new ArgumentOutOfRangeException(nameof(rateCode), "串口速率编码需为 00-04");
            if (rateType == MelvatoEnum.RateType.CanRate && (rateCode < 0 || rateCode > 5))
                throw new ArgumentOutOfRangeException(nameof(rateCode), "CAN 速率编码需为 00-05");

            // Indexes 5 and 6 are placeholders for the CRC, which is computed next.
            byte[] cmd = new byte[] { 0xA8, 0x16, rateCode, (byte)rateType, 0x00, 0x00, 0x00, 0x8A };
            // Unlike the mode frame, this CRC also covers the 0xA8 header plus the four bytes
            // after it. It is stored low byte first at index 5 and high byte at index 6.
            ushort crc = MelvatoCrc.CalculateCrc16(new byte[] { 0xA8, 0x16, rateCode, (byte)rateType, 0x00 });
            cmd[5] = (byte)(crc & 0xFF);
            cmd[6] = (byte)(crc >> 8);
            string remark = rateType == MelvatoEnum.RateType.UartRate
                ? $"设置串口速率{rateCode}" : $"设置CAN 速率{rateCode}";
            return new MessagePackage(remark, cmd);
        }

        /// <summary>
        /// 解析速率设置应答（8 字节，A8 开头，第 5、6 字节为 CRC 低/高字节，8A 结尾）
        /// </summary>
        /// <returns>true=成功，false=失败</returns>
        public bool ParseDatalinkRateResponse(byte[] response)
        {
            // A wrong length throws, but a bad header, footer or CRC returns false, so callers
            // must handle both outcomes.
            if (response == null || response.Length != 8) throw new ArgumentException("无效的速率设置响应长度", nameof(response));
            if (response[0] != 0xA8 || response[7] != 0x8A) return false;
            // 校验 CRC
            ushort expectedCrc = MelvatoCrc.CalculateCrc16(new byte[] { response[0], response[1], response[2], response[3], response[4] });
            // The low byte is read from index 5 and the high byte from index 6, which matches the
            // order GenerateDatalinkRateCommand writes them.
            ushort receivedCrc = (ushort)(response[6] << 8 | response[5]);
            return expectedCrc == receivedCrc;
        }

        // ==================== 类 E：扫描功能补充 ====================

        /// <summary>
        /// 生成 UART 通道扫描请求（A8 11 00 00 00 00 00 8A）
        /// </summary>
        public MessagePackage GenerateUartChannelScanRequest()
        {
            // This request carries no CRC; the zero bytes are sent as they are.
            byte[] cmd = new byte[] { 0xA8, 0x11, 0x00, 0x00, 0x00, 0x00, 0x00, 0x8A };
            return new MessagePackage("串口通道扫描请求", cmd);
        }

        /// <summary>
        /// 解析 UART 通道扫描应答（A8 开头，第 7 字节为 8A）
        /// 实际设备返回帧格式可能与 spec 不一致，
        /// 故从第4字节起取2字节，每1bit对应1通道，LSB为生效
        /// </summary>
        public List<bool> ParseUartChannelScanResponse(byte[] response)
        {
            // 头尾及长度校验：实测帧长至少 12 字节
            if (response == null || response.Length < 12 || response[0] != 0xA8 || response[7] != 0x8A)
                throw new ArgumentException("无效的串口通道扫描应答");

            // 实测：第4字节起取2字节即为 Ch0-Ch15（按 bit/通道，LSB 为生效）
            byte[] chBytes = response.Skip(4).Take(2).ToArray();
            // Bit i of byte 4 is channel i, and bit i of byte 5 is channel 8+i. For example, bytes
            // 05 80 set channels 0, 2 and 15. A valid frame always yields 16 entries.
            List<bool> result = new List<bool>();
            foreach (byte b in chBytes)
            {
                for (int i = 0; i < 8; i++)
                {
                    result.Add(((b >> i) & 1) == 1); // LSB 为生效
                    // The break only leaves the inner loop. With two bytes, the count reaches 16
                    // exactly at the last bit anyway.
                    if (result.Count == 16) break;
                }
            }
            return result;
        }

        /// <summary>
        /// 生成 CAN 通道扫描请求（A6 11 00 00 <Dev> 00 00 8A）
        /// </summary>
        public MessagePackage GenerateCanChannelScanRequest(byte devType)
        {
            if (devType != 0x00 && devType != 0x01)
                throw new ArgumentOutOfRangeException(nameof(devType), "Dev 字段需为 00 或 01");
            // The CAN scan frame starts with 0xA6 rather than 0xA8, and devType at index 4 can
            // only be 0 or 1.
            byte[] cmd = new byte[] { 0xA6, 0x11, 0x00, 0x00, devType, 0x00, 0x00, 0x8A };
            return new MessagePackage($"CAN 通道扫描（Dev={devType}）请求", cmd);
        }

        /// <summary>
        /// 解析 CAN 通道扫描应答（A6 开头，第 7 字节为 6A）
        /// 实际设备返回帧格式可能与 spec 不一致，
        /// 故从第4字节起取2字节，每1bit对应1通道，LSB为生效
        /// </summary>
        public List<bool> ParseCanChannelScanResponse(byte[] response)
        {
            // 头尾及长度校验：实测帧长至少 12 字节
            if (response == null || response.Length < 12 || response[0] != 0xA6 || response[7] != 0x6A)
                throw new ArgumentException("无效的 CAN 通道扫描应答");

            // 实测：第4字节起取2字节即为 Ch0-Ch15（按 bit/通道，LSB 为生效）
            byte[] chBytes = response.Skip(4).Take(2).ToArray();
            // The reply must start with 0xA6 and carry 0x6A at index 7, while the request ends in
            // 0x8A. The bit mapping is the same as in the UART parser.
            List<bool> result = new List<bool>();
            foreach (byte b in chBytes)
            {
                for (int i = 0; i < 8; i++)
                {
                    result.Add(((b >> i) & 1) == 1); // LSB 为生效
                    if (result.Count == 16) break;
                }
            }
            return result;
        }
    }
}

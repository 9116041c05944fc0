/*
 * Builds and decodes byte frames for a CAN-style link: a 4-byte big-endian identifier packed from
 * priority, type or service ID, request/response bit and node ID, followed by up to 8 data bytes,
 * wrapped in a MessagePackage with a readable name. GenerateServiceFrame does the packing; the
 * command builders validate their inputs, fill a fixed 8-byte payload and call it with a set
 * priority and service ID. The Parse methods work the other way: they skip the 4 identifier bytes
 * and read big-endian fields from offset 4 onward. No state is kept between calls, so the methods
 * can be called in any order.
 */
using System;
using System.Collections.Generic;

namespace SYDENOR.Common.CommonDeviceHid.DataLink
{
    public class MelvatoProtocolTool
    {
        /// <summary>
        /// 创建一个报文框的方法.(CId 4 字节长度,Data 8 字节长度,Total 12 字节长度)
        /// 0				1				2				3				  4				5				6				7				8				9               10				11
        /// 优先级(5 bit)	报文 ID(6 bit）service bit 	目标地址(7 bit)	数据域			数据域			数据域			数据域			数据域			数据域			数据域			数据域
        /// </summary>
        /// <param name="priority">优先级5 bit</param>
        /// <param name="messageTypeId">报文 ID6 bit</param>
        /// <param name="sourceNodeId">目标地址7 bit</param>
        /// <param name="data">数据域0 - 8 bit（第 11 位保留，用 0 表示）</param>
        /// <param name="name">名称 注解</param>
        /// <returns></returns>
        public static MessagePackage GenerateMessageFrame(int priority, int messageTypeId, int sourceNodeId, byte[] data, string name)
        {
            // Validation runs before any packing, so a bad argument throws
            // ArgumentOutOfRangeException or ArgumentException and no frame is built. data must be
            // non-null, because ValidateDataLength reads data.Length.
            ValidatePriority(priority);
            ValidateNodeId(sourceNodeId);
            ValidateDataLength(data);

            // 构造 4 字节的扩展 CAN 标识符
            uint canId = (uint)((priority << 26) |
                           (messageTypeId << 11) |
                           (sourceNodeId));

            // 将 CAN ID 转换为字节数组并反转顺序
            byte[] idBytes = BitConverter.GetBytes(canId);
            // BitConverter.GetBytes returns bytes in host order. Reversing them on little-endian
            // hosts puts the most significant byte first on every host. Example: priority 1, type
            // 2, node 5 gives 0x04001005, sent as 04 00 10 05.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(idBytes);

            // 构造完整帧
            byte[] frame = new byte[4 + data.Length];
            Array.Copy(idBytes, frame, 4);
            Array.Copy(data, 0, frame, 4, data.Length);
            return new MessagePackage(name, frame);
        }



        /// <summary>
        /// 创建服务报文帧（根据分层结构定义
        /// 0				1				2				3				  4				5				6				7				8				9               10				11
        /// 优先级(5 bit)	服务类型ID（8bit）service bit 	目标地址(7 bit)	数据域			数据域			数据域			数据域			数据域			数据域			数据域			数据域
        /// </summary>
        /// <param name="priority">优先级5 bit</param>
        /// <param name="serviceTypeId">服务ID 8 bit</param>
        /// <param name="destinationNodeId">目标地址7 bit</param>
        /// <param name="isRequest">服务请求 服务响应 0 1</param>
        /// <param name="data">数据域0 - 8 bit（第 11 位保留，用 0 表示）</param>
        /// <param name="name">名称 注解</param>
        /// <returns></returns>
        public static MessagePackage GenerateServiceFrame(int priority, int serviceTypeId, int destinationNodeId, bool isRequest, byte[] data, string name)
        {
            // Unlike GenerateMessageFrame, the service ID is range-checked here, and its 8 bits
            // sit at bits 18–25 of the identifier.
            ValidatePriority(priority);
            ValidateServiceTypeId(serviceTypeId);
            ValidateNodeId(destinationNodeId);
            ValidateDataLength(data);

            // 构造 4 字节的扩展 CAN 标识符
            uint canId = (uint)((priority << 26) |
                           (serviceTypeId << 18) |
                           ((isRequest ? 0 : 1) << 17) |
                           (destinationNodeId));

            // 将 CAN ID 转换为字节数组并反转顺序
            byte[] idBytes = BitConverter.GetBytes(canId);
            // The identifier is written big-endian, as in GenerateMessageFrame. Example: priority
            // 1, service 0xCB, node 5 as a request gives 0x072C0005 (07 2C 00 05). As a response,
            // bit 17 is set and the identifier becomes 0x072E0005.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(idBytes);

            // 构造完整帧
            byte[] frame = new byte[4 + data.Length];
            Array.Copy(idBytes, frame, 4);
            Array.Copy(data, 0, frame, 4, data.Length);
            return new MessagePackage(name, frame);
        }

        /// <summary>
        /// 验证优先级
        /// </summary>
        /// <param name="priority">优先级</param>
        /// <exception cref="ArgumentOutOfRangeException">优先级不在有效范围（0 - 31）时抛出异常</exception>
        public static void ValidatePriority(int priority)
        {
            // The priority is shifted to bits 26–30, so a value of 0–31 fits in exactly 5 bits.
            if (priority < 0 || priority > 31)
                throw new ArgumentOutOfRangeException(nameof(priority), "优先级必须在 0 - 31 之间");
        }

        /// <summary>
        /// 验证服务类型 ID
        /// </summary>
        /// <param name="serviceTypeId">服务类型 ID</param>
        /// <exception cref="ArgumentOutOfRangeException">服务类型 ID 不在有效范围（0 - 255）时抛出异常</exception>
        public static void ValidateServiceTypeId(int serviceTypeId)
        {
            if (serviceTypeId < 0 || serviceTypeId > 255)
                throw new ArgumentOutOfRangeException(nameof(serviceTypeId), "Service 类型 ID 必须在 0 - 255 之间");
        }

        /// <summary>
        /// 验证节点 ID
        /// </summary>
        /// <param name="nodeId">节点 ID</param>
        /// <exception cref="ArgumentOutOfRangeException">节点 ID 不在有效范围（1 - 127）时抛出异常</exception>
        public static void ValidateNodeId(int nodeId)
        {
            // Node 0 is rejected, and the upper bound keeps the ID inside the low 7 bits of the
            // identifier.
            if (nodeId < 1 || nodeId > 127)
                throw new ArgumentOutOfRangeException(nameof(nodeId), "节点 ID 必须在 1 - 127 之间");
        }

        /// <summary>
        /// 验证数据长度
        /// </summary>
        /// <param name="data">数据字节数组</param>
        /// <exception cref="ArgumentException">数据长度超过 8 字节时抛出异常</exception>
        public static void ValidateDataLength(byte[] data)
        {
            // Only the upper bound is checked, so an empty array is accepted.
            if (data.Length > 8)
                throw new ArgumentException("数据长度不能超过 8 字节", nameof(data));
        }

        /// <summary>
        /// This method uses no instance state, but it is an instance method, so callers need an
        /// object of this class. The same holds for every command builder and parser below.
        /// </summary>
        public MessagePackage GenerateContinuousDataReadCommand(int nodeId, int interval)
        {
            ValidateNodeId(nodeId);
            // Valid intervals are 10–1000 ms. Both bounds need two bytes, which is why the
            // interval is split across data[0] and data[1].
            if (interval < 10 || interval > 1000)
                throw new ArgumentOutOfRangeException(nameof(interval), "间隔必须在 10-1000 毫秒之间");

            byte[] data = new byte[8];
            // The interval is stored low byte first, the opposite of the identifier's byte order.
            // Example: 1000 ms = 0x03E8 becomes data[0] = 0xE8 and data[1] = 0x03.
            data[0] = (byte)(interval & 0xFF);
            data[1] = (byte)(interval >> 8);
            // A 0x01 in data[2] starts continuous reading. The stop command sends the same service
            // 0xCB with this byte left at 0.
            data[2] = 0x01;

            return GenerateServiceFrame(1, 0xCB, nodeId, true, data, $"连续读取电调数据指令报文（目标节点 ID：{nodeId}，间隔：{interval}ms）");
        }

        public MessagePackage GenerateStopContinuousReadCommand(int nodeId)
        {
            ValidateNodeId(nodeId);
            // An all-zero payload under service 0xCB stops the periodic reports that
            // GenerateContinuousDataReadCommand started.
            byte[] data = new byte[8]; // 全 0
            return GenerateServiceFrame(1, 0xCB, nodeId, true, data, $"停止连续读取指令报文（目标节点 ID：{nodeId}）");
        }

        public Dictionary<string, object> ParseContinuousDataResponse(byte[] response)
        {
            // The method needs at least 14 bytes: 4 identifier bytes plus 10 data bytes, with the
            // last field at offsets 10–13.
            if (response == null || response.Length < 14)
                throw new ArgumentException("无效的连续数据响应", nameof(response));

            // Every value is big-endian. Example: bytes 4–5 = 01 2C give 300, so 30.0 for
            // temperature. Bytes 8–9 = 09 C4 give 2500, so 25.00 for voltage. Speed is a plain
            // 4-byte integer with no scaling.
            return new Dictionary<string, object>
            {
                ["温度"] = ((response[4] << 8) | response[5]) / 10.0,
                ["电流"] = ((response[6] << 8) | response[7]) / 10.0,
                ["电压"] = ((response[8] << 8) | response[9]) / 100.0,
                ["转速"] = (response[10] << 24) | (response[11] << 16) | (response[12] << 8) | response[13]
            };
        }

        public MessagePackage GenerateBuzzerTestCommand(int nodeId)
        {
            ValidateNodeId(nodeId);
            byte[] data = new byte[8];
            // Buzzer test, lock, unlock and the single-value reads all share service 0xDF at
            // priority 2. They differ only in the sub-command code placed in data[0].
            data[0] = 0x0F; // 蜂鸣器测试指令
            return GenerateServiceFrame(2, 0xDF, nodeId, true, data, $"蜂鸣器测试指令报文（目标节点 ID：{nodeId}）");
        }

        public MessagePackage GenerateLockEscCommand(int nodeId)
        {
            ValidateNodeId(nodeId);
            byte[] data = new byte[8];
            data[0] = 0x10; // 锁定指令
            return GenerateServiceFrame(2, 0xDF, nodeId, true, data, $"锁定 ESC 指令报文（目标节点 ID：{nodeId}）");
        }

        public MessagePackage GenerateUnlockEscCommand(int nodeId)
        {
            ValidateNodeId(nodeId);
            byte[] data = new byte[8];
            data[0] = 0x11; // 解锁指令
            return GenerateServiceFrame(2, 0xDF, nodeId, true, data, $"解锁 ESC 指令报文（目标节点 ID：{nodeId}）");
        }

        /// <summary>
        /// The matching reply is decoded by ParseTemperatureResponse, which divides by 10.
        /// </summary>
        public MessagePackage GenerateTemperatureReadCommand(int nodeId)
        {
            ValidateNodeId(nodeId);

            byte[] data = new byte[8] { 0x07, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            return GenerateServiceFrame(2, 0xDF, nodeId, true, data, $"读取电调温度指令报文（目标节点 ID：{nodeId}）");
        }

        public MessagePackage GenerateCurrentReadCommand(int nodeId)
        {
            ValidateNodeId(nodeId);

            byte[] data = new byte[8] { 0x08, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            return GenerateServiceFrame(2, 0xDF, nodeId, true, data, $"读取电调电流指令报文（目标节点 ID：{nodeId}）");
        }

        public MessagePackage GenerateVoltageReadCommand(int nodeId)
        {
            ValidateNodeId(nodeId);

            byte[] data = new byte[8] { 0x0A, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            return GenerateServiceFrame(2, 0xDF, nodeId, true, data, $"读取电调电压指令报文（目标节点 ID：{nodeId}）");
        }

        public MessagePackage GenerateRpmReadCommand(int nodeId)
        {
            ValidateNodeId(nodeId);

            byte[] data = new byte[8] { 0x0B, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            return GenerateServiceFrame(2, 0xDF, nodeId, true, data, $"读取电调转速指令报文（目标节点 ID：{nodeId}）");
        }

        /// <summary>
        /// Power is a percentage from 0 to 100. It goes in data[1] because data[0] carries the 0x01
        /// start flag. The stop command sends an all-zero payload on the same service 0xC9.
        /// </summary>
        public MessagePackage GenerateMotorStartCommand(int nodeId, int power)
        {
            ValidateNodeId(nodeId);
            if (power < 0 || power > 100)
                throw new ArgumentOutOfRangeException(nameof(power), "启动功率必须在 0-100 之间");

            byte[] data = new byte[8];
            data[0] = 0x01;
            data[1] = (byte)power;
            return GenerateServiceFrame(1, 0xC9, nodeId, true, data, $"电机启动指令报文（目标节点 ID：{nodeId}，功率：{power}%）");
        }

        public MessagePackage GenerateMotorStopCommand(int nodeId)
        {
            ValidateNodeId(nodeId);
            byte[] data = new byte[8]; // 全 0
            return GenerateServiceFrame(1, 0xC9, nodeId, true, data, $"电机停止指令报文（目标节点 ID：{nodeId}）");
        }

        /// <summary>
        /// Speed control uses its own service, 0xCA. Here the power percentage is the first data
        /// byte, with no flag byte in front.
        /// </summary>
        public MessagePackage GenerateMotorSpeedCommand(int nodeId, int power)
        {
            ValidateNodeId(nodeId);
            if (power < 0 || power > 100)
                throw new ArgumentOutOfRangeException(nameof(power), "功率必须在 0-100 之间");

            byte[] data = new byte[8];
            data[0] = (byte)power;
            return GenerateServiceFrame(1, 0xCA, nodeId, true, data, $"电机调速指令报文（目标节点 ID：{nodeId}，功率：{power}%）");
        }

        public MessagePackage GenerateOverTempProtectionCommand(int nodeId, int temperature)
        {
            ValidateNodeId(nodeId);
            // Only thresholds of 50–120 °C are accepted. The value is sent unscaled in one byte,
            // and ParseGeneralParamResponse reads it back unscaled from offset 9.
            if (temperature < 50 || temperature > 120)
                throw new ArgumentOutOfRangeException(nameof(temperature), "过温保护阈值必须在 50-120 摄氏度之间");

            byte[] data = new byte[8];
            data[0] = (byte)temperature;
            return GenerateServiceFrame(2, 0xD8, nodeId, true, data, $"过温保护设置指令报文（目标节点 ID：{nodeId}，阈值：{temperature}°C）");
        }

        public MessagePackage GenerateCurrentLimitCommand(int nodeId, int currentLimit)
        {
            ValidateNodeId(nodeId);
            if (currentLimit < 5 || currentLimit > 200)
                throw new ArgumentOutOfRangeException(nameof(currentLimit), "电流限制必须在 5-200A 之间");

            byte[] data = new byte[8];
            // Integer division rounds odd values down. For example, 25 A is sent as 12, which
            // ParseGeneralParamResponse reports back as 24 A. The largest value, 200 A, is sent as
            // 0x64.
            data[0] = (byte)(currentLimit / 2); // 每 bit 表示 2A，0x01 对应 2A
            return GenerateServiceFrame(2, 0xD9, nodeId, true, data, $"电流限制设置指令报文（目标节点 ID：{nodeId}，限制：{currentLimit}A）");
        }

        public MessagePackage GenerateBrakeForceCommand(int nodeId, int brakeForce)
        {
            ValidateNodeId(nodeId);
            if (brakeForce < 0 || brakeForce > 100)
                throw new ArgumentOutOfRangeException(nameof(brakeForce), "刹车力度必须在 0-100 之间");

            byte[] data = new byte[8];
            // Brake force is sent as a raw percentage byte on service 0xDA. It comes back unscaled
            // at offset 11 of the general parameter response.
            data[0] = (byte)brakeForce;
            return GenerateServiceFrame(2, 0xDA, nodeId, true, data, $"刹车力度设置指令报文（目标节点 ID：{nodeId}，力度：{brakeForce}%）");
        }

        public Dictionary<string, object> ParseGeneralParamResponse(byte[] response)
        {
            // The 8 fields at offsets 4–11 need at least 12 bytes.
            if (response == null || response.Length < 12)
                throw new ArgumentException("无效的参数响应", nameof(response));

            // Casting a byte to an enum does not check that the value is defined, so an unknown
            // code shows up as its number. For direction and throttle mode, only 0x01 maps to 逆时针
            // or PWM, and any other byte maps to 顺时针 or CAN.
            return new Dictionary<string, object>
            {
                ["ID"] = response[4],
                ["电机类型"] = (MelvatoEnum.MotorType)response[5],
                ["转向"] = response[6] == 0x01 ? "逆时针" : "顺时针",
                ["启动类型"] = (MelvatoEnum.StartType)response[7],
                ["油门模式"] = response[8] == 0x01 ? "PWM" : "CAN",
                ["过温保护阈值"] = response[9],
                ["电流限制"] = response[10] * 2, // 每 bit 表示 2A
                ["刹车力度"] = response[11]
            };
        }

        public string ParseUpgradeResponse(byte[] response)
        {
            if (response == null || response.Length < 5)
                throw new ArgumentException("无效的升级响应", nameof(response));
            // The status code is the first byte after the 4-byte identifier. Any code not listed
            // falls through to 未知状态 rather than throwing.
            switch (response[4])
            {
                case 0x00:
                    return "成功";
                case 0x01:
                    return "失败";
                case 0x02:
                    return "不支持";
                case 0x03:
                    return "CRC 校验失败";
                case 0x04:
                    return "忙碌";
                default:
                    return "未知状态";
            }
        }

        public double ParseTemperatureResponse(byte[] response)
        {
            if (response == null || response.Length < 8)
                throw new ArgumentException("无效的温度响应数据", nameof(response));

            // The length check asks for 8 bytes, but only offsets 4–5 are read. Example: 00 FA
            // gives 250, which is 25.0.
            return ((response[4] << 8) | response[5]) / 10.0;
        }

        public double ParseCurrentResponse(byte[] response)
        {
            if (response == null || response.Length < 8)
                throw new ArgumentException("无效的电流响应数据", nameof(response));

            return ((response[4] << 8) | response[5]) / 10.0;
        }

        public double ParseVoltageResponse(byte[] response)
        {
            if (response == null || response.Length < 8)
                throw new ArgumentException("无效的电压响应数据", nameof(response));

            // Voltage uses a divisor of 100 rather than 10, so 0x0960 = 2400 reads as 24.00.
            return ((response[4] << 8) | response[5]) / 100.0;
        }

        public int ParseRpmResponse(byte[] response)
        {
            if (response == null || response.Length < 8)
                throw new ArgumentException("无效的转速响应数据", nameof(response));

            // The four bytes at offsets 4–7 are combined most significant first, as in the speed
            // field of ParseContinuousDataResponse. Example: 00 00 0B B8 gives 3000.
            return (response[4] << 24) | (response[5] << 16) | (response[6] << 8) | response[7];
        }
    }
}

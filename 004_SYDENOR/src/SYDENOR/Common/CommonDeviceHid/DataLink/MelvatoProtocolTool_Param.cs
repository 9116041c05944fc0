/*
 * Builds the parameter-tuning frames as named MessagePackage values and keeps no state, so calls
 * may come in any order. Scan and reboot go through MelvatoProtocolTool.GenerateMessageFrame with
 * the same fixed arguments and no node id. Every other method first passes nodeId to
 * MelvatoProtocolTool.ValidateNodeId and then calls GenerateServiceFrame. Reads, reset, heartbeat
 * and flash save share service byte 0xDF and an 8-byte payload whose first byte picks the
 * operation, while the setters each use their own service byte and a short payload ending in 0xC0.
 */
using System;

namespace SYDENOR.Common.CommonDeviceHid.DataLink
{
    /// <summary>
    /// Melvato 参数扩展报文生成工具类
    /// 包含各种参数设置命令和参数查询命令
    /// </summary>

    public class MelvatoProtocolTool_Param
    {
        /// <summary>
        /// 扫描附近节点
        /// </summary>
        public MessagePackage GenerateScanCommand()
        {
            // Differs from the reboot frame only in its first payload byte: 0x03 here against
            // 0x0C.
            return MelvatoProtocolTool.GenerateMessageFrame(0, 20001, 1, new byte[] { 0x03, 0, 0, 0, 0, 0, 0, 0 }, "调参扫描指令报文");
        }

        /// <summary>
        /// 读取普通参数指令
        /// </summary>
        public MessagePackage GenerateNormalParamReadCommand(int nodeId)
        {
            // Payload byte 0x09 selects the normal-parameter read; the other seven bytes stay
            // zero.
            MelvatoProtocolTool.ValidateNodeId(nodeId);

            // 发送指令包
            // 查询器：02 DF 6A 09 00 00 00 00 00 00 00 00
            // 电调返回：00 DB 6A 09 03 00 00 00 00 00 00 55
            return MelvatoProtocolTool.GenerateServiceFrame(0x02, 0xDF, nodeId, true, new byte[] { 0x09, 0x00, 0x00, 0x00, 0, 0, 0, 0 }, $"普通参数读取指令报文（目标节点 ID：{nodeId}）");
        }

        /// <summary>
        /// 参数重置
        /// </summary>
        public MessagePackage GenerateResetCommand(int nodeId)
        {
            // Same 0xDF frame with first payload byte 0x05.
            MelvatoProtocolTool.ValidateNodeId(nodeId);
            // 查询器: 02 DF 6A 05 00 00 00 00 14 09 00 00
            // 电调返回: 00 DB 6A 05 03 00 00 00 00 00 00 55
            return MelvatoProtocolTool.GenerateServiceFrame(0x02, 0xDF, nodeId, true, new byte[] { 0x05, 0x00, 0x00, 0x00, 0, 0, 0, 0 }
            , $"参数重置指令报文（目标节点 ID：{nodeId}）");
        }

        /// <summary>
        /// 电调重启
        /// </summary>
        public MessagePackage GenerateRebootCommand()
        {
            // Takes no node id and skips ValidateNodeId, unlike the 0xDF commands.
            return MelvatoProtocolTool.GenerateMessageFrame(0, 20001, 1, new byte[] { 0x0C, 0x00, 0, 0, 0, 0, 0, 0 }, "电调重启指令报文");
        }

        /// <summary>
        /// 生成心跳包指令报文
        /// 心跳包格式：普通参数包格式
        /// </summary>
        public MessagePackage GenerateHeartbeatCommand(int nodeId)
        {
            MelvatoProtocolTool.ValidateNodeId(nodeId);
            // First payload byte 0x06; otherwise identical to the normal-parameter read.
            return MelvatoProtocolTool.GenerateServiceFrame(0x02, 0xDF, nodeId, true, new byte[] { 0x06, 0x00, 0x00, 0x00, 0, 0, 0, 0 }
            , $"心跳包指令报文（目标节点 ID：{nodeId}）");
        }


        /// <summary>
        /// 读取高级参数
        /// </summary>
        public MessagePackage GenerateAdvancedParamReadCommand(int nodeId)
        {
            MelvatoProtocolTool.ValidateNodeId(nodeId);
            // 0x0D here and 0x0E in the flash-save method below are the only bytes that set these
            // two frames apart from the other 0xDF commands.
            return MelvatoProtocolTool.GenerateServiceFrame(0x02, 0xDF, nodeId, true, new byte[] { 0x0D, 0x00, 0x00, 0x00, 0, 0, 0, 0 }
            , $"读取高级参数指令报文（目标节点 ID：{nodeId}）");
        }

        /// <summary>
        /// 保存全部参数到Flash
        /// </summary>
        public MessagePackage GenerateSaveParamsToFlashCommand(int nodeId)
        {
            MelvatoProtocolTool.ValidateNodeId(nodeId);
            return MelvatoProtocolTool.GenerateServiceFrame(0x02, 0xDF, nodeId, true, new byte[] { 0x0E, 0x00, 0x00, 0x00, 0, 0, 0, 0 }
            , $"保存参数到 Flash 指令报文（目标节点 ID：{nodeId}）");
        }



        /// <summary>
        /// 生成ID参数设置指令报文
        /// </summary>
        public MessagePackage GenerateIdSettingCommand(int nodeId, int newId)
        {
            MelvatoProtocolTool.ValidateNodeId(nodeId);
            // Accepts 1 to 125 inclusive, so 0 or 126 throws ArgumentOutOfRangeException; nodeId
            // is checked first. A newId of 10 gives payload 0A 01 C0.
            if (newId < 0x01 || newId > 0x7D)
                throw new ArgumentOutOfRangeException(nameof(newId), "ID 必须在 0x01 - 0x7D 之间");
            return MelvatoProtocolTool.GenerateServiceFrame(0x02, 0xD2, nodeId, true, new byte[] { (byte)newId, 0x01, 0xC0 }
            , $"ID参数设置（ID：{nodeId}，新ID：{newId}）");
        }

        /// <summary>
        /// 生成转向设置指令报文
        /// 00：顺时针
        /// 01：逆时针
        /// </summary>
        public MessagePackage GenerateSteeringSettingCommand(int nodeId, bool isCounterClockwise)
        {
            MelvatoProtocolTool.ValidateNodeId(nodeId);
            // true sends 0x01 and false sends 0x00, followed by 0xC0.
            return MelvatoProtocolTool.GenerateServiceFrame(0x02, 0xD5, nodeId, true, new byte[] { (byte)(isCounterClockwise ? 1 : 0), 0xC0 }
            , $"转向设置（目标节点 ID：{nodeId}，{(isCounterClockwise ? "逆时针" : "顺时针")}）");
        }


        /// <summary>
        /// 生成默认油门设置指令报文
        /// 00：CAN 油门
        /// 01：PWM 油门
        /// </summary>
        public MessagePackage GenerateThrottleModeCommand(int nodeId, bool isPwmThrottle)
        {
            MelvatoProtocolTool.ValidateNodeId(nodeId);
            // Same two-byte layout as the steering command under service byte 0xD7: 0x01 for PWM,
            // 0x00 for CAN.
            return MelvatoProtocolTool.GenerateServiceFrame(0x02, 0xD7, nodeId, true, new byte[] { (byte)(isPwmThrottle ? 1 : 0), 0xC0 }
            , $"默认油门设置（目标节点 ID：{nodeId}，{(isPwmThrottle ? "PWM 油门" : "CAN 油门")}）");
        }


        /// <summary>
        /// 闪烁频率与灯色设置
        /// gf: 闪烁频率 0:关闭闪烁 1~5:闪烁频率
        /// red: 红灯
        /// green: 绿灯
        /// blue: 蓝灯
        /// </summary>
        public MessagePackage GenerateLightSettingCommand(int nodeId, int blinkFrequency, bool red, bool green, bool blue)
        {
            MelvatoProtocolTool.ValidateNodeId(nodeId);

            // Allows 0 through 5 inclusive; the check runs after the node id check and before any
            // byte is built.
            if (blinkFrequency < 0 || blinkFrequency > 5)
                throw new ArgumentOutOfRangeException(nameof(blinkFrequency), "闪烁频率必须在 0 - 5 之间");

            // Each colour sets one bit: red 0x04, green 0x02, blue 0x01. Red plus blue at
            // frequency 3 gives payload 01 05 03 C0, and all false gives colour byte 0x00.
            byte colorByte = 0;
            if (red) colorByte |= 0x04;
            if (green) colorByte |= (0x02);
            if (blue) colorByte |= (0x01);

            return MelvatoProtocolTool.GenerateServiceFrame(0x02, 0xD4, nodeId, true, new byte[] { 0x01, colorByte, (byte)blinkFrequency, 0xC0 }
            , $"闪烁频率与灯色设置（目标节点 ID：{nodeId}，频率：{blinkFrequency}，红灯：{red}，绿灯：{green}，蓝灯：{blue}）");
        }


        /// <summary>
        /// 生成电机类型设置指令报文
        /// </summary>
        public MessagePackage GenerateMotorTypeSettingCommand(int nodeId, MelvatoEnum.MotorType motorType)
        {
            MelvatoProtocolTool.ValidateNodeId(nodeId);
            // The enum's numeric value is cast to byte, so only its low eight bits are sent.
            return MelvatoProtocolTool.GenerateServiceFrame(0x02, 0xD3, nodeId, true, new byte[] { (byte)motorType, 0xC0 }
            , $"设置电机类型指令报文（目标节点 ID：{nodeId}，电机类型：{motorType}）");
        }

        /// <summary>
        /// 生成启动类型设置指令报文
        /// </summary>
        public MessagePackage GenerateStartTypeSettingCommand(int nodeId, MelvatoEnum.StartType startType)
        {
            MelvatoProtocolTool.ValidateNodeId(nodeId);
            // Same layout as the motor-type frame, under service byte 0xD6.
            return MelvatoProtocolTool.GenerateServiceFrame(0x02, 0xD6, nodeId, true, new byte[] { (byte)startType, 0xC0 }
            , $"设置启动类型指令报文（目标节点 ID：{nodeId}，启动类型：{startType}）");
        }
    }
}

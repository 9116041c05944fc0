using System;
using System.Collections.Generic;

namespace Layui.Core.Common.CommonDeviceHid.Processor
{
    /// <summary>
    /// 设备统计数据结构
    /// </summary>
    public class DeviceStats
    {
        /// <summary>
        /// 上电次数
        /// </summary>
        public ushort PowerOnCount { get; set; }

        /// <summary>
        /// 总运行时间(秒)
        /// </summary>
        public uint TotalRunTimeSeconds { get; set; }

        /// <summary>
        /// 总运行时间
        /// </summary>
        public TimeSpan TotalRunTime => TimeSpan.FromSeconds(TotalRunTimeSeconds);


        /// <summary>
        /// 端口号
        /// </summary>
        public uint Id { get; set; } = 0;
        /// <summary>
        /// Default label, so the statistics block can be listed alongside the fault records.
        /// </summary>
        public string FaultName { get; set; } = "设备运行统计";


        /// <summary>
        /// 故障类型计数
        /// </summary>
        public ushort[] FaultCountArray { get; set; }

        /// <summary>
        /// 最后故障上电次数
        /// </summary>
        public ushort[] LastFaultPowerOnNumber { get; set; }

        /// <summary>
        /// 最后故障时运行时间
        /// </summary>
        public uint[] LastFaultTimeSeconds { get; set; }

        /// <summary>
        /// 最后故障时运行时间
        /// </summary>
        public TimeSpan[] LastFaultTime => LastFaultTimeSeconds == null ? null : Array.ConvertAll(LastFaultTimeSeconds, t => TimeSpan.FromSeconds(t));
    }

    /// <summary>
    /// 故障记录数据结构
    /// </summary>
    public class DeviceFaultRecord
    {
        public uint Id { get; set; }
        public string FaultName { get; set; }
        /// <summary>
        /// 母线电压（最小单位：0.1V）
        /// </summary>
        public ushort BusVoltageRaw { get; set; }

        /// <summary>
        /// 母线电流（最小单位：0.1A）
        /// </summary>
        public short BusCurrentRaw { get; set; }

        /// <summary>
        /// 油门脉冲值
        /// </summary>
        public ushort ThrottlePulse { get; set; }

        /// <summary>
        /// 反馈速度
        /// </summary>
        public ushort FeedbackSpeed { get; set; }

        /// <summary>
        /// 输出油门值
        /// </summary>
        public ushort OutputThrottle { get; set; }

        /// <summary>
        /// 给定电流Iq
        /// </summary>
        public short IqGiven { get; set; }

        /// <summary>
        /// 反馈电流Iq
        /// </summary>
        public short IqFeedback { get; set; }

        /// <summary>
        /// 最大相电流
        /// </summary>
        public ushort MaxPhaseCurrent { get; set; }

        /// <summary>
        /// 状态码
        /// </summary>
        public ushort StatusCode { get; set; }

        /// <summary>
        /// MOS管温度
        /// </summary>
        public ushort MosTemperature { get; set; }
        public ushort CapTemperature { get; set; }
        /// <summary>
        /// 母线电压（实际值，单位：V）
        /// </summary>
        public double BusVoltage => BusVoltageRaw / 10.0;

        /// <summary>
        /// 母线电流（实际值，单位：A）
        /// </summary>
        public double BusCurrent => BusCurrentRaw / 10.0;
    }

    /// <summary>
    /// 故障详情数据结构
    /// </summary>
    public class FaultDetail
    {
        /// <summary>
        /// 故障类型
        /// </summary>
        public SYDENOR.Common.CommonDevice.EntityOut.DeviceErr.Item FaultType { get; set; }


        /// <summary>
        /// 故障记录列表
        /// </summary>
        public List<DeviceFaultRecord> Records { get; set; }

        /// <summary>
        /// 故障记录数量
        /// </summary>
        public int RecordCount => Records?.Count ?? 0;

        /// <summary>
        /// 每组记录大小（字节）
        /// </summary>
        public int RecordSize { get; } = 20;

        /// <summary>
        /// 该详情数据的总可用字节数
        /// </summary>
        public int TotalAvailableBytes { get; set; }
        /// <summary>
        /// 详情数据组索引
        /// </summary>
        public int GroupIndex { get; set; }
        public FaultDetail()
        {
            // Starts as an empty list, so a new instance reports RecordCount 0 without a null
            // check.
            Records = new List<DeviceFaultRecord>();
        }
    }

    /// <summary>
    /// 完整解析结果
    /// </summary>
    public class CompleteParseResult
    {
        /// <summary>
        /// 设备统计信息
        /// </summary>
        public DeviceStats DeviceStatistics { get; set; } = new DeviceStats();

        /// <summary>
        /// 故障详情列表
        /// </summary>
        public List<FaultDetail> FaultDetails { get; set; } = new List<FaultDetail>();
    }
}

namespace Layui.Core.Common.CommonDeviceHid.Enum
{
	/// <summary>
	/// Values follow declaration order: Can 0, Ds485 1, Uart 2.
	/// </summary>
	public enum EnumConnectType
	{
		/// <summary>
		/// Can 连接方式
		/// </summary>
		Can,
		/// <summary>
		/// Ds485 连接方式
		/// </summary>
		Ds485,
		/// <summary>
		/// Uart 连接方式
		/// </summary>
		Uart
	}

	/// <summary>
	/// Values are numbered from 0 in declaration order, so inserting a member renumbers every
	/// member after it. Start and End members come in pairs for the real-time log and the real-time
	/// data modes.
	/// </summary>
	public enum EnumTaskType
	{
		/// <summary>
		/// 设置slaveid
		/// </summary>
		TaskType0Init,
		/// <summary>
		/// 设置起始SlaveId， DataLink设置SlaveId根据序列号递增，substation根据IP地址递增 
		/// </summary>
		TaskType01Init,
		/// <summary>
		/// 配置通用数据链路升级 
		/// </summary>
		TaskType1DataLinkUpdate,
		/// <summary>
		/// 扫描设备
		/// </summary>
		TaskType2Scan,
		/// <summary>
		/// 扫描设备并配置升级链路 
		/// </summary>
		TaskType2ScanLink,
		/// <summary>
		/// 扫描设备并获取版本号
		/// </summary>
		TaskType3ScanInfo,
		/// <summary>
		/// 扫描设备并配置升级
		/// </summary>
		TaskType4ScanUpgrade,
		/// <summary>
		/// 主动获取数据 开始进入EST配置模式-读取上次ESC恢复的历史数据
		/// </summary>
		TaskType5EstScan,
		/// <summary>
		/// 获取历史数据
		/// </summary>
		TaskType5EstRead,
		/// <summary>
		/// 获取起飞高度
		/// </summary>
		TaskType5EstReadHeight,
		/// <summary>
		/// 配置EST模式
		/// </summary>
		TaskTypeSetConfigMode,
		/// <summary>
		/// 写EST数据
		/// </summary>
		TaskType5EstWrite,
		/// <summary>
		/// 写起飞高度
		/// </summary>
		TaskType5EstWriteHeight,
		/// <summary>
		/// 恢复出厂设置
		/// </summary>
		TaskType5EstReset,
		/// <summary>
		/// 数据重置
		/// </summary>
		TaskType5EstDataReset,

		/// <summary>
		/// 查看实时日志 启动
		/// </summary>
		TaskType5RealLogStart,
		/// <summary>
		/// 查看实时日志 退出
		/// </summary>
		TaskType5RealLogEnd,

		/// <summary>
		/// 实时电调数据 启动
		/// </summary>
		TaskType5RealTimeStart,
		/// <summary>
		/// 实时电调数据 退出
		/// </summary>
		TaskType5RealTimeEnd,

		/// <summary>
		/// 切换飞控油门使能开关
		/// </summary>
		TaskType5RealTimeOilSwitch,

		/// <summary>
		/// 切换飞控油门占空比
		/// </summary>
		TaskType5RealTimeOilSpeed,

		/// <summary>
		/// 发送启动黑盒读取数据
		/// </summary>
		TaskType5RealTimeStartBlackBoxScan,


		/// <summary>
		/// 飞控黑盒数据读取
		/// </summary>
		TaskType5RealTimeStartBlackBoxScanRead,

		/// <summary>
		/// 清除黑盒数据
		/// </summary>
		TaskType5RealTimeStartBlackBoxScanCleanData,
	}
}

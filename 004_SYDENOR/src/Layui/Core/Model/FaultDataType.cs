namespace Layui.Core.Model
{
	/// <summary>
	/// 故障表格数据类型
	/// </summary>
	public enum FaultDataType
	{
		/// <summary>
		/// 扫描出来的ESC
		/// </summary>
		ScanESC,
		/// <summary>
		/// 飞控本地故障数据
		/// </summary>
		LocalFaultData,
		/// <summary>
		/// 历史故障数据
		/// </summary>
		HistoricalFaultData,

		/// <summary>
		/// 其他数据
		/// </summary>
		OtherFaultData,

		/// <summary>
		/// 清除数据信息
		/// </summary>
		ClearFaultData,
	}
}

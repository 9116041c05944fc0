namespace DeviceManagerUtils.Models
{
	/// <summary>
	/// 设备信息
	/// </summary>
	public class DeviceInfo
	{
		/// <summary>
		/// 串口名或设备路径
		/// </summary>
		public string PortOrPath { get; set; }
	}
}

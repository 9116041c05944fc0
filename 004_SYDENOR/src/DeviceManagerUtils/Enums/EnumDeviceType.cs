namespace DeviceManagerUtils.Enums
{
	/// <summary>
	/// Auto is 0, so an unset value means automatic detection.
	/// </summary>
	public enum EnumDeviceType
	{
		/// <summary>
		/// 自动识别
		/// </summary>
		Auto,
		/// <summary>
		/// 串口设备
		/// </summary>
		Serial,
		/// <summary>
		/// HID设备
		/// </summary>
		Hid
	}
}

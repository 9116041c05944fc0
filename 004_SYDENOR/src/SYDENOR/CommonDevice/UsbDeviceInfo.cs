/*
 * Holds descriptive fields for one USB device as plain settable properties with no logic: name,
 * device type, device ID, COM port, vendor ID and product ID.
 */
using SYDENOR.CommonDevice;
using System.Management;

namespace SYDENOR.CommonDevice
{
    /// <summary>
    /// 设备信息类
    /// </summary>
    public class UsbDeviceInfo
    {
        public string Name { get; set; }
        public UsbDeviceType DeviceType { get; set; }
        public string DeviceId { get; set; }
        public string ComPort { get; set; }
        public string VendorId { get; set; }
        public string ProductId { get; set; }
    }
}

/*
 * Classifies a USB device as Unknown, HID or SerialPort; Unknown is the default value, 0.
 */
using System.Management;
using System.IO.Ports;

namespace SYDENOR.CommonDevice
{
	public enum UsbDeviceType
	{
		Unknown,
		HID,
		SerialPort
	}
}

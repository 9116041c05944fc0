/*
 * Field kinds: integer widths from Byte to Long, then String, ByteArray and Crc16, numbered 0 to
 * 6.
 */
using System;

namespace SYDENOR.Common.CommonDeviceHid.DataLink.HexUtils
{
	public enum FieldType
	{
		Byte,
		Short,
		Int,
		Long,
		String,
		ByteArray,
		Crc16
	}
}

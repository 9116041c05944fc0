/*
 * Two stand-alone CRC-16 routines that return the result split into high and low bytes, leaving
 * the byte order on the wire to the caller.
 */
namespace SYDENOR.Common.CommonDeviceHid.DataLink.HexUtils
{
    public class CrcUtils
    {
        /// <summary>
        /// CRC16-CCITT 校验码
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static (byte high, byte low) CalculateCrc(byte[] data)
        {
            // Same MSB-first loop as Crc16.Compute with polynomial 0x1021 and start value 0; an
            // empty array gives (0x00, 0x00).
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    else
                        crc <<= 1;
                }
            }
            return ((byte)(crc >> 8), (byte)(crc & 0xFF));
        }

        /// <summary>
        /// CRC16-MODBUS 反序校验
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static (byte high, byte low) CalculateCrcModbus(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                // Reflected form: each byte enters the low bits and the register shifts right with
                // 0xA001, starting from 0xFFFF, so an empty array gives (0xFF, 0xFF).
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x1) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc >>= 1;
                }
            }
            return ((byte)((crc >> 8) & 0xFF), (byte)(crc & 0xFF));
        }
    }
}

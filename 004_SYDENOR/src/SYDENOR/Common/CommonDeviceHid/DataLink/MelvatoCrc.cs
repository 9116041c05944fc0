/*
 * Stateless checksum helpers: a byte sum over a hex string, bitwise CRC-8 and CRC-16 routines, an
 * XOR of all bytes, and array concatenation. Each method takes its whole input in one call and
 * keeps no state between calls.
 */
using System;
using System.Linq;


namespace SYDENOR.Common.CommonDeviceHid.DataLink
{
    public class MelvatoCrc
    {
        /// <summary>
        /// 16进制字符串相加
        /// </summary>
        /// <param name="hexString">16进制字符串</param>
        /// <param name="sumWidth">结果宽度，支持8、16、32位，默认8位</param>
        /// <returns>返回相加结果（16进制），支持指定宽度的溢出处理</returns>
        public static string CalculateSum(string hexString, int sumWidth = 8)
        {
            // Null, empty or whitespace input sums to zero, padded to the width like any sum.
            if (string.IsNullOrWhiteSpace(hexString)) return "00".PadLeft(sumWidth / 4, '0');

            // 去除空格
            string cleanHex = hexString.Replace(" ", "").Trim();

            // 检查长度是否为偶数（每个字节占2个字符）
            if (cleanHex.Length % 2 != 0)
                throw new ArgumentException("16进制字符串长度必须为偶数", nameof(hexString));

            // 将16进制字符串转换为字节数组
            byte[] bytes = new byte[cleanHex.Length / 2];
            // Each pair of characters becomes one byte. Convert.ToByte throws FormatException on a
            // non-hex pair. Only spaces are removed, so tabs or other separators inside the string
            // also fail here.
            for (int i = 0; i < bytes.Length; i++)
            {
                string byteString = cleanHex.Substring(i * 2, 2);
                bytes[i] = Convert.ToByte(byteString, 16);
            }

            // 计算字节数组所有元素的和
            long sum = 0;
            foreach (byte b in bytes)
            {
                sum += b;
            }

            // 根据指定宽度计算掩码，实现溢出处理
            long mask;
            // Example with width 8: "FF 02" sums to 0x101, is masked to 0x01, and is returned as
            // "01".
            switch (sumWidth)
            {
                case 8:
                    mask = 0xFF;
                    break;
                case 16:
                    mask = 0xFFFF;
                    break;
                case 32:
                    mask = 0xFFFFFFFF;
                    break;
                default:
                    throw new ArgumentException("结果宽度必须是8、16或32", nameof(sumWidth));
            }

            // 应用掩码实现溢出处理
            long result = sum & mask;

            // 补齐16进制（确保返回长度与宽度匹配）
            int bytesNeeded = sumWidth / 4;
            // The result is uppercase hex, padded to sumWidth/4 digits, for example 4 digits for
            // width 16.
            string hexResult = result.ToString("X");
            if (hexResult.Length < bytesNeeded)
            {
                hexResult = hexResult.PadLeft(bytesNeeded, '0');
            }

            return hexResult;
        }

        /// <summary>
        /// CRC-8 with polynomial 0x07, initial value 0, most significant bit first, no final XOR.
        /// Empty input returns 0.
        /// </summary>
        public static byte CalculateCrc8(byte[] data)
        {
            const byte polynomial = 0x07; // CRC-8 多项式（根据需求修改）
            byte crc = 0x00;              // 初始值

            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x80) != 0)
                        crc = (byte)((crc << 1) ^ polynomial);
                    else
                        crc <<= 1;
                }
            }
            return crc;
        }

        /// <summary>
        /// Reflected CRC-16: 0xA001 is 0x8005 bit-reversed, bits leave at the low end, start value
        /// 0xFFFF, no final XOR. These are the CRC-16/MODBUS parameters. Empty input returns
        /// 0xFFFF.
        /// </summary>
        public static ushort CalculateCrc16(byte[] data)
        {
            const ushort polynomial = 0xA001; // CRC-16 多项式（根据需求修改）
            ushort crc = 0xFFFF;              // 初始值

            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc >>= 1;
                        crc ^= polynomial;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            return crc;
        }

        /// <summary>
        /// Shifts each byte into the high half and processes bits most significant first with
        /// polynomial 0x1021, start 0xFFFF and no final XOR. These are the CRC-16/CCITT-FALSE
        /// parameters. Empty input returns 0xFFFF.
        /// </summary>
        public static ushort CalculateCrcModbus(byte[] bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            return crc;
        }

        /// <summary>
        /// Same loop as CalculateCrcModbus but starting from 0, which gives the CRC-16/XMODEM
        /// parameters. Empty input returns 0.
        /// </summary>
        public static ushort CalculateCrcModem(byte[] bytes)
        {
            ushort crc = 0x0000;
            foreach (byte b in bytes)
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
            return crc;
        }

        // 二代盒子协议中CRC 算法
        public static byte CalculateDatalinkCrc(byte[] data)
        {
            // XOR of all bytes: byte order does not change the result, a byte value that appears
            // twice cancels out, and empty input gives 0.
            byte crc = 0x00;
            for (int i = 0; i < data.Length; i++)
            {
                crc ^= data[i];
            }
            return crc;
        }

        // 字节数组合并
        public static byte[] CombineArrays(params byte[][] arrays)
        {
            // A null member array throws here. Empty arrays add nothing, and the arrays are joined
            // in argument order.
            int totalLength = arrays.Sum(a => a.Length);
            byte[] combined = new byte[totalLength];
            int offset = 0;
            foreach (var array in arrays)
            {
                Buffer.BlockCopy(array, 0, combined, offset, array.Length);
                offset += array.Length;
            }
            return combined;
        }
    }
}

/*
 * Computes a bitwise MSB-first CRC-16 over bytes and builds a framed hex string from it.
 * CalculateCrcFrame parses the hex text after its first byte and runs Compute with the XModem
 * settings. It returns those bytes, then the CRC (high byte first on a little-endian host), then a
 * closing 0x8A, as uppercase hex with no separators.
 */
using System;

namespace SYDENOR.Common.CommonDeviceHid.DataLink.HexUtils
{
    public static class Crc16
    {
        /// <summary>
        /// Polynomial 4129 is 0x1021, with a zero start value and a zero final XOR.
        /// </summary>
        public static readonly Crc16Settings XModem = new Crc16Settings(4129, 0, 0, false, false);
        /// <summary>
        /// 数据包中包含CRC，此方法用么计算数据包的各项检验和
        /// </summary>
        /// <param name="hexData"></param>
        /// <returns></returns>
        public static string CalculateCrcFrame(string hexData)
        {
            // Skipping two characters drops the first byte from both the CRC and the output; for
            // example, "AA0102" yields a frame that starts 01 02 and is five bytes long.
            var dataBytes = StringToByteArray(hexData.Substring(2)); // 去掉第一个字节
            ushort crc = Compute(dataBytes, XModem);

            // 构建完整数据包
            byte[] frame = new byte[dataBytes.Length + 3];
            Array.Copy(dataBytes, 0, frame, 0, dataBytes.Length);
            byte[] crcinv = BitConverter.GetBytes(crc);
            // GetBytes uses host byte order; on a little-endian host the reversal puts the high
            // CRC byte first.
            Array.Reverse(crcinv);

            Array.Copy(crcinv, 0, frame, dataBytes.Length, 2);
            frame[frame.Length - 1] = 0x8A;

            return BitConverter.ToString(frame).Replace("-", "");
        }

        public static ushort Compute(byte[] data, Crc16Settings settings)
        {
            ushort crc = settings.InitialValue;

            // An empty array skips the loop and returns InitialValue ^ XorOutput, which is 0 for
            // XModem.
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);

                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (ushort)((crc << 1) ^ settings.Polynomial);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }

            return (ushort)(crc ^ settings.XorOutput);
        }

        private static byte[] StringToByteArray(string hex)
        {
            int len = hex.Length;
            byte[] bytes = new byte[len / 2];
            // An odd-length string throws on the last two-character Substring, and non-hex
            // characters make Convert.ToByte throw FormatException.
            for (int i = 0; i < len; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
    public class Crc16Settings
    {
        public ushort Polynomial { get; }
        public ushort InitialValue { get; }
        public ushort XorOutput { get; }
        public bool ReflectInput { get; }
        public bool ReflectOutput { get; }

        public Crc16Settings(
            ushort polynomial,
            ushort initialValue,
            ushort xorOutput,
            bool reflectInput,
            bool reflectOutput)
        {
            Polynomial = polynomial;
            InitialValue = initialValue;
            XorOutput = xorOutput;
            ReflectInput = reflectInput;
            ReflectOutput = reflectOutput;
        }
    }
}

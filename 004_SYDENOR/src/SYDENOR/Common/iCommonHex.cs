using System;
using System.Text;

namespace SYDENOR.Common
{
    /// <summary>
    /// 十六进制字符串转换
    /// </summary>
    public static class iCommonHex
    {
        /// <summary>
        /// 字节数组转十六进制字符串（大写，无分隔符）
        /// </summary>
        public static string toHexStr(byte[] data)
        {
            return Convert.ToHexString(data);
        }

        /// <summary>
        /// 十六进制字符串转字节数组（忽略空格，空串得空数组）
        /// </summary>
        public static byte[] toBytesByHexStr(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return new byte[0];
            return Convert.FromHexString(hex.Replace(" ", ""));
        }

        /// <summary>
        /// 整数转十六进制字符串，左补0到指定位数
        /// </summary>
        public static string intToHex(int value, int digits)
        {
            return value.ToString("X" + digits);
        }

        /// <summary>
        /// 无符号整数转十六进制字符串，左补0到指定位数
        /// </summary>
        public static string ToHexString(uint value, int digits)
        {
            return value.ToString("X" + digits);
        }

        /// <summary>
        /// 高低字节互换：按字节（2个字符）倒序
        /// </summary>
        public static string toLB(string hex)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = hex.Length - 2; i >= 0; i -= 2)
                sb.Append(hex, i, 2);
            return sb.ToString();
        }

        /// <summary>
        /// 十六进制字符串转二进制字符串（每个十六进制位4位，高位在前）
        /// </summary>
        public static string hexToStr2(string hex)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in hex)
                sb.Append(Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0'));
            return sb.ToString();
        }

        /// <summary>
        /// 二进制字符串转整数
        /// </summary>
        public static int str2ToInt(string bits)
        {
            return Convert.ToInt32(bits, 2);
        }

        /// <summary>
        /// 十六进制字符串转整数（无符号）
        /// </summary>
        public static int hexToInt(string hex)
        {
            return Convert.ToInt32(hex, 16);
        }
    }
}

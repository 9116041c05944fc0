/*
 * Maps raw byte buffers onto objects by reflection. Each public property carrying a
 * HexFieldAttribute names a byte range, which Parse copies out, optionally reverses, and hands to
 * ParseField to convert according to the attribute's FieldType. String fields go through
 * HexStringExtractor, which splits the range into runs of printable ASCII separated by zero bytes.
 * No state is shared between calls, and a target type needs only a public parameterless
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SYDENOR.Common.CommonDeviceHid.DataLink.HexUtils
{
    public static class HexParser
    {
       /// <summary>
       /// Converts the text with iCommonHex.toBytesByHexStr, then decodes the resulting bytes
       /// exactly as the byte[] overload does.
       /// </summary>
       public static T Parse<T>(string hexString) where T : class, new()
        {
            byte[] bytes = iCommonHex.toBytesByHexStr(hexString);

            return Parse<T>(bytes);
        }

        /// <summary>
        /// Builds a fresh T and fills each attributed property on its own, so field ranges may
        /// overlap and a skipped field leaves only that property at its default.
        /// </summary>
        public static T Parse<T>(byte[] bytes) where T : class, new()
        {
            T obj = new T();
            Type type = typeof(T);

            foreach (PropertyInfo property in type.GetProperties())
            {
                // 获取属性自定义标记
                HexFieldAttribute attribute = property.GetCustomAttribute<HexFieldAttribute>();
                if (attribute == null) continue;

                // 安全检查
                if (attribute.StartIndex < 0 || attribute.Length <= 0 ||
                    attribute.StartIndex + attribute.Length > bytes.Length)
                    continue;

                // 提取字节数据
                byte[] fieldBytes = new byte[attribute.Length];
                // Reached only when StartIndex is non-negative, Length is positive and the range
                // fits. For example, StartIndex 2 with Length 4 on a 5-byte buffer gives 6 > 5, so
                // that property is skipped instead of being read past the end.
                Array.Copy(bytes, attribute.StartIndex, fieldBytes, 0, attribute.Length);

                
                // 字节顺序调整
                if (attribute.ReverseBytes)
                {
                    // BitConverter reads in the machine's byte order, so ReverseBytes lets a field
                    // stored in the opposite order, such as big-endian data on a little-endian
                    // host, decode to the intended value.
                    Array.Reverse(fieldBytes);
                }
                // 解析并设置属性值
                object value = ParseField(fieldBytes, attribute);
                
                // A null from ParseField, which means an unhandled FieldType, leaves the property
                // unchanged; so does a read-only property.
                if (value != null && property.CanWrite)
                {
                    try
                    {
                        property.SetValue(obj, value);
                    }
                    catch
                    {
                        // 类型转换失败时忽略
                    }
                }
            }

       
            return obj;
        }

      

        /// <summary>
        /// Numeric cases read from offset 0, so Length must be at least the type's size: 2 for
        /// Short and Crc16, 4 for Int, 8 for Long. Any extra bytes are ignored. The boxed result
        /// must match the property's type for SetValue to accept it.
        /// </summary>
        private static object ParseField(byte[] bytes, HexFieldAttribute attribute)
        {
            switch (attribute.Type)
            {
                case FieldType.Byte:
                    return bytes[0];

                case FieldType.Short:
                    return BitConverter.ToInt16(bytes, 0);

                case FieldType.Int:
                    return BitConverter.ToInt32(bytes, 0);

                case FieldType.Long:
                    return BitConverter.ToInt64(bytes, 0);

                case FieldType.String:
                    // Joins the printable runs with commas; for example, bytes 41 42 00 43 give
                    // "AB,C". A range with no printable byte gives an empty string.
                    List<string> res= HexStringExtractor.ExtractStrings(bytes);
                    return string.Join(",", res.ToArray());

                case FieldType.ByteArray:
                    return bytes;

                // Read as an unsigned 16-bit value, so the target property must be ushort.
                case FieldType.Crc16:
                    return BitConverter.ToUInt16(bytes, 0);

                default:
                    return null;
            }
        }

        private static void ValidateCrc(object obj, byte[] bytes)
        {
            Type type = obj.GetType();
            var crcValidProp = type.GetProperty("CrcValid");
            if (crcValidProp == null || crcValidProp.PropertyType != typeof(bool))
                return;

            var crcDataStartProp = type.GetProperty("CrcDataStart");
            var crcDataLengthProp = type.GetProperty("CrcDataLength");
            if (crcDataStartProp == null || crcDataLengthProp == null ||
                crcDataStartProp.PropertyType != typeof(int) ||
                crcDataLengthProp.PropertyType != typeof(int))
                return;

            int start = (int)crcDataStartProp.GetValue(obj);
            int length = (int)crcDataLengthProp.GetValue(obj);

            if (start < 0 || length <= 0 || start + length > bytes.Length)
                return;

            byte[] crcData = new byte[length];
            Array.Copy(bytes, start, crcData, 0, length);

            ushort calculatedCrc = CalculateCrc(crcData);
            var crcValueProp = type.GetProperty("CrcValue");
            ushort fileCrc = (crcValueProp != null && crcValueProp.PropertyType == typeof(ushort))
                ? (ushort)crcValueProp.GetValue(obj)
                : (ushort)0;

            crcValidProp.SetValue(obj, calculatedCrc == fileCrc);
        }




        /// <summary>
        /// 计算CRC16校验值
        /// </summary>
        /// <param name="data">要计算CRC的字节数组</param>
        /// <returns>16位CRC校验值</returns>
        private static ushort CalculateCrc(byte[] data)
        {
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
            return crc;
        }

        private static string ProcessUnicodeEscapes(string input)
        {
            return Regex.Replace(input, @"\\u([0-9A-Fa-f]{4})", match =>
            {
                int charCode = int.Parse(match.Groups[1].Value, NumberStyles.HexNumber);
                return char.ConvertFromUtf32(charCode);
            });
        }



    }
    public static class HexStringExtractor
    {
        /// <summary>
        /// 替换多个连续空格为一个空格
        /// </summary>
        public static string ReplaceMultipleSpaces(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // \s also matches tabs and line breaks, so any whitespace run becomes one space. Null
            // or empty input is returned unchanged.
            return System.Text.RegularExpressions.Regex.Replace(input, @"\s+", " ");
        }


        /// <summary>
        /// 从十六进制数据中提取ASCII字符串（自动判断结束）
        /// </summary>
        /// <param name="hexData">输入的十六进制数据字符串</param>
        /// <returns>提取到的字符串列表</returns>
        public static List<string> ExtractStrings(string hexData)
        {
            // 将十六进制字符串转换为字节数组
            byte[] bytes = HexToBytes(hexData);
            return ExtractStrings(bytes);
        }

        /// <summary>
        /// 从十六进制数据中提取ASCII字符串（自动判断结束）
        /// </summary>
        /// <param name="bytes">输入的十六进制数据</param>
        /// <returns>提取到的字符串列表</returns>
        public static List<string> ExtractStrings(byte[] bytes)
        {
            // Scans once, opening a run at a printable byte and closing it at the next zero byte
            // or at the buffer end. Non-printable bytes before a run are skipped, but non-zero
            // control bytes inside a run are kept; for example, 00 41 0A 42 00 yields the single
            // string "A\nB".
            List<string> result = new List<string>();
            int startIndex = 0;
            bool inString = false;

            // Iterating up to bytes.Length inclusive adds one extra pass that acts as an end
            // marker, so a run that reaches the last byte is still emitted.
            for (int i = 0; i <= bytes.Length; i++)
            {
                // 判断是否为结束点：空字节或数组结束
                bool isEnd = i == bytes.Length || bytes[i] == 0x00;

                // 遇到结束条件且正在处理字符串
                if (inString && isEnd)
                {
                    string text = Encoding.ASCII.GetString(bytes, startIndex, i - startIndex);
                    result.Add(text);
                    inString = false;
                }
                // 遇到可打印字符且未在处理字符串
                else if (!inString && i < bytes.Length && IsAsciiPrintable(bytes[i]))
                {
                    startIndex = i;
                    inString = true;
                }
            }

            return result;
        }

        /// <summary>
        /// 检查是否为可打印ASCII字符
        /// </summary>
        private static bool IsAsciiPrintable(byte b)
        {
            // 32-126是可打印ASCII范围
            return b >= 32 && b <= 126;
        }

        /// <summary>
        /// 将十六进制字符串转换为字节数组
        /// </summary>
        private static byte[] HexToBytes(string hex)
        {
            // Expects bare hex digits with no separators or prefix; for example, "4142" gives 41
            // 42. Odd length throws here, and a non-hex pair makes Convert.ToByte throw.
            if (hex.Length % 2 != 0)
                throw new ArgumentException("Hex string must have even length");

            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

    }
}

/*
 * Turns one hex dump from a device into a block of device statistics plus a list of fault-detail
 * groups, and can print that result to the console. Parse strips spaces, cuts the text at the
 * second occurrence of the header marker, reads the first piece as a fixed-layout statistics block
 * and splits the rest at each further marker into groups. Each group becomes a FaultDetail whose
 * fixed-size records are read in order through one byte index passed by ref to the Read helpers.
 * Missing markers, odd lengths, a wrong function code or short data raise FormatException or
 * IndexOutOfRangeException, so Parse returns a whole result or throws.
 */
using SYDENOR.Common;
using SYDENOR.Common.CommonDevice.EntityOut;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Layui.Core.Common.CommonDeviceHid.Processor
{
    /// <summary>
    /// 完整版：解析多个故障详情组
    /// </summary>
    public class AdvancedFaultParser
    {
        /// <summary>
        /// Searched as text in the space-stripped hex string; its ten characters are the five bytes
        /// that HeaderLength skips once a segment is turned into bytes.
        /// </summary>
        private const string HeaderMarker = "F5A45B0A00";
        private const int HeaderLength = 5;
        /// <summary>
        /// Two trailing bytes of each group are kept out of the record area, and
        /// ParseFirstSegment's length check also asks for two bytes past its fields.
        /// </summary>
        private const int CrcLength = 2;

        // 字节序枚举
        private enum Endianness
        {
            Big,    // 大端（MSB在前）
            Little  // 小端（LSB在前）
        }

        // 1. 完整解析入口方法
        public CompleteParseResult Parse(string rawHexData)
        {
            // Null, empty or whitespace-only input is rejected before any splitting; the exception
            // is ArgumentNullException even for non-null blank text.
            if (string.IsNullOrWhiteSpace(rawHexData))
                throw new ArgumentNullException(nameof(rawHexData), "原始数据不能为空");

            // 拆分原始数据为两部分
            var segments = SplitBaseDataSegments(rawHexData);
            if (segments.Count < 2)
                throw new FormatException("数据不足两部分，无法完成解析");

            // 解析第一部分（基础数据，一次）
            var deviceStatistics = ParseFirstSegment(segments[0]);

            // 解析第二部分（可能包含多个故障详情组）
            var faultDetails = ParseMultipleFaultDetails(segments[1]);

            // Both parts are parsed before the result is built, so a failure in either one leaves
            // no partial result.
            return new CompleteParseResult
            {
                DeviceStatistics = deviceStatistics,
                FaultDetails = faultDetails
            };
        }

        // 2. 数据拆分方法：提取第一部分和第二部分
        private List<string> SplitBaseDataSegments(string rawHexData)
        {
            // Only ordinary spaces are removed; tabs or line breaks stay in the text and later
            // make HexToBytes fail.
            string cleanHex = rawHexData.Replace(" ", string.Empty);
            var segments = new List<string>();

            // 1. 提取第一部分（第一个包头到第二个包头之前）
            int firstHeaderIndex = cleanHex.IndexOf(HeaderMarker, StringComparison.Ordinal);
            if (firstHeaderIndex == -1)
                throw new FormatException($"未找到第一个包头（{HeaderMarker}）");

            // The search for the second marker starts just past the first one, so the same marker
            // is not found twice.
            int secondHeaderIndex = cleanHex.IndexOf(HeaderMarker,
                firstHeaderIndex + HeaderMarker.Length, StringComparison.Ordinal);
            // The first segment is taken from the start of the string, not from firstHeaderIndex,
            // so any text before the first marker stays in it. For example, with markers at
            // characters 0 and 300, segment one is characters 0–299 and segment two is everything
            // from 300 on.
            if (secondHeaderIndex == -1)
                throw new FormatException($"未找到第二个包头（{HeaderMarker}），无法分割数据");

            // 第一部分：从开头到第二个包头前
            segments.Add(cleanHex.Substring(0, secondHeaderIndex));

            // 2. 第二部分：从第二个包头到末尾
            segments.Add(cleanHex.Substring(secondHeaderIndex));

            return segments;
        }

        // 循环解析第二部分中的所有故障详情组
        private List<FaultDetail> ParseMultipleFaultDetails(string secondPartHex)
        {
            var allDetails = new List<FaultDetail>();
            string currentHex = secondPartHex;

            // Numbers groups from 0; the value goes into the fault type lookup and the record ids,
            // and is then stored on the detail.
            int groupIndex = 0;
            // 循环查找并解析每个故障详情组（以包头为分隔）
            while (!string.IsNullOrEmpty(currentHex))
            {
                // 查找当前组的包头
                int headerIndex = currentHex.IndexOf(HeaderMarker, StringComparison.Ordinal);

                // 若找不到包头，结束解析
                if (headerIndex == -1)
                {
                    // Only reached if currentHex holds no marker at all; the second segment starts
                    // with one, and each remainder begins at the next marker, so each pass finds
                    // its marker at index 0.
                    break;
                }

                // 查找下一个包头（作为当前组的结束标记）
                int nextHeaderIndex = currentHex.IndexOf(HeaderMarker,
                    headerIndex + HeaderMarker.Length, StringComparison.Ordinal);

                string currentGroupHex;
                // With no later marker the rest of the text is the last group, and emptying
                // currentHex ends the while loop; otherwise the group stops right before the next
                // marker. Markers at 0, 120 and 260 give groups 0–119, 120–259 and 260 to the end.
                if (nextHeaderIndex == -1)
                {
                    // 最后一组：取剩余全部数据
                    currentGroupHex = currentHex;
                    currentHex = string.Empty; // 循环结束标记
                }
                else
                {
                    // 非最后一组：取到下一个包头前的数据
                    currentGroupHex = currentHex.Substring(0, nextHeaderIndex);
                    // 剩余数据（从下一个包头开始）继续解析
                    currentHex = currentHex.Substring(nextHeaderIndex);
                }

                // 解析当前故障详情组
                var groupDetail = ParseSingleFaultDetail(groupIndex, currentGroupHex);
                // Post-increment stores the current number and then advances it for the next
                // group, so the first group gets 0.
                groupDetail.GroupIndex = groupIndex++; // 记录组号（从0开始）
                allDetails.Add(groupDetail);
            }

            // A second part that yields no groups is treated as a format error rather than
            // returned as an empty list.
            if (allDetails.Count == 0)
            {
                throw new FormatException("第二部分数据中未找到任何有效的故障详情组");
            }

            return allDetails;
        }

        // 单一职责：解析单个故障详情组
        private FaultDetail ParseSingleFaultDetail(int groupIndex, string hexSegment)
        {
            // Each group is converted on its own, so byte positions count from that group's own
            // marker.
            byte[] data = HexToBytes(hexSegment);
            // Ten bytes cover the 5-byte header, the 2-byte function code, the 1-byte type code
            // and two trailing bytes; once those first reads are done, index sits at 8.
            int index = HeaderLength; // 跳过5字节包头（F5 A4 5B 0A 00）

            // 验证最小长度（至少包含功能码和故障类型码）
            if (data.Length < 10)
                throw new FormatException($"故障详情组数据长度不足，无法解析基础信息（长度：{data.Length}）");

            // 解析基础信息
            ushort functionCode = ReadUInt16(data, ref index, Endianness.Big);

            // Advances index past the type byte; the fault type itself is looked up by the group's
            // position on the next line.
            byte faultTypeCode = data[index++];
            var faultType = DeviceErrBlack.GetDeviceErr1(groupIndex);

            // TotalAvailableBytes is what lies between index 8 and the two trailing bytes: a
            // 50-byte group gives 50 - 8 - 2 = 40, and the 10-byte minimum gives 0.
            var detail = new FaultDetail
            {
                FaultType = faultType,
                TotalAvailableBytes = data.Length - index - CrcLength,

            };

            // 计算可解析的记录数
            int availableRecords = detail.TotalAvailableBytes >= 0
                ? detail.TotalAvailableBytes / detail.RecordSize
                : 0;

            // 处理记录数为0的情况：直接返回空的详情
            if (availableRecords <= 0)
            {
                // Too few bytes for even one record is not an error: a warning goes to the console
                // and the detail comes back with an empty record list.
                Console.WriteLine($"警告：故障详情组（类型：{faultType}）数据不足，无法解析任何故障记录（可用字节：{detail.TotalAvailableBytes}）");
                return detail; // 记录数为0时直接返回空的详情
            }

            // 遍历记录（从第一个记录开始循环）
            for (int recordIndex = 0; recordIndex < availableRecords; recordIndex++)
            {
                // 检查当前记录是否有足够字节（规避数组越界）
                if (index + detail.RecordSize > data.Length - CrcLength)
                {
                    // Stops before a record that would run into the two trailing bytes, keeping
                    // the records already added.
                    break; // 字节不足则停止解析
                }

                // Each record takes 20 bytes in the order read below: nine 2-byte values, then one
                // byte each for the two temperatures. Initializers run top to bottom, so
                // reordering them changes which bytes land where. The id is groupIndex * 1000 +
                // recordIndex; for example, group 2 record 7 gives 2007.
                var record = new DeviceFaultRecord
                {
                    Id = (uint)(groupIndex * 1000 + recordIndex),
                    FaultName = faultType.Name,
                    BusVoltageRaw = ReadUInt16(data, ref index, Endianness.Big),
                    BusCurrentRaw = ReadInt16(data, ref index, Endianness.Big),
                    ThrottlePulse = ReadUInt16(data, ref index, Endianness.Big),
                    FeedbackSpeed = ReadUInt16(data, ref index, Endianness.Big),
                    OutputThrottle = ReadUInt16(data, ref index, Endianness.Big),
                    IqGiven = ReadInt16(data, ref index, Endianness.Big),
                    IqFeedback = ReadInt16(data, ref index, Endianness.Big),
                    MaxPhaseCurrent = ReadUInt16(data, ref index, Endianness.Big),
                    StatusCode = ReadUInt16(data, ref index, Endianness.Big),
                    MosTemperature = data[index++],
                    CapTemperature = data[index++]
                };


                detail.Records.Add(record);
            }

            return detail;
        }

        // 解析第一部分：完全按照文档规范解析，增加长度校验
        private DeviceStats ParseFirstSegment(string hexSegment)
        {
            // The whole first segment is converted, and its fields are read from byte 5 on, just
            // past the marker.
            byte[] data = HexToBytes(hexSegment);
            int index = HeaderLength;// 跳过5字节包头（F5 A4 5B 0A 00）

            // The fields below take 142 bytes: 5 header, 2 function code, 1 id, 2 power-on count,
            // 4 run time, then 32 + 32 + 64 for the three 16-entry arrays. So 144 also requires
            // two bytes after them, and anything beyond that is ignored.
            if (data.Length < 144)
                throw new FormatException("第一部分数据长度不足，无法完整解析");

            // 解析功能码（2字节，大端模式）
            ushort functionCode = ReadUInt16(data, ref index, Endianness.Big);
            // Any other function code means this is not the statistics block, and parsing stops.
            if (functionCode != 0x0086) // 验证设备统计信息的功能码
                throw new FormatException($"第一部分功能码不正确，预期0x0086，实际0x{functionCode:X4}");

            // The one-byte id sits between the function code and the power-on count. Each Read
            // call in the initializer below then takes the bytes right after the previous one, so
            // the property order must follow the byte layout.
            byte id = data[index++];

            // 解析设备统计信息（按照文档顺序）
            return new DeviceStats
            {
                Id = id,
                PowerOnCount = ReadUInt16(data, ref index, Endianness.Big),       // 上电次数（2字节，大端）  
                TotalRunTimeSeconds = ReadUInt32(data, ref index, Endianness.Big),// 运行时间（4字节，大端）
                FaultCountArray = ReadUInt16Array(data, ref index, 16, Endianness.Big),         // 16个故障码计数（32字节，每个2字节大端）
                LastFaultPowerOnNumber = ReadUInt16Array(data, ref index, 16, Endianness.Big),  // 16个故障码上电次数（32字节,每个2字节大端）
                LastFaultTimeSeconds = ReadUInt32Array(data, ref index, 16, Endianness.Big)     // 16个故障码运行时间（64字节，每个4字节大端）
            };
        }

        // 3. 结果展示方法
        public void DisplayResult(CompleteParseResult result)
        {
            // 展示第一部分统计信息（一次）
            Console.WriteLine("=================== 设备统计信息（第一部分） ===================");
            // Statistics are printed only when present; the fault-detail section below runs either
            // way.
            if (result.DeviceStatistics != null)
            {
                var stats = result.DeviceStatistics;
                Console.WriteLine($"累计上电次数: {stats.PowerOnCount} 次");
                Console.WriteLine($"累计运行时间: {stats.TotalRunTime} (时:分:秒)");
                Console.WriteLine("\n各故障累计次数:");

                for (int i = 0; i < stats.FaultCountArray.Length; i++)
                {
                    // Only slots with a nonzero count are listed; slot i is named by
                    // DeviceErrBlack.GetDeviceErr(i) and paired with entry i of the two last-fault
                    // arrays.
                    if (stats.FaultCountArray[i] > 0)
                    {
                        var faultType = DeviceErrBlack.GetDeviceErr(i);
                        Console.WriteLine($"  故障类型 {faultType.Name}: {stats.FaultCountArray[i]} 次 " +
                                        $"(最后发生于第 {stats.LastFaultPowerOnNumber[i]} 次上电，" +
                                        $"时间: {stats.LastFaultTime[i]})");
                    }
                }
            }

            // 展示第二部分故障详情（多个）
            Console.WriteLine($"\n\n=================== 故障详情（第二部分，共 {result.FaultDetails.Count} 组） ===================");
            foreach (var detail in result.FaultDetails)
            {
                // GroupIndex is zero-based, so groups are shown numbered from 1.
                Console.WriteLine($"\n----- 故障详情组 {detail.GroupIndex + 1}："
                    + $"{detail.FaultType.Name} -----");
                Console.WriteLine($"故障类型: {detail.FaultType.Name}");
                Console.WriteLine($"数据信息: 总可用字节数={detail.TotalAvailableBytes}, " +
                                $"每条记录字节数={detail.RecordSize}, " +
                                $"解析记录数={detail.RecordCount}");

                // 展示记录
                if (detail.RecordCount > 0)
                {
                    // At most five records are printed; for example, 12 records show the first 5
                    // and a note that 7 more were not shown.
                    int displayCount = Math.Min(5, detail.RecordCount);
                    Console.WriteLine($"\n前{displayCount}条故障记录详情:");
                    Console.WriteLine("-------------------------------------------------------------------------------------------------");
                    Console.WriteLine("电压(V)  电流(A)  油门脉宽  反馈转速  输出油门  IQ给定  IQ反馈  最大相电流  状态码  MOS温度  电容温度");
                    Console.WriteLine("-------------------------------------------------------------------------------------------------");

                    for (int i = 0; i < displayCount; i++)
                    {
                        var record = detail.Records[i];
                        // StatusCode is printed as four hex digits; the bus values and
                        // temperatures are printed with one decimal.
                        Console.WriteLine($"{record.BusVoltage,8:F1} {record.BusCurrent,8:F1} " +
                                        $"{record.ThrottlePulse,8} {record.FeedbackSpeed,8} " +
                                        $"{record.OutputThrottle,8} {record.IqGiven,6} " +
                                        $"{record.IqFeedback,7} {record.MaxPhaseCurrent,10} " +
                                        $"{record.StatusCode,6:X4} {record.MosTemperature,8:F1} " +
                                        $"{record.CapTemperature,9:F1}");
                    }

                    if (detail.RecordCount > displayCount)
                    {
                        Console.WriteLine("-------------------------------------------------------------------------------------------------");
                        Console.WriteLine($"... 还有 {detail.RecordCount - displayCount} 条记录未显示 ...");
                    }
                }
                else
                {
                    Console.WriteLine("\n没有可解析的故障记录");
                }
            }
        }

        /// <summary>
        ///  截取数据  转为 整数结果列表  
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public List<int> GetTaps(string hex)
        {
            List<int> taps = new List<int>();
            for (int i = 0; i < hex.Length; i = i + 2)
            {
                // Cuts the text into two-character pieces from the left; an odd length leaves a
                // final one-character piece, so "ABC" gives "AB" and "C".
                int length = i + 2 > hex.Length ? hex.Length - i : 2;
                string str = hex.Substring(i, length);
                taps.Add(iCommon.ConvertToIntSafe(str));
            }
            // Only results greater than zero are kept, so pieces that convert to 0 or less are
            // dropped from the list.
            return taps.FindAll(t => t > 0);
        }
        // 主程序入口
        public static void Test()
        {
            // 示例原始数据（可替换为实际数据）
            string rawData = "F5 A4 5B 0A 00 86 00 00 51 00 A7 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 A9 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 1D 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 A9 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 1D 00 06 F4 00 00 00 21 CC 00 00 99 EF F1 02 53 4E 1F 06 F3 00 00 00 22 CC 00 00 9A EF F1 01 54 4E 1F 08 20 21 00 00 00 00 00 CC C8 EF F1 02 54 4E 1F 08 20 22 00 00 00 00 00 CC CA EF F1 01 52 4E 1F 07 00 00 00 00 10 00 CD 00 95 EF F1 02 52 4E 1F 07 00 00 00 00 10 00 CD 00 96 EF F1 01 53 4E 1F 06 F4 00 00 00 22 CD 00 00 9B EF F1 02 53 4E 1F 06 F3 00 00 00 22 CD 00 00 9B EF F1 01 54 4E 1F 08 21 22 00 00 00 00 00 CD CB EF F1 02 54 4E 1F 08 21 22 00 00 00 00 00 CD CC EF F1 01 52 4E 1F 07 00 00 00 00 10 00 CE 00 96 EF F1 02 52 4E 1F 07 00 00 00 00 10 00 CE 00 97 EF F1 01 53 4E 1F 06 F4 00 00 00 22 CE 00 00 9C EF F1 02 53 4E 1F 06 F3 00 00 00 22 CE 00 00 9C EF F1 01 54 4E 1F 08 20 22 00 00 00 00 00 CE CB EF F1 02 54 4E 1F 08 21 22 00 00 00 00 00 CE CD EF F1 01 52 4E 1F 07 00 00 00 00 10 00 CF 00 97 EF F1 02 52 4E 1F 07 00 00 00 00 10 00 CF 00 98 EF F1 01 53 4E 1F 06 F4 00 00 00 22 CF 00 00 9D EF F1 02 53 4E 1F 06 F3 00 00 00 22 CF 00 00 9D EF F1 01 54 4E 1F 08 20 22 00 00 00 00 00 CF CC EF F1 02 54 4E 1F 08 21 22 00 00 00 00 00 CF CE EF F1 01 52 4E 1F 07 00 00 00 00 10 00 D0 00 98 EF F1 02 52 4E 1F 07 00 00 00 00 10 00 D0 00 99 EF F1 01 53 4E 1F 06 F5 00 00 00 22 D0 00 00 9F EF F1 02 53 4E 1F 06 F4 00 00 00 22 D0 00 00 9F EF F1 01 54 4E 1F 08 20 22 00 00 00 00 00 D0 CD EF F1 02 54 4E 1F 08 21 22 00 00 00 00 00 D0 CF EF 05 A8 02 FD 8A F1 01 52 4E 1F 07 00 00 00 00 10 00 D1 00 99 EF F1 02 52 4E 1F 07 00 00 00 00 10 00 D1 00 9A EF F1 01 53 4E 1F 06 F4 00 00 00 22 D1 00 00 9F EF F1 02 53 4E 1F 06 F2 00 00 00 22 D1 00 00 9E EF F1 01 54 4E 1F 08 20 22 00 00 00 00 00 D1 CE EF F1 02 54 4E 1F 08 21 22 00 00 00 00 00 D1 D0 EF F1 01 52 4E 1F 07 00 00 00 00 10 00 D2 00 9A EF F1 02 52 4E 1F 07 00 00 00 00 10 00 D2 00 9B EF F1 01 53 4E 1F 06 F4 00 00 00 22 D2 00 00 A0 EF F1 02 53 4E 1F 06 F3 00 00 00 22 D2 00 00 A0 EF F1 01 54 4E 1F 08 20 22 00 00 00 00 00 D2 CF EF F1 02 54 4E 1F 08 21 22 00 00 00 00 00 D2 D1 EF F1 01 52 4E 1F 07 00 00 00 00 10 00 D3 00 9B EF F1 02 52 4E 1F 07 00 00 00 00 10 00 D3 00 9C EF F1 01 53 4E 1F 06 F4 00 00 00 22 D3 00 00 A1 EF F1 02 53 4E 1F 06 F3 00 00 00 22 D3 00 00 A1 EF F1 01 54 4E 1F 08 20 22 00 00 00 00 00 D3 D0 EF F1 02 54 4E 1F 08 21 22 00 00 00 00 00 D3 D2 EF 00 00 F5 A4 5B 0A 00 00 04 01 00 00 00 00 09 00 00 00 09 00 00 00 00 00 00 00 00 00 1F 20 F3 00 00 00 09 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 00 00 00 00 00 00 00 00 00 16 00 00 00 00 00 00 00 00 00 00 00 F4 00 00 00 16 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 20 F4 00 00 00 00 00 00 00 22 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 22 00 00 00 22 00 00 00 00 00 00 00 10 00 1F 20 F4 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 10 00 00 00 00 00 00 00 22 00 00 00 22 00 00 00 00 00 00 00 00 00 1F 20 F4 00 00 00 22 00 00 00 00 00 00 00 00 00 03 00 10 00 1F 00 00 00 00 00 00 00 00 00 22 00 00 00 00 00 00 00 00 00 00 00 F4 00 00 00 22 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 20 F4 00 00 00 00 00 00 00 22 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 22 00 00 00 22 00 00 00 00 00 00 00 10 00 1F 20 F4 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 10 00 00 00 00 00 00 00 22 00 00 00 22 00 00 00 00 00 00 00 00 00 1F 20 F4 00 00 00 22 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 00 00 00 00 00 00 00 00 00 22 00 00 00 00 00 00 00 00 00 00 00 F4 00 00 00 3B 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 20 F4 00 00 00 00 00 00 00 3B 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 3B 00 00 00 3B 00 00 00 00 00 00 00 10 00 1F 20 F4 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 10 00 00 00 00 00 00 00 3B 00 00 00 3B 00 00 00 00 00 00 00 00 00 1F 20 F4 00 00 00 48 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 00 00 00 00 00 00 00 00 00 48 00 00 00 00 00 00 00 00 00 00 00 F4 00 00 00 48 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 20 F4 00 00 00 00 00 00 00 48 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 48 00 00 00 48 00 00 00 00 00 00 00 10 00 1F 20 F4 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 10 00 00 00 00 00 00 00 48 00 00 00 48 00 00 00 00 00 00 00 00 00 1F 20 F4 00 00 00 54 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 00 00 00 00 00 00 00 00 00 54 00 00 00 00 00 00 00 00 00 00 00 F4 00 00 00 54 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 20 F4 00 00 00 00 00 00 00 61 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 61 00 00 00 61 00 00 00 00 00 00 00 10 00 1F 20 F4 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 10 00 00 00 00 00 00 00 61 00 00 00 61 00 00 00 00 00 00 00 00 00 1F 21 F4 00 00 00 61 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 00 00 00 00 00 00 00 00 00 61 00 00 00 00 00 00 00 00 00 00 00 F3 00 00 00 61 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 21 F4 00 00 00 00 00 00 00 61 00 00 00 00 00 01 00 00 00 00 00 00 00 00 00 61 00 00 00 61 00 00 00 00 00 00 00 10 00 1F 21 F4 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 10 00 00 00 00 00 00 00 00 00 00 00 61 00 00 00 00 00 00 00 00 00 1F 21 F4 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 00 00 00 00 00 00 00 00 00 61 00 00 00 00 00 00 00 00 00 00 00 F4 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 10 00 1F 21 F4 00 00 00 00 00 00 00 61 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 61 00 00 00 00 00 00 00 10 00 1F 21 F3 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 10 00 00 00 00 00 00 00 00 00 00 00 6D 00 00 00 00 00 00 00 00 00 1F 21 F4 00 00 00 00 00 00 00 00 00 00 00 00 00 03 00 10 00 1F 00 00 00 00 00 8D 00";
            var parser = new AdvancedFaultParser();

            // Parses and prints the sample; any exception is written out with its stack trace
            // instead of escaping.
            try
            {
                // 解析数据
                var result = parser.Parse(rawData);
                // 展示结果
                parser.DisplayResult(result);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"解析错误: {ex.Message}");
                Console.WriteLine(ex.StackTrace);
            }

            Console.WriteLine("\n解析完成，按任意键退出...");
            // Blocks until a key is pressed, so this needs an attached console.
            Console.ReadKey();
        }

        #region 字节序处理工具方法
        private ushort ReadUInt16(byte[] data, ref int index, Endianness endianness)
        {
            // index + 1 must be a valid position so that two bytes remain; index moves only after
            // the check passes, so a failed read leaves it unchanged.
            if (index + 1 >= data.Length)
                throw new IndexOutOfRangeException("读取UInt16时超出数据范围");

            byte[] buffer = new byte[2];
            Array.Copy(data, index, buffer, 0, 2);
            index += 2;

            // Little reverses the copied pair before BitConverter reads it; Big passes the bytes
            // in stream order.
            if (endianness == Endianness.Little)
                Array.Reverse(buffer);

            return BitConverter.ToUInt16(buffer, 0);
        }

        private short ReadInt16(byte[] data, ref int index, Endianness endianness)
        {
            // Same two-byte bounds rule as ReadUInt16, with the result returned as a signed value.
            if (index + 1 >= data.Length)
                throw new IndexOutOfRangeException("读取Int16时超出数据范围");

            byte[] buffer = new byte[2];
            Array.Copy(data, index, buffer, 0, 2);
            index += 2;

            if (endianness == Endianness.Little)
                Array.Reverse(buffer);

            return BitConverter.ToInt16(buffer, 0);
        }

        private uint ReadUInt32(byte[] data, ref int index, Endianness endianness)
        {
            // Needs four bytes from index, so index + 3 must be inside the array; with 144 bytes
            // the last valid start is 140.
            if (index + 3 >= data.Length)
                throw new IndexOutOfRangeException("读取UInt32时超出数据范围");

            byte[] buffer = new byte[4];
            Array.Copy(data, index, buffer, 0, 4);
            index += 4;

            if (endianness == Endianness.Little)
                Array.Reverse(buffer);

            return BitConverter.ToUInt32(buffer, 0);
        }

        private ushort[] ReadUInt16Array(byte[] data, ref int index, int count, Endianness endianness)
        {
            // Reads count values back to back through the shared index, so the array covers count
            // * 2 bytes and the caller's index ends right after them. A read past the end throws
            // partway, with index already moved by the earlier reads.
            var result = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = ReadUInt16(data, ref index, endianness);
            }
            return result;
        }

        private uint[] ReadUInt32Array(byte[] data, ref int index, int count, Endianness endianness)
        {
            // Works like ReadUInt16Array with 4-byte values, so 16 entries consume 64 bytes.
            var result = new uint[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = ReadUInt32(data, ref index, endianness);
            }
            return result;
        }
        #endregion

        #region 辅助方法
        private byte[] HexToBytes(string hex)
        {
            // An odd length would leave half a byte, so it is rejected before any conversion.
            if (hex.Length % 2 != 0)
                throw new FormatException("十六进制字符串长度必须为偶数");

            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < hex.Length; i += 2)
            {
                // Each character pair is parsed in base 16; a character that is not a hex digit
                // makes Convert.ToByte throw.
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }
        #endregion
    }
}

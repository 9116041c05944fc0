/*
 * Uploads two firmware images to a device through a send callback and reports progress through two
 * log callbacks. A caller sets the callbacks with SetCallback on the shared Instance and then
 * calls PerformFirmwareUpdate. That runs ExecuteUpgradeProcess, which sends the first image in
 * 16-byte packets and verifies it, then does the same for the second image. Every packet and
 * verify request is framed by BuildCommand, and its reply must start with one fixed five-byte
 * sequence, or the stage stops and the update returns false. The Prepare methods build the same
 * packet frames as lists without sending them, and the callback and image fields are shared by
 * every user of the singleton.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using SYDENOR.Common.CommonDeviceHid.DataLink.HexUtils;

namespace SYDENOR.Common.CommonDevice.Entity
{
    /// <summary>
    /// MDM3157设备固件升级工具类（企业级优化版）
    /// 遵循升级流程规范：固件分割 → 逐包发送 → 校验 → 版本更新
    /// 自动包含设备标识框架和校验逻辑，确保数据正确性
    /// </summary>
    public class FirmwareUpdaterDataLink : IDisposable
    {
        #region 全局变量定义（线程安全优化）

        /// <summary>
        /// Declared polynomial; the checksum in BuildCommand itself comes from
        /// CrcUtils.CalculateCrc.
        /// </summary>
        private const ushort CRC16_POLY = 0x1021;
        private const int DEFAULT_TIMEOUT = 1000; // 单次数据包响应超时（毫秒）
        private const int MAX_RETRIES = 3; // 单次数据包最大重试次数
        /// <summary>
        /// Each packet carries at most this many firmware bytes; a 40-byte image gives
        /// Ceiling(40/16) = 3 packets of 16, 16 and 8 bytes.
        /// </summary>
        private const int PACKET_SIZE = 16; // 数据包大小（16字节）

        /// <summary>
        /// Hold the images last passed to PerformFirmwareUpdate; each call overwrites them for
        /// every user of the singleton.
        /// </summary>
        private byte[] _firmwareData1;
        private byte[] _firmwareData2;
        /// <summary>
        /// Set by SetCallback: _logAction takes a plain message, _logActionStep takes a step label,
        /// a stage code and a percentage, and _sendHex sends a framed command and returns the reply
        /// as a hex string.
        /// </summary>
        private Action<string> _logAction;
        private Action<string, int, int> _logActionStep;
        private Func<CommandResult, string> _sendHex;

        #endregion 全局变量定义（线程安全优化）

        #region 单例实现

        /// <summary>
        /// Lazy in its default mode builds one instance on the first access to Instance, even with
        /// concurrent first callers, so all callers share the callbacks and image fields.
        /// </summary>
        private static readonly Lazy<FirmwareUpdaterDataLink> _instance =
            new Lazy<FirmwareUpdaterDataLink>(() => new FirmwareUpdaterDataLink());

        /// <summary>
        /// 升级工具单例实例
        /// </summary>
        public static FirmwareUpdaterDataLink Instance => _instance.Value;

        /// <summary>
        /// 设置回调函数，让Helper类能够与实际的升级工具交互
        /// </summary>
        /// <param name="logAction">日志记录回调函数</param>
        /// <param name="logActionStep">日志步骤记录回调函数</param>
        /// <param name="sendComnd">发送命令回调函数</param>
        public void SetCallback(Action<string> logAction, Action<string, int, int> logActionStep, Func<CommandResult, string> sendComnd)
        {
            // Call this before PerformFirmwareUpdate, because the send and verify steps invoke
            // _sendHex and most log callbacks without a null check. A later call replaces the
            // callbacks for every user of the singleton.
            _logAction = logAction;
            _logActionStep = logActionStep;
            _sendHex = sendComnd;
        }

        /// <summary>
        /// 执行固件升级操作
        /// </summary>
        /// <param name="firmwareData1">第一个固件数据</param>
        /// <param name="firmwareData2">第二个固件数据</param>
        /// <returns>升级是否成功</returns>
        public bool PerformFirmwareUpdate(byte[] firmwareData1, byte[] firmwareData2)
        {
            // Any exception from the upgrade, such as reading Length on a null image, is logged
            // with its message and turned into a false result instead of propagating.
            try
            {
                _firmwareData1 = firmwareData1;
                _firmwareData2 = firmwareData2;

                return ExecuteUpgradeProcess(_firmwareData1, _firmwareData2);
            }
            catch (Exception ex)
            {
                _logAction.Invoke($"升级过程中发生异常: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 构建发送数据
        /// </summary>
        /// <param name="name">消息名称</param>
        /// <param name="reportId">报告ID</param>
        /// <param name="cmdData">命令数据</param>
        /// <returns>构建好的命令结果</returns>
        private CommandResult BuildCommand(string name, byte reportId, byte[] cmdData)
        {
            // Frame layout is the report ID, 0xA8, the payload, the CRC low byte, the CRC high
            // byte, then 0x8A; a 2-byte payload therefore gives a 7-byte frame.
            var data = new List<byte> { reportId, 0xA8 };
            data.AddRange(cmdData);
            // Skip(1) leaves the report ID out of the checksum, so the CRC covers 0xA8 and the
            // payload only.
            var (high, low) = CrcUtils.CalculateCrc(data.Skip(1).ToArray());
            data.Add(low);
            data.Add(high);
            data.Add(0x8A);
            // The frame travels as a hex string from iCommonHex.toHexStr; the remaining
            // CommandResult arguments are the same for every command.
            return new CommandResult(name, iCommonHex.toHexStr(data.ToArray()), "", "", 200);
        }

        #endregion 单例实现

        #region 升级流程核心实现

        /// <summary>
        /// 执行固件升级核心流程
        /// </summary>
        /// <param name="firmwareData1">第一个固件二进制数据</param>
        /// <param name="firmwareData2">第二个固件二进制数据</param>
        /// <returns>升级是否成功</returns>
        private bool ExecuteUpgradeProcess(byte[] firmwareData1, byte[] firmwareData2)
        {
            // Stage code 1 with 0% marks the start. Failures below report stage code 4 with -1,
            // and the final success reports code 3 with 100.
            _logActionStep?.Invoke("升级写入中", 1, 0);

            // 计算总数据包数量（使用Math.Ceiling避免浮点误差）
            int totalPackets = (int)Math.Ceiling(firmwareData1.Length / (double)PACKET_SIZE);
            // totalPackets is the first image's packet count, later passed to SendFirmwareData2 as
            // its progress offset. totalBagNum adds the second image's count so that progress runs
            // across both stages; 1000 and 2000 bytes give 63 + 125 = 188.
            int totalBagNum = (int)Math.Ceiling(firmwareData1.Length / (double)PACKET_SIZE) +
                (int)Math.Ceiling(firmwareData2.Length / (double)PACKET_SIZE);    //总通信数
            // 步骤6：发送第一个固件数据包
            int writtenPackets = SendFirmwareData1(firmwareData1, totalBagNum);
            // A negative count means a packet reply did not match, and the second image is then
            // not attempted. The verify step that follows receives one more than the packets
            // written, for example 64 after 63 packets.
            if (writtenPackets < 0)
            {
                _logActionStep.Invoke("通讯程序写入失败", 4, -1);
                return false;
            }

            // 步骤7：校验第一个固件数据
            if (!VerifyFirmware1(writtenPackets + 1))
            {
                _logActionStep.Invoke("通讯程序校验失败", 4, -1);
                return false;
            }

            Thread.Sleep(100);

            // 步骤8：发送第二个固件数据包
            int writtenPackets2 = SendFirmwareData2(firmwareData2, totalPackets, totalBagNum);
            // SendFirmwareData2 gets the first image's packet count, so its progress continues
            // from where the first stage stopped, for example 33% after 63 of 188 packets.
            if (writtenPackets2 < 0)
            {
                _logActionStep.Invoke("主程序写入失败", 4, -1);
                return false;
            }

            // 步骤9：校验第二个固件数据
            if (!VerifyFirmware2(writtenPackets2 + 1))
            {
                _logActionStep.Invoke("主程序校验失败", 4, -1);
                return false;
            }

            Thread.Sleep(100);

            // 步骤11：升级完成
            _logAction.Invoke("升级完成");
            // Reached only after both images passed their verify step.
            _logActionStep?.Invoke("升级完成", 3, 100);
            return true;
        }

        /// <summary>
        /// 准备固件数据包并构建命令列表（优化版）
        /// </summary>
        /// <param name="firmwareData">固件二进制数据</param>
        /// <returns>包含命令结果和索引的列表</returns>
        public List<(CommandResult commatd, int index)> PrepareFirmwareData1Packets(byte[] firmwareData)
        {
            // 边界检查：空数据直接返回
            if (firmwareData == null || firmwareData.Length == 0)
                return new List<(CommandResult commatd, int index)>();

            // 计算总数据包数量
            int totalPackets = (int)Math.Ceiling(firmwareData.Length / (double)PACKET_SIZE);

            // 预分配列表容量（关键优化：避免扩容拷贝）
            var commands = new List<(CommandResult commatd, int index)>(totalPackets);

            // 使用ReadOnlySpan提升切片性能（无内存复制）
            ReadOnlySpan<byte> dataSpan = firmwareData.AsSpan();

            // 逐包处理
            for (int i = 0; i < totalPackets; i++)
            {
                // 计算当前包参数
                int dataOffset = i * PACKET_SIZE;
                // The last packet takes whatever is left; a 40-byte image gives offset 32 and 8
                // bytes at i = 2.
                int remainingBytes = firmwareData.Length - dataOffset;
                int currentPacketSize = Math.Min(PACKET_SIZE, remainingBytes);

                // Packet body is 0x0C, PACKET_SIZE, the encoded index, then the data slice. The
                // second byte stays PACKET_SIZE even for a shorter final slice.
                var packetData = new List<byte>();

                // 添加包头和索引
                packetData.AddRange([0x0C, (byte)PACKET_SIZE]);
                // The index goes through intToHex with width 4, then toLB, then back to bytes; the
                // verify requests encode their count the same way.
                packetData.AddRange(iCommonHex.toBytesByHexStr(iCommonHex.toLB(iCommonHex.intToHex(i, 4))));

                // 复制当前包的数据片段
                var currentPacket = dataSpan.Slice(dataOffset, currentPacketSize).ToArray();
                packetData.AddRange(currentPacket);

                // 构建并添加命令
                var commad = BuildCommand($"1发送固件数据【{i}】", 0x04, packetData.ToArray());
                // Each command is paired with its zero-based index; nothing is sent here.
                commands.Add((commad, i));
            }

            // Null or empty input gives an empty list; otherwise the list holds one entry per
            // packet, in index order.
            return commands;
        }
        /// <summary>
        /// 发送第一个固件数据包
        /// </summary>
        /// <param name="firmwareData"></param>
        /// <param name="totalBagNum"></param>
        /// <returns></returns>
        private int SendFirmwareData1(byte[] firmwareData, int totalBagNum)
        {
            // 执行命令并验证响应
            int totalPackets = (int)Math.Ceiling(firmwareData.Length / (double)PACKET_SIZE);
            // successCount grows only on matched replies, and the loop returns -1 at the first
            // mismatch, so a non-negative result always equals totalPackets. An empty image skips
            // the loop and returns 0.
            int successCount = 0;
            // Starts at 0, so the first packet whose progress reaches 1% is logged.
            int lastLoggedProgress = 0; // 记录上次记录日志的进度

            for (int i = 0; i < totalPackets; i++)
            {
                // 计算当前数据包的参数
                int dataOffset = i * PACKET_SIZE;
                int remainingBytes = firmwareData.Length - dataOffset;
                int currentPacketSize = Math.Min(PACKET_SIZE, remainingBytes);

                // 构建数据包内容
                byte[] packetData = new byte[currentPacketSize];
                // The body built from this slice matches what PrepareFirmwareData1Packets builds
                // for the same index.
                Array.Copy(firmwareData, dataOffset, packetData, 0, currentPacketSize);

                // 构建并发送数据包命令
                var dataCommand = new List<byte> { 0x0C, (byte)PACKET_SIZE };
                dataCommand.AddRange(iCommonHex.toBytesByHexStr(iCommonHex.toLB(iCommonHex.intToHex(i, 4))));
                dataCommand.AddRange(packetData);
                var commad = BuildCommand($"1发送固件数据【{i}】", 0x04, dataCommand.ToArray());

                // Blocks on the send callback for each packet; a single reply that fails the check
                // below ends the stage.
                string Result = _sendHex(commad);

                // 转换响应格式用于验证
                byte[] respBytes = iCommonHex.toBytesByHexStr(Result);

                // 检查响应是否匹配预期（简单验证响应前5个字节）
                if (respBytes.Length > 5 &&
                    respBytes.Take(5).SequenceEqual(new byte[] { 0x05, 0xA8, 0x02, 0xFD, 0x8A }))
                {
                    successCount++;
                    // Progress is measured against both images together. With 188 packets in
                    // total, i = 0 gives (1/188)*100 = 0.53, cast to 0, and the last packet of a
                    // 63-packet first image gives 33.
                    var progress = (int)(((i + 1.0) / totalBagNum) * 100);
                    // 只有当进度增加1个百分点或者是最后一个包时才记录日志
                    if (progress > lastLoggedProgress || i == totalPackets - 1)
                    {
                        // Logging only when the integer percentage rises gives at most one message
                        // per percent; the final packet is always logged.
                        lastLoggedProgress = progress;
                        _logAction.Invoke($"1发送固件数据【{i}】 --- {progress}% ({i + 1}/{totalPackets}, 包号: {i})");
                        _logActionStep.Invoke("通讯程序写入中", 2, progress);
                    }
                }
                else
                {
                    // On a failed reply, the failing packet's progress is reported before
                    // returning -1.
                    var progress = (int)(((i + 1.0) / totalBagNum) * 100);
                    _logActionStep.Invoke("通讯程序写入失败", 2, progress);
                    return -1;
                }
            }
            _logAction.Invoke($"6发送固件数据完成");
            return successCount;
        }
        /// <summary>
        /// 校验固件数据
        /// </summary>
        /// <param name="packetCount">已发送的数据包数量</param>
        /// <returns>校验是否成功</returns>
        private bool VerifyFirmware1(int packetCount)
        {
            // Request payload is 0x0C, 0x00, then packetCount encoded like a packet index, sent
            // with report ID 0x02 instead of 0x04.
            var data = new List<byte> { 0x0C, 0x00 };
            data.AddRange(iCommonHex.toBytesByHexStr(iCommonHex.toLB(iCommonHex.intToHex(packetCount, 4))));
            var commad = BuildCommand("2验证固件数据", 0x02, data.ToArray());
            // The reply must be longer than five bytes, and its first five bytes must match the
            // sequence used for packet replies; anything else reports stage 2 at 0% and returns
            // false.
            string Result = _sendHex(commad);
            // 转换响应格式用于验证
            byte[] respBytes = iCommonHex.toBytesByHexStr(Result);
            // 验证响应（简单验证前5个字节）
            if (respBytes.Length > 5 && respBytes.Take(5).SequenceEqual(new byte[] { 0x05, 0xA8, 0x02, 0xFD, 0x8A }))
            {
                return true;
            }
            else
            {
                _logActionStep.Invoke("通讯程序校验失败", 2, 0);
                return false;
            }
        }

        #endregion 升级流程核心实现
        #region 固件数据发送与处理（高性能重构）
        /// <summary>
        /// 准备固件数据包并构建命令列表（优化版）
        /// 核心优化：
        /// 1. 使用Span提升切片性能
        /// 2. 预分配容量（避免List扩容）
        /// </summary>
        /// <param name="firmwareData">固件二进制数据</param>
        /// <returns>包含命令结果和索引的列表</returns>
        public List<(CommandResult commatd, int index)> PrepareFirmwareData2Packets(byte[] firmwareData)
        {
            // 边界检查：空数据直接返回
            if (firmwareData == null || firmwareData.Length == 0)
                return new List<(CommandResult commatd, int index)>();

            // 计算总数据包数量
            int totalPackets = (int)Math.Ceiling(firmwareData.Length / (double)PACKET_SIZE);

            // 预分配列表容量（关键优化：避免扩容拷贝）
            var commands = new List<(CommandResult commatd, int index)>(totalPackets);

            // 使用ReadOnlySpan提升切片性能（无内存复制）
            ReadOnlySpan<byte> dataSpan = firmwareData.AsSpan();

            // 逐包处理
            for (int i = 0; i < totalPackets; i++)
            {
                // 计算当前包参数
                int dataOffset = i * PACKET_SIZE;
                int remainingBytes = firmwareData.Length - dataOffset;
                int currentPacketSize = Math.Min(PACKET_SIZE, remainingBytes);

                // Same layout as the first image, except that the first body byte is 0x04 and the
                // command name is prefixed with 3.
                var packetData = new List<byte>();

                // 添加包头和索引
                packetData.AddRange([0x04, (byte)PACKET_SIZE]);
                packetData.AddRange(iCommonHex.toBytesByHexStr(iCommonHex.toLB(iCommonHex.intToHex(i, 4))));

                // 复制当前包的数据片段
                var currentPacket = dataSpan.Slice(dataOffset, currentPacketSize).ToArray();
                packetData.AddRange(currentPacket);

                // 构建并添加命令
                var commad = BuildCommand($"3发送固件数据【{i}】", 0x04, packetData.ToArray());
                // Indexes restart at 0 for the second image.
                commands.Add((commad, i));
            }

            return commands;
        }

        /// <summary>
        /// 批量生成命令数据包
        /// 核心优化：
        /// 1. 使用预先确定的头部模板
        /// 2. 按包大小预分配单包缓冲区
        /// </summary>
        /// <param name="firmwareData">固件数据</param>
        /// <param name="isData1">是否为第一个固件（0x0C前缀，否则0x04前缀）</param>
        /// <returns>命令列表</returns>
        public List<CommandResult> PrepareFirmwareDataPacketsOptimized(byte[] firmwareData, bool isData1 = true)
        {
            // Builds the same frames as the two Prepare methods above, choosing the first body
            // byte and the name prefix from isData1, but returns the commands without their
            // indexes.
            if (firmwareData == null || firmwareData.Length == 0)
                return new List<CommandResult>();

            int totalPackets = (int)Math.Ceiling(firmwareData.Length / (double)PACKET_SIZE);
            var commands = new List<CommandResult>(totalPackets);

            // 预构建头部模板
            byte[] headerTemplate = isData1 ? new byte[] { 0x0C, (byte)PACKET_SIZE } : new byte[] { 0x04, (byte)PACKET_SIZE };
            // Prefix plus index plus the closing bracket reproduces the command names used when
            // sending, so these commands are named the same way as the sent ones.
            string cmdPrefix = isData1 ? "1发送固件数据【" : "3发送固件数据【";

            // 预分配单包缓冲区（大小 = 包头+索引+数据）
            const int PACKET_HEADER_LEN = 6;

            ReadOnlySpan<byte> dataSpan = firmwareData.AsSpan();

            for (int i = 0; i < totalPackets; i++)
            {
                int dataOffset = i * PACKET_SIZE;
                int remainingBytes = firmwareData.Length - dataOffset;
                int currentDataSize = Math.Min(PACKET_SIZE, remainingBytes);

                var indexBytes = iCommonHex.toBytesByHexStr(iCommonHex.toLB(iCommonHex.intToHex(i, 4)));
                // Capacity is PACKET_HEADER_LEN plus the length of this slice.
                var packetData = new List<byte>(PACKET_HEADER_LEN + currentDataSize);

                // 添加头部模板
                packetData.AddRange(headerTemplate);

                // 添加索引
                packetData.AddRange(indexBytes);

                // 添加数据片段
                packetData.AddRange(dataSpan.Slice(dataOffset, currentDataSize).ToArray());

                // 构建命令
                var commad = BuildCommand($"{cmdPrefix}{i}】", 0x04, packetData.ToArray());
                commands.Add(commad);
            }

            return commands;
        }
        /// <summary>
        /// 发送第二个固件数据包（优化日志和校验）
        /// </summary>
        /// <param name="firmwareData">第二个固件二进制数据</param>
        /// <param name="BootBagNum">第一个固件的数据包数量</param>
        /// <param name="totalBagNum">总数据包数量</param>
        /// <returns>成功写入的数据包数量，-1表示失败</returns>
        private int SendFirmwareData2(byte[] firmwareData, int BootBagNum, int totalBagNum)
        {
            int totalPackets = (int)Math.Ceiling(firmwareData.Length / (double)PACKET_SIZE);
            int successCount = 0;
            // Starts at the percentage the first stage ended on, for example (63/188)*100 = 33, so
            // a second-stage packet is logged only once progress passes that value.
            int lastLoggedProgress = (int)((double)BootBagNum / totalBagNum * 100); // 记录上次记录日志的进度

            for (int i = 0; i < totalPackets; i++)
            {
                int dataOffset = i * PACKET_SIZE;
                int remainingBytes = firmwareData.Length - dataOffset;
                int currentPacketSize = Math.Min(PACKET_SIZE, remainingBytes);

                byte[] packetData = new byte[currentPacketSize];
                Array.Copy(firmwareData, dataOffset, packetData, 0, currentPacketSize);

                var dataCommand = new List<byte> { 0x04, (byte)PACKET_SIZE };
                dataCommand.AddRange(iCommonHex.toBytesByHexStr(iCommonHex.toLB(iCommonHex.intToHex(i, 4))));
                dataCommand.AddRange(packetData);

                var commad = BuildCommand($"3发送固件数据【{i}】", 0x04, dataCommand.ToArray());
                string Result = _sendHex(commad);

                byte[] respBytes = iCommonHex.toBytesByHexStr(Result);
                // This check accepts a reply of exactly five bytes.
                if (respBytes.Length >= 5 &&
                    respBytes.Take(5).SequenceEqual(new byte[] { 0x05, 0xA8, 0x02, 0xFD, 0x8A }))
                {
                    // As in the first stage, a non-negative return always equals this image's
                    // packet count.
                    successCount++;
                    // BootBagNum offsets the count. With 63 first-image packets and 188 in total,
                    // i = 0 gives (64/188)*100 = 34, and the last packet of a 125-packet image
                    // gives 100.
                    var progress = (int)((double)(i + 1 + BootBagNum) / totalBagNum * 100);
                    // 只有当进度增加1个百分点或者是最后一个包时才记录日志
                    if (progress > lastLoggedProgress || i == totalPackets - 1)
                    {
                        lastLoggedProgress = progress;
                        _logAction.Invoke($"6发送固件数据【{i}】 --- {progress}% ({i + 1}/{totalPackets}, 包号: {i})");
                        _logActionStep.Invoke("主程序写入中", 2, progress);
                    }
                }
                else
                {
                    var progress = (int)((double)(i + 1 + BootBagNum) / totalBagNum * 100);
                    // Failure reports stage code 2, the same code used while writing, with the
                    // failing packet's progress.
                    _logActionStep.Invoke("主程序写入失败", 2, progress);
                    return -1;
                }
            }
            _logAction.Invoke("6发送固件数据完成");
            return successCount;
        }

        /// <summary>
        /// 校验第二个固件数据
        /// </summary>
        /// <param name="packetCount">已发送的数据包数量</param>
        /// <returns>校验是否成功</returns>
        private bool VerifyFirmware2(int packetCount)
        {
            // Same request as VerifyFirmware1, except for the first payload byte 0x04 and the
            // message name.
            var data = new List<byte> { 0x04, 0x00 };
            data.AddRange(iCommonHex.toBytesByHexStr(iCommonHex.toLB(iCommonHex.intToHex(packetCount, 4))));
            var commad = BuildCommand("4验证固件数据", 0x02, data.ToArray());
            string Result = _sendHex(commad);
            byte[] respBytes = iCommonHex.toBytesByHexStr(Result);

            if (respBytes.Length > 5 && respBytes.Take(5).SequenceEqual(new byte[] { 0x05, 0xA8, 0x02, 0xFD, 0x8A }))
            {
                return true;
            }
            else
            {
                // Reports stage 2 at 0% before returning false; ExecuteUpgradeProcess then reports
                // its own stage-4 failure.
                _logActionStep.Invoke("主程序校验失败", 2, 0);
                return false;
            }
        }

        #endregion 固件数据发送与处理（高性能重构）

        #region 资源释放

        /// <summary>
        /// Guards Dispose(bool), so only the first call sets anything and later calls do nothing.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Follows the standard dispose pattern: finalization is suppressed once Dispose(true)
            // has run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                }
                _disposed = true;
            }
        }

        #endregion 资源释放
    }
}

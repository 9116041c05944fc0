/*
 * Reassembles 16-byte frames from a stream of hex text into packets of three messages.
 * DeviceDataPacketProcessor appends incoming chunks to a shared buffer and cuts out 32-character
 * frames that start with "F1" and end with "EF". It files each frame under the two characters
 * after that start, used as its sequence id. A DeviceDataPacket keeps one frame for each of three
 * type codes read from characters 4–7. Once all three are present, the packet moves from the
 * pending table to a concurrent queue that callers drain with TryGetCompletePacket; pending
 * packets older than five seconds are dropped after each chunk.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Layui.Core.Common.CommonDeviceHid.Processor
{
    /// <summary>
    /// 设备数据包
    /// </summary>
    public class DeviceDataPacket
    {
        public string SequenceId { get; }
        public DateTime CreateTime { get; }

        public string Message524E { get; private set; }
        public string Message534E { get; private set; }
        public string Message544E { get; private set; }

        /// <summary>
        /// Leaves SequenceId null and CreateTime at DateTime.MinValue.
        /// </summary>
        public DeviceDataPacket()
        {

        }
        public DeviceDataPacket(string sequenceId)
        {
            SequenceId = sequenceId;
            // Creation time, not the time of the latest message, drives the five-second expiry in
            // the processor.
            CreateTime = DateTime.Now;
        }

        public bool AddMessage(string rawMessage)
        {
            // At least 8 characters are needed so the type code at characters 4–7 can be cut out.
            if (string.IsNullOrEmpty(rawMessage) || rawMessage.Length < 8)
                return false;

            string type = rawMessage.Substring(4, 4);

            // A type already stored fails its when clause and falls to default, so a duplicate
            // returns false and the first copy is kept; an unknown type also returns false.
            switch (type)
            {
                case "524E" when Message524E == null:
                    Message524E = rawMessage;
                    break;
                case "534E" when Message534E == null:
                    Message534E = rawMessage;
                    break;
                case "544E" when Message544E == null:
                    Message544E = rawMessage;
                    break;
                default:
                    return false;
            }

            // For an accepted message, the result tells whether this one completed the set.
            return IsComplete;
        }

        public bool IsComplete => Message524E != null && Message534E != null && Message544E != null;
    }

    /// <summary>
    ///  设备数据包
    /// </summary>
    public class DeviceDataPacketProcessor
    {
        /// <summary>
        /// Keyed by sequence id; changed only while ProcessHexData holds _bufferLock.
        /// </summary>
        private readonly Dictionary<string, DeviceDataPacket> _pendingPackets = new Dictionary<string, DeviceDataPacket>();
        /// <summary>
        /// A concurrent queue, so TryGetCompletePacket can dequeue without taking _bufferLock.
        /// </summary>
        private readonly ConcurrentQueue<DeviceDataPacket> _completePackets = new ConcurrentQueue<DeviceDataPacket>();
        private readonly StringBuilder _buffer = new StringBuilder();
        private readonly TimeSpan _packetTimeout = TimeSpan.FromSeconds(5);
        private readonly object _bufferLock = new object();

        public void ProcessHexData(string hexData)
        {
            if (string.IsNullOrEmpty(hexData)) return;

            lock (_bufferLock)
            {
                // Appending, parsing and expiring share one lock so chunks from concurrent callers
                // are not interleaved in the buffer and the pending table is never enumerated while
                // another caller changes it.
                _buffer.Append(hexData);
                ProcessBuffer();
                CleanupExpiredPackets();
            }
        }

        private void ProcessBuffer()
        {
            // The inner locks re-enter _bufferLock, which ProcessHexData already holds; C# locks
            // are reentrant on the same thread, so they do not block.
            while (true)
            {
                string bufferStr;
                lock (_bufferLock)
                {
                    bufferStr = _buffer.ToString();
                    // Under 32 characters nothing can hold a whole frame, so the loop waits for
                    // more data; the no-marker cleanup below is also skipped until then.
                    if (bufferStr.Length < 32) return;
                }

                int start = bufferStr.IndexOf("F1");
                if (start < 0)
                {
                    lock (_bufferLock)
                    {
                        // With no start marker anywhere, all is dropped but a trailing "F",
                        // which may begin a marker whose "1" comes in the next chunk.
                        _buffer.Remove(0, bufferStr.EndsWith("F") ? bufferStr.Length - 1 : bufferStr.Length);
                    }
                    return;
                }

                if (start > 0)
                {
                    lock (_bufferLock)
                    {
                        // Drops everything before the marker and rescans from the new start.
                        _buffer.Remove(0, start);
                    }
                    continue;
                }

                if (bufferStr.Length < 32) return;

                string rawMessage = bufferStr.Substring(0, 32);
                // A 32-character window ending with "EF" counts as a frame. Otherwise only one
                // character is dropped, so a frame starting a few characters later is still found.
                if (rawMessage.EndsWith("EF"))
                {
                    ProcessValidMessage(rawMessage);
                    lock (_bufferLock)
                    {
                        _buffer.Remove(0, 32);
                    }
                }
                else
                {
                    lock (_bufferLock)
                    {
                        _buffer.Remove(0, 1);
                    }
                }
            }
        }

        private void ProcessValidMessage(string rawMessage)
        {
            try
            {
                // Characters 2–3, the byte right after the start marker, name the packet this
                // frame belongs to.
                string sequenceId = rawMessage.Substring(2, 2);

                if (!_pendingPackets.TryGetValue(sequenceId, out var packet))
                {
                    // A new sequence id opens a pending packet whose five-second timer starts now.
                    packet = new DeviceDataPacket(sequenceId);
                    _pendingPackets[sequenceId] = packet;
                }

                bool packetComplete = packet.AddMessage(rawMessage);

                if (packetComplete && packet.IsComplete)
                {
                    _completePackets.Enqueue(packet);
                    // Removing the entry lets the same sequence id start a fresh packet later.
                    _pendingPackets.Remove(sequenceId);
                }
            }
            catch
            {
            }
        }

        private void CleanupExpiredPackets()
        {
            var cutoff = DateTime.Now - _packetTimeout;
            // Keys are copied to a list first, since removing from a Dictionary while enumerating
            // it throws.
            var expiredKeys = _pendingPackets
                .Where(p => p.Value.CreateTime < cutoff)
                .Select(p => p.Key)
                .ToList();

            foreach (var key in expiredKeys)
            {
                _pendingPackets.Remove(key);
            }
        }

        public bool TryGetCompletePacket(out DeviceDataPacket packet)
        {
            return _completePackets.TryDequeue(out packet);
        }

        public int PendingPacketCount => _pendingPackets.Count;
        public int CompletePacketCount => _completePackets.Count;
    }

}

using DeviceManagerUtils.Devices;
using DeviceManagerUtils.Interfaces;
using DeviceManagerUtils.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests.SYDENOR.Devices
{
    /// <summary>The device stand-in: a socat pty pair; the controller opens one end, the test drives the other.</summary>
    internal sealed class PtyDevice : IDisposable
    {
        private readonly Process _socat;
        private readonly string _dir = Directory.CreateTempSubdirectory("pty").FullName;
        public string DevicePath => Path.Combine(_dir, "esc");
        public SerialPort Far { get; }

        public PtyDevice()
        {
            Assert.Contains("ptyshim.so", Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "");
            _socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={DevicePath} pty,raw,echo=0,link={Path.Combine(_dir, "far")}"));
            for (int i = 0; i < 300 && !(File.Exists(DevicePath) && File.Exists(Path.Combine(_dir, "far"))); i++) Thread.Sleep(100);
            Far = new SerialPort(Path.Combine(_dir, "far"), 115200) { ReadTimeout = 20000 };
            Far.Open();
        }

        public byte[] ReadFar(int count)
        {
            var buf = new byte[count];
            for (int n = 0; n < count;) n += Far.Read(buf, n, count - n);
            return buf;
        }

        public void Dispose()
        {
            Far.Dispose();
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_dir, true);
        }
    }

    public class SerialDeviceControllerTests
    {
        private static Thread Far(Action drive)
        {
            var thread = new Thread(() => drive());
            thread.Start();
            return thread;
        }

        [Fact]
        public void Device_OpensSendsAndReceivesThroughIDevice_AndClosesOnDispose()
        {
            using var pty = new PtyDevice();
            var log = new List<string>();
            IDevice device = new SerialDeviceController(new DeviceInfo { PortOrPath = pty.DevicePath }, (k, m) => { lock (log) log.Add(k + ":" + m); });
            Assert.True(device.IsConnected);
            Assert.Contains(log, l => l.StartsWith("连接:") && l.Contains("已打开"));
            Assert.False(device.IsNotify);
            bool notifyOnReceive = false;
            device.DataReceived += _ => notifyOnReceive = device.IsNotify;

            Assert.True(device.SendData("写", new byte[] { 0xAA, 0x01, 0x02 }));
            Assert.Equal(new byte[] { 0xAA, 0x01, 0x02 }, pty.ReadFar(3));

            var reply = Far(() => { pty.ReadFar(2); pty.Far.Write(new byte[] { 0xAA, 0x55, 0x10 }, 0, 3); });
            Assert.Equal(new byte[] { 0xAA, 0x55, 0x10 }, device.SendAndReceive("读", new byte[] { 0x11, 0x22 }, 20000));
            reply.Join();
            Assert.True(notifyOnReceive);

            var replies = Far(() =>
            {
                pty.ReadFar(1);
                pty.Far.Write(new byte[] { 1, 2 }, 0, 2);
                Thread.Sleep(300);
                pty.Far.Write(new byte[] { 3 }, 0, 1);
            });
            var all = device.SendAndReceiveMultiple("多", new byte[] { 0x33 }, 5000, 100);
            replies.Join();
            Assert.Equal(new byte[] { 1, 2, 3 }, all.SelectMany(b => b).ToArray());

            device.Dispose();
            Assert.False(device.IsConnected);
            Assert.Contains(log, l => l.Contains("已关闭"));
            Assert.False(device.SendData("写", new byte[] { 1 }));
        }

        [Fact]
        public void BadPortAndBadArguments_AreLoggedOrRefused()
        {
            var log = new List<string>();
            using IDevice device = new SerialDeviceController(new DeviceInfo { PortOrPath = "/nonexistent/ttyESC" }, (k, m) => log.Add(k));
            Assert.False(device.IsConnected);
            Assert.Contains("连接错误", log);
            Assert.False(device.SendData("写", new byte[] { 1 }));
            Assert.False(device.SendData("写", new byte[0]));
            Assert.Null(device.SendAndReceive("读", new byte[] { 1 }, 100));
            Assert.Empty(device.SendAndReceiveMultiple("多", new byte[] { 1 }, 100));
            Assert.Throws<ArgumentException>(() => device.SendAndReceive("读", new byte[] { 1 }, 0));
            Assert.Throws<ArgumentException>(() => device.SendAndReceiveMultiple("多", new byte[] { 1 }, 0));
            Assert.Throws<ArgumentNullException>(() => new SerialDeviceController(null, null));
        }
    }
}

/*
 * Wraps one serial port as an IDevice. The constructor opens the port at 115200 baud, 8 data bits,
 * no parity and one stop bit; if opening fails it logs the error instead of throwing, so the
 * object can exist with IsConnected false. Incoming bytes arrive on the port's event thread, are
 * read as one chunk and raised through DataReceived. SendAndReceive and SendAndReceiveMultiple
 * attach a temporary DataReceived handler, write through SendData, and block the caller until data
 * arrives or time runs out. _lockObj serializes open, write and close, _eventLock guards only the
 * handler lists, and Dispose clears both the port and all handlers.
 */
using DeviceManagerUtils.Enums;
using DeviceManagerUtils.Interfaces;
using DeviceManagerUtils.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace DeviceManagerUtils.Devices
{
	public class SerialDeviceController : IDevice
	{
		public event Action<byte[]> DataReceived
		{
			add { lock (_eventLock) { _dataReceived += value; } }
			remove { lock (_eventLock) { _dataReceived -= value; } }
		}
		public event Action<byte[]> ActiveDataReceived
		{
			add { lock (_eventLock) { _activeDataReceived += value; } }
			remove { lock (_eventLock) { _activeDataReceived -= value; } }
		}
		public event Action<string, string> LogEvent
		{
			add { lock (_eventLock) { _logEvent += value; } }
			remove { lock (_eventLock) { _logEvent -= value; } }
		}

		private readonly DeviceInfo _deviceInfo;
		private SerialPort _serialPort;
		private readonly object _lockObj = new object();
		private readonly object _eventLock = new object();
		private bool _disposed;
		/// <summary>
		/// Time of the last received chunk. MinValue keeps IsNotify false until the first data
		/// arrives.
		/// </summary>
		private DateTime notifyDate = DateTime.MinValue;
		/// <summary>
		/// Counts chunks that arrive less than 1000 ms apart; a longer gap restarts it at 1.
		/// </summary>
		private int notifyCount = 0;
		private event Action<byte[]> _dataReceived;
		private event Action<byte[]> _activeDataReceived;
		private event Action<string, string> _logEvent;
		public DeviceInfo DeviceInfo => _deviceInfo;
		public bool IsConnected => _serialPort?.IsOpen ?? false;

		/// <summary>
		/// True when the last chunk came less than one second ago: 900 ms since the last chunk
		/// gives true, 1000 ms gives false.
		/// </summary>
		public bool IsNotify => DateTime.Now.Subtract(notifyDate).TotalMilliseconds < 1000;

		public SerialDeviceController(DeviceInfo deviceInfo, Action<string, string> logEvent)
		{
			if (logEvent != null) LogEvent += logEvent;

			_deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));

			_serialPort = new SerialPort(deviceInfo.PortOrPath, 115200, Parity.None, 8, StopBits.One)
			{
				ReadTimeout = 500, //增加超时时间
				WriteTimeout = 500, //增加超时时间
				DtrEnable = true,
				RtsEnable = true
			};
			_serialPort.DataReceived += SerialPort_DataReceived;

			InitializeConnection();
		}

		private void InitializeConnection()
		{
			lock (_lockObj)
			{
				try
				{
					if (!_serialPort.IsOpen)
					{
						_serialPort.Open();
						_logEvent?.Invoke("连接", $"串口 {_deviceInfo.PortOrPath} 已打开");
					}
					else
					{
						_logEvent?.Invoke("连接", $"串口 {_deviceInfo.PortOrPath} 已处于打开状态");
					}
				}
				catch (Exception ex)
				{
					_logEvent?.Invoke("连接错误", $"串口 {_deviceInfo.PortOrPath} 操作失败: {ex.Message}");
				}
			}
		}

		/// <summary>
		/// Runs on the thread SerialPort uses for its events, not on the caller's thread, so every
		/// DataReceived handler runs there too. It reads whatever is buffered at that moment as one
		/// chunk, so one device reply may be split over several events, or several replies merged
		/// into one.
		/// </summary>
		private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			if (!_disposed && _serialPort != null && _serialPort.IsOpen)
			{
				try
				{
					int bytesToRead = _serialPort.BytesToRead;
					if (bytesToRead > 0)
					{
						byte[] buffer = new byte[bytesToRead];
						int bytesRead = _serialPort.Read(buffer, 0, bytesToRead);

						if (bytesRead > 0)
						{
							if (bytesRead != bytesToRead)
							{
								// Trims the buffer so subscribers never see unfilled trailing
								// bytes when Read returns fewer than BytesToRead.
								Array.Resize(ref buffer, bytesRead);
								_logEvent?.Invoke("警告", $"数据读取不完整，预期 {bytesToRead} 字节，实际 {bytesRead} 字节");
							}
							// IsNotify is checked before notifyDate is updated, so it measures the
							// gap from the previous chunk.
							if (IsNotify)
							{
								notifyCount++;
							}
							else
							{
								notifyCount = 1;
							}
							notifyDate = DateTime.Now;
							_dataReceived?.Invoke(buffer);
						}
					}
				}
				catch (TimeoutException ex)
				{
					_logEvent?.Invoke("超时", $"串口数据接收超时: {ex.Message}");
				}
				catch (Exception ex)
				{
					_logEvent?.Invoke("异常", $"串口数据接收错误: {ex.Message}");
				}
			}
			else
			{
				_logEvent?.Invoke("异常", $"串口已关闭，无法接收数据");
			}
		}

		/// <summary>
		/// Any buffer under 10 bytes counts as a command response; longer buffers count only when
		/// the first byte is 0xAA.
		/// </summary>
		private bool IsCommandResponse(byte[] data)
		{
			if (data.Length < 10) return true;
			if (data.Length == 0) return false;

			if (data[0] == 0xAA)
			{
				return true;
			}

			return false;
		}

		public bool SendData(string name, byte[] data)
		{
			// This check runs outside the lock, so an empty send never waits on another writer.
			if (data == null || data.Length == 0)
			{
				_logEvent?.Invoke("异常", "串口发送失败: 数据为空");
				return false;
			}

			lock (_lockObj)
			{
				if (!IsConnected)
				{
					_logEvent?.Invoke("异常", "串口发送失败: 设备未连接");
					return false;
				}

				try
				{
					_serialPort.Write(data, 0, data.Length);
					// BitConverter.ToString logs the bytes as dash-separated hex pairs; for
					// example, {0x01, 0xAB} becomes "01-AB".
					_logEvent?.Invoke("数据", $"【{name}】发送成功: {BitConverter.ToString(data)}");
					return true;
				}
				catch (Exception ex)
				{
					_logEvent?.Invoke("数据", $"【{name}】发送失败: {ex.Message}");
					return false;
				}
			}
		}

		public byte[] SendAndReceive(string name, byte[] data, int timeoutMs)
		{
			if (timeoutMs <= 0)
				throw new ArgumentException("超时时间必须大于0", nameof(timeoutMs));

			byte[] response = null;
			AutoResetEvent responseEvent = new AutoResetEvent(false);
			bool isTimeout = false;

			// Each chunk overwrites response, so the method returns the latest chunk seen before
			// the handler is removed, which is not always the first. Other DataReceived
			// subscribers get the same chunks.
			Action<byte[]> responseHandler = (rxData) =>
			{
				response = rxData;
				responseEvent.Set();
			};

			try
			{
				// 注册临时响应处理程序
				this.DataReceived += responseHandler;

				// 发送数据
				if (SendData(name, data))
				{
					// 等待响应或超时
					isTimeout = !responseEvent.WaitOne(timeoutMs);

					// If SendData failed, isTimeout stays false and response stays null, so the
					// caller gets null without any wait.
					if (isTimeout)
					{
						_logEvent?.Invoke("超时", $"【{name}】等待响应超时 ({timeoutMs}ms)");
					}
					else if (response != null)
					{
						_logEvent?.Invoke("数据", $"【{name}】接收响应: {BitConverter.ToString(response)}");
					}
				}
			}
			finally
			{
				// 确保事件处理程序始终被移除
				this.DataReceived -= responseHandler;
			}

			return isTimeout ? null : response;
		}

		/// <summary>
		/// 发送指令并接收多段响应，直到超时
		/// </summary>
		public List<byte[]> SendAndReceiveMultiple(string name, byte[] data, int timeoutMs, int waitBetweenResponsesMs = 200)
		{
			if (timeoutMs <= 0)
				throw new ArgumentException("超时时间必须大于0", nameof(timeoutMs));

			List<byte[]> responses = new List<byte[]>();
			AutoResetEvent responseEvent = new AutoResetEvent(false);

			// 定义响应处理委托
			Action<byte[]> responseHandler = (rxData) =>
			{
				// The list is locked because the handler runs on the serial event thread while the
				// caller reads it.
				lock (responses)
				{
					responses.Add(rxData);
				}
				responseEvent.Set(); // 收到响应后触发事件
			};

			try
			{
				DataReceived += responseHandler;

				// 初始指令发送
				if (SendData(name, data))
				{
					// Timing starts only after a successful write; a failed send returns an empty
					// list at once. The loop always runs for the full timeoutMs, because a signal
					// only ends the current pause early: with 500 ms and waitBetweenResponsesMs
					// 200, the pauses are 200, 200 and 100 ms.
					Stopwatch stopwatch = Stopwatch.StartNew();

					// 在超时时间内循环等待多段响应
					while (stopwatch.ElapsedMilliseconds < timeoutMs)
					{
						// 计算剩余等待时间
						int remainingTime = (int)Math.Max(0, timeoutMs - stopwatch.ElapsedMilliseconds);

						// 动态调整等待时间（避免过度等待导致延迟）
						int waitTime = Math.Min(remainingTime, waitBetweenResponsesMs);

						// 等待响应
						responseEvent.WaitOne(waitTime);
					}

					stopwatch.Stop();
					_logEvent?.Invoke("数据", $"【{name}】接收完成，共收到{responses.Count}条响应");
				}
			}
			finally
			{
				DataReceived -= responseHandler;
			}

			return responses;
		}

		/// <summary>
		/// A null or empty portName returns every port name present. Otherwise it returns only
		/// names that match ignoring case, so "com3" matches "COM3", which gives zero or one entry
		/// after Distinct.
		/// </summary>
		public static List<string> GetSerialPortsByPortName(string portName)
		{
			if (string.IsNullOrEmpty(portName)) return SerialPort.GetPortNames().Distinct().ToList();
			return SerialPort.GetPortNames().Where(t => t.Equals(portName, StringComparison.OrdinalIgnoreCase)).Distinct().ToList();
		}

		#region IDisposable
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the disposing path touches the port and the handlers. The finalizer path just sets
		/// _disposed, because other managed objects may already be finalized.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing)
			{
				lock (_lockObj)
				{
					if (_serialPort?.IsOpen ?? false)
					{
						try
						{
							_serialPort.Close();
							_logEvent?.Invoke("连接", $"串口 {_deviceInfo.PortOrPath} 已关闭");
						}
						catch (Exception ex)
						{
							_logEvent?.Invoke("关闭异常", $"关闭串口出错: {ex.Message}");
						}
					}
					_serialPort?.Dispose();
					// Setting the port to null makes IsConnected false, and a late
					// SerialPort_DataReceived call then skips reading.
					_serialPort = null;
				}

				lock (_eventLock)
				{
					// This drops every subscriber, including callers' handlers, so later log calls
					// do nothing.
					_dataReceived = null;
					_activeDataReceived = null;
					_logEvent = null;
				}
			}

			_disposed = true;
		}
		#endregion

		~SerialDeviceController()
		{
			Dispose(false);
		}
	}
}

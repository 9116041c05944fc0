using DeviceManagerUtils.Enums;
using DeviceManagerUtils.Models;
using System;
using System.Collections.Generic;

namespace DeviceManagerUtils.Interfaces
{
	/// <summary>
	/// 设备接口
	/// </summary>
	public interface IDevice : IDisposable
	{
		/// <summary>
		/// 设备信息
		/// </summary>
		DeviceInfo DeviceInfo { get; }

		/// <summary>
		/// 是否已连接
		/// </summary>
		bool IsConnected { get; }

		/// <summary>
		/// 接收数据事件
		/// </summary>
		event Action<byte[]> DataReceived;

		/// <summary>
		/// 主动获取数据事件
		/// </summary>
		event Action<byte[]> ActiveDataReceived;

		/// <summary>
		/// 日志事件
		/// </summary>
		event Action<string, string> LogEvent;

		/// <summary>
		/// 是否通知
		/// </summary>
		bool IsNotify { get; }

		/// <summary>
		/// 发送数据
		/// </summary>
		bool SendData(string name, byte[] data);

		/// <summary>
		/// 发送数据并等待响应
		/// </summary>
		/// <param name="data">要发送的数据</param>
		/// <param name="timeoutMs">等待响应的超时时间（毫秒）</param>
		/// <returns>接收到的响应数据，如果超时则返回null</returns>
		byte[] SendAndReceive(string name, byte[] data, int timeoutMs);

		/// <summary>
		/// 发送数据并等待多段响应
		/// </summary>
		/// <param name="data">要发送的数据</param>
		/// <param name="timeoutMs">等待响应的超时时间（毫秒）</param>
		/// <param name="waitBetweenResponsesMs">当有多段响应时，等待连续响应之间的间隔时间（毫秒）</param>
		/// <returns>接收到的所有响应数据列表</returns>
		List<byte[]> SendAndReceiveMultiple(string name, byte[] data, int timeoutMs, int waitBetweenResponsesMs = 200);
	}
}

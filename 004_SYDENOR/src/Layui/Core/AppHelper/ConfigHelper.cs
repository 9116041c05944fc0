/*
 * Stores key=value settings in Config.ini in the application base directory, and the static
 * constructor creates an empty file before the first read or write. ReadValue returns what follows
 * '=' on the first line that starts with the key and '=', or null when no line matches or reading
 * fails. WriteValue replaces that first line or adds one, then rewrites the whole file and keeps
 * every other line as it was.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Layui.Core.AppHelper
{
	public static class ConfigHelper
	{
		private static readonly string _configFilePath;

		// 静态构造函数，用于初始化配置文件路径
		static ConfigHelper()
		{
			// 获取当前应用程序目录
			_configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.ini");

			// 确保配置文件存在
			if (!File.Exists(_configFilePath))
			{
				// 创建配置文件
				File.Create(_configFilePath).Close();
			}
		}

		// 读取配置值
		public static string ReadValue(string key)
		{
			try
			{
				string[] lines = File.ReadAllLines(_configFilePath);
				foreach (var line in lines)
				{
					// The key is escaped, so characters such as '.' or '[' match literally; a null
					// key becomes empty and matches a line starting with '='.
					if (Regex.IsMatch(line, $"^{Regex.Escape(key ?? string.Empty)}="))
					{
						// The split happens only at the first '=', so "url=a=b" returns "a=b".
						return line.Split(new[] { '=' }, 2)[1];
					}
				}
				return null; // 未找到指定键
			}
			catch (Exception ex)
			{
				// 处理异常
				Console.WriteLine($"读取配置文件时出错: {ex.Message}");
				return null;
			}
		}

		// 写入或更新配置值，失败时返回false
		public static bool WriteValue(string key, string value)
		{
			try
			{
				// 读取所有行
				var lines = new System.Collections.Generic.List<string>(File.ReadAllLines(_configFilePath));

				// 查找指定键的位置
				bool keyFound = false;
				for (int i = 0; i < lines.Count; i++)
				{
					if (Regex.IsMatch(lines[i], $"^{Regex.Escape(key ?? string.Empty)}="))
					{
						// 更新现有键的值
						lines[i] = $"{key}={value}";
						keyFound = true;
						break;
					}
				}

				// 如果未找到，添加新键值对
				if (!keyFound)
				{
					// New keys go at the end of the file; a failure is written to the console and
					// returns false.
					lines.Add($"{key}={value}");
				}

				// 写回文件
				File.WriteAllLines(_configFilePath, lines);
				return true;
			}
			catch (Exception ex)
			{
				Console.WriteLine($"写入配置文件时出错: {ex.Message}");
				return false;
			}
		}

    }
}

/*
 * Derives a machine identifier in GUID string form from WMI hardware values. The first processor
 * ID, baseboard serial and disk drive serial are joined with underscores, hashed with SHA-1, cut
 * to 16 bytes, given fixed version and variant bits, and formatted by Guid. Unchanged WMI values
 * give the same string on every call. If any step throws, the catch uses a seed that includes a
 * new random GUID, so that result changes on each call.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Layui.Core.AppHelper
{
	public class ComputerIdGenerator
	{
		// 生成UUID格式的机器ID
		public static string GenerateUuidFormatId()
		{
			try
			{
				// 获取硬件标识符
				string processorId = GetProcessorId();
				string motherboardId = GetMotherboardId();
				string diskDriveId = GetDiskDriveId();

				// 组合这些标识符
				string combinedId = $"{processorId}_{motherboardId}_{diskDriveId}";

				// 计算SHA1哈希值
				byte[] hashBytes;
				byte[] uuidBytes;
				using (var sha1 = SHA1.Create())
				{
					hashBytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(combinedId));

					// 从SHA1哈希中获取16字节用于生成UUID
					uuidBytes = new byte[16];
					Array.Copy(hashBytes, uuidBytes, 16); // SHA1通常为20字节，取前16字节用于UUID
				}

				// 按照UUID格式要求设置版本和变体
				uuidBytes[6] = (byte)((uuidBytes[6] & 0x0F) | 0x50); // 版本5
				// Each mask keeps the low bits and forces the high ones: a byte 6 of 0xA7 becomes
				// (0xA7 & 0x0F) | 0x50 = 0x57, and a byte 8 of 0xF3 becomes (0xF3 & 0x3F) | 0x80 =
				// 0xB3.
				uuidBytes[8] = (byte)((uuidBytes[8] & 0x3F) | 0x80); // 变体

				// 生成GUID（自动格式化为标准UUID字符串）
				return new Guid(uuidBytes).ToString();
			}
			catch (Exception ex)
			{
				Console.WriteLine($"生成UUID格式ID时出错: {ex.Message}");
				return GenerateFallbackUuid();
			}
		}

		// 后备方案：生成随机UUID
		private static string GenerateFallbackUuid()
		{
			// 结合机器名、用户名和随机GUID生成UUID
			string seed = $"{Environment.MachineName}_{Environment.UserName}_{Guid.NewGuid()}";

			byte[] hashBytes;
			byte[] uuidBytes;
			using (var sha1 = SHA1.Create())
			{
				hashBytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(seed));

				// 从SHA1哈希中获取16字节用于生成UUID
				uuidBytes = new byte[16];
				Array.Copy(hashBytes, uuidBytes, 16);
			}

			// 设置UUID版本和变体
			uuidBytes[6] = (byte)((uuidBytes[6] & 0x0F) | 0x50); // 版本5
			uuidBytes[8] = (byte)((uuidBytes[8] & 0x3F) | 0x80); // 变体

			// 生成GUID（自动格式化为标准UUID字符串）
			return new Guid(uuidBytes).ToString();
		}

		// 获取处理器ID
		private static string GetProcessorId()
		{
			using var managementClass = new ManagementClass("Win32_Processor");
			using var instances = managementClass.GetInstances();

			foreach (var instance in instances)
			{
				// The loop returns on its first pass, so only the first instance counts. No
				// instances or a null property give "", so three empty values make the combined
				// text "__".
				return instance["ProcessorId"]?.ToString() ?? "";
			}

			return "";
		}

		// 获取主板ID
		private static string GetMotherboardId()
		{
			using var managementClass = new ManagementClass("Win32_BaseBoard");
			using var instances = managementClass.GetInstances();

			foreach (var instance in instances)
			{
				return instance["SerialNumber"]?.ToString() ?? "";
			}

			return "";
		}

		// 获取硬盘ID
		private static string GetDiskDriveId()
		{
			using var managementClass = new ManagementClass("Win32_DiskDrive");
			using var instances = managementClass.GetInstances();

			foreach (var instance in instances)
			{
				return instance["SerialNumber"]?.ToString() ?? "";
			}

			return "";
		}

    }
}

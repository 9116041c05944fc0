/*
 * Converts a DateTime to Unix seconds or milliseconds by calling ToUniversalTime, which treats
 * Local and Unspecified kinds as local time, and then subtracting the UTC epoch field.
 */
using System;

namespace Layui.Core.AppHelper
{
	/// <summary>
	/// The seconds cast truncates toward zero, so 1.9 s gives 1 and -1.5 s gives -1; milliseconds
	/// use Math.Round's default round-half-to-even, so 2.5 ms gives 2.
	/// </summary>
	public static class DateTimeToTimestamp
	{
		// Unix纪元时间（1970年1月1日）
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// 将DateTime转换为Unix时间戳（秒级）
		/// </summary>
		/// <param name="dateTime">要转换的DateTime</param>
		/// <returns>Unix时间戳（秒）</returns>
		public static long ToTimestampSeconds(DateTime dateTime)
		{
			// 确保使用UTC时间
			DateTime utcDateTime = dateTime.ToUniversalTime();

			// 计算与UnixEpoch的时间差
			TimeSpan timeSpan = utcDateTime - UnixEpoch;

			// 返回总秒数（Unix时间戳是秒数）
			return (long)timeSpan.TotalSeconds;
		}

		/// <summary>
		/// 将DateTime转换为Unix时间戳（毫秒级）
		/// </summary>
		/// <param name="dateTime">要转换的DateTime</param>
		/// <returns>Unix时间戳（毫秒）</returns>
		public static long ToTimestampMilliseconds(DateTime dateTime)
		{
			// 确保使用UTC时间
			DateTime utcDateTime = dateTime.ToUniversalTime();

			// 计算与UnixEpoch的时间差
			TimeSpan timeSpan = utcDateTime - UnixEpoch;

			// 返回总毫秒数
			return (long)Math.Round(timeSpan.TotalMilliseconds);
		}

	}
}

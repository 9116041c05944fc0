using System;
namespace SYDENOR.Common.CommonExtensions
{
    /// <summary>
    /// 数学相关扩展方法
    /// </summary>
    public static class MathExtensions
    {
        /// <summary>
        /// 将值限制在指定范围内 [min, max]
        /// </summary>
        /// <typeparam name="T">可比较类型</typeparam>
        /// <param name="value">需要限制的值</param>
        /// <param name="min">范围最小值</param>
        /// <param name="max">范围最大值</param>
        /// <returns>限制在范围内的值</returns>
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            // Assumes min <= max; if not, values below min return min, so the result can be
            // greater than max.
            if (value.CompareTo(min) < 0) return min;
            if (value.CompareTo(max) > 0) return max;
            return value;
        }
    }
}

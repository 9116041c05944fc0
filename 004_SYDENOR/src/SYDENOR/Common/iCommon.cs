namespace SYDENOR.Common
{
    /// <summary>
    /// 安全转换
    /// </summary>
    public static class iCommon
    {
        /// <summary>
        /// 字符串转整数，空或无效时为0
        /// </summary>
        public static int ConvertToIntSafe(string value)
        {
            return int.TryParse(value, out int result) ? result : 0;
        }

        /// <summary>
        /// null 转为空串
        /// </summary>
        public static string ToStringSafe(string value)
        {
            return value ?? "";
        }
    }
}

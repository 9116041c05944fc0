/*
 * Holds a static id, address, feature string and encoding, shared by every caller in the process
 * and starting as 0 and empty strings.
 */
namespace EvnoTia.Model
{
    //验证返回报文
    public static class sendVerify
    {
        public static int id { get; set; } = 0;
        //地址
        public static string url { get; set; } = "";
        //特征
        public static string featStr { get; set; } = "";
        //编码
        public static string encoding { get; set; } = "";
    }
}

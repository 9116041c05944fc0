/*
 * Holds shared settings and state in static properties that any window can read or set for the
 * life of the process, such as the API address, proxy credentials, verification timeout and thread
 * count, and the imported proxy list.
 */
using DengjiURL;
using System.Collections.Generic;
using EvnoTia.Model;

namespace EvnoTia
{
    public static class WindowTransport
    {
        /// <summary>
        /// API地址 
        /// </summary>
        public static string ApiUrl { get; set; }

        public static string otherUrl { get; set; }

        public static int Xieyi { get; set; }

        public static int source { get; set; }

        /// <summary>
        /// 是否使用更新列表功能
        /// </summary>
        public static bool importurlisupdate { get; set; } = false;

        /// <summary>
        /// 是否使用UsePaw
        /// </summary>
        public static bool useUsePaw { get; set; } = false;

        /// <summary>
        /// 代理服务器用户名
        /// </summary>
        public static string proxyuser { get; set; } = "";

        /// <summary>
        /// 代理服务器密码
        /// </summary>
        public static string proxypassword { get; set; } = "";

        /// <summary>
        /// Unlike importlist, this list has no initializer, so it stays null until some code
        /// assigns it.
        /// </summary>
        public static List<Verify> VerifySets { get; set; }

        /// <summary>
        /// Defaults to 10 here and 50 for the thread count below; neither setter checks its range,
        /// so any int can be stored.
        /// </summary>
        public static int YZtimeout { get; set; } = 10;

        public static int YZthreadCount { get; set; } = 50;

        /// <summary>
        /// 代理Ip
        /// </summary>
        public static string proxyIP { get; set; }
        /// <summary>
        /// 代理端口
        /// </summary>
        public static string proxyPort { get; set; }
        /// <summary>
        /// 代理地址
        /// </summary>
        public static string proxyAdr { get; set; }

        /// <summary>
        /// Starts at zero until some code sets it.
        /// </summary>
        public static int apiurlimportcount { get; set; } = 0;

        /// <summary>
        /// 验证是否完成
        /// </summary>
        public static bool VerityIsOver { get; set; } = true;

        /// <summary>
        /// 当前导入的代理列表
        /// </summary>
        public static List<IPproxy> importlist { get; set; } = new List<IPproxy>();
    }
}

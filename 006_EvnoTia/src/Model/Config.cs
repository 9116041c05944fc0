/*
 * Holds application settings as public fields with built-in defaults, so a new Config is usable
 * before any values are loaded. The fields cover checking, IP-change behaviour, windows, rotation,
 * the proxy endpoint and credentials, URL import, verification and the MongoDB connection string.
 * No logic runs here, so each value's meaning comes from the code that reads it.
 */
using System.Collections.Generic;
using EvnoTia.Configs;

namespace EvnoTia.Model
{
    public class Config
    {
        //1 青果网络API
        public string apiURL = "";
        public int YZtimeout = 30000;
        public int YZthreadCount = 10;
        /// <summary>
        /// Starts with two hosts, while OpenUrls, urlImport and verifies all start empty.
        /// </summary>
        public List<string> YZurls = new List<string>() { "check.example", "baidu.com" };

        //换IP设置 1 严格；2 宽松；
        public int ChangeMode = 1;
        //换IP模式；
        public int ChangeTime = 1;
        //持续指定时间
        public int ChangeTime2 = 60;
        //持续指定次数
        public int ChangeTime3 = 20;

        //打开窗口数量
        public int UrlOpenCount = 2;
        //隐藏窗口
        public int IsHideWindow = 2;
        //自动打开指定页面
        public int IsOpenUrls = 2;
        //切换IP后清理Cookies;
        public int IsClearCookies = 2;
        public List<string> OpenUrls = new List<string>();

        //轮巡设置
        public int RoundMode = 2;//2指定数量；1开启后一直尝试使用；
        /// <summary>
        /// Per RoundMode's comment, this count applies when RoundMode is 2; it defaults to 5.
        /// </summary>
        public int RoundCount = 5;

        public bool isProxy = true;
        public string proxyIP = "127.0.0.1";
        public string proxyPort = "10809";
        public string proxyAdr = "";
        public string proxyDengji = "";
        //1青果 2神龙 3天启
        //神龙
        public int IPSource = 2;
        //是否使用账户密码
        public bool SetUserPsd = false;
        public string UserName = "";
        public string Psd = "";
        //代理账号
        public ProxyUsePawLoad proxyUsePaw = new ProxyUsePawLoad();

        public int xieyi = 1;

        //本地API端口
        public int ListeningPort = 8080;
        //Url导入的地址，不含"://"的记为API地址
        public string url = "";
        //Url导入内容的分隔符（换行之外）
        public string splitStr = "";
        public List<UrlImportConf> urlImport = new List<UrlImportConf>();

        //验证地址
        public List<Verify> verifies = new List<Verify>();
        public int verifyReTryTimes = 3;
        public int verifyTimeOut = 1000;
        public int verifyTimes = 1;

        //代理库(MongoDB)连接
        public string mongoDB = "mongodb://127.0.0.1:27017";
    }
}

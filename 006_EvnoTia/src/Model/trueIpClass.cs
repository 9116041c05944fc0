namespace EvnoTia.Model
{
    /// <summary>
    /// Pairs a proxy's ip and port with the real outgoing address seen through it.
    /// </summary>
    public class trueIpClass
    {
        /// <summary>
        /// 代理ip
        /// </summary>
        public string ip;

        /// <summary>
        /// 代理端口
        /// </summary>
        public string port;

        /// <summary>
        /// 真实IP
        /// </summary>
        public string trueIP;

    }
}

/*
 * Splits an http or https URL into a scheme flag, a default port, a host and a path, dropping any
 * query string; any other prefix throws.
 */
using System;

namespace EvnoTia.Model
{
    public class UrlExt
    {

        public string url;
        /// <summary>
        /// 是否是Https协议
        /// </summary>
        public int https;
        public string domain;
        public int port;
        public string code;
        public string key;

        public UrlExt(string url_)
        {
            url = url_;
            string Mid = url;
            https = 0;
            if (Mid.IndexOf("https") == 0)
            {
                https = 1;
                port = 443;
                Mid = Mid.Substring(8, Mid.Length - 8);
            }
            else if (Mid.IndexOf("http") == 0)
            {
                port = 80;
                Mid = Mid.Substring(7, Mid.Length - 7);
            }
            else
            {
                throw new Exception("URL IS WRONG!：" + Mid);
            }
            if (Mid.IndexOf("?") > 0)
            {
                Mid = Mid.Substring(0, Mid.IndexOf("?"));
            }
            if (Mid.IndexOf("/") > 0)
            {
                domain = Mid.Substring(0, Mid.IndexOf("/"));
                key = Mid.Substring(Mid.IndexOf("/"), Mid.Length - Mid.IndexOf("/"));
            }
            else
            {
                domain = Mid;
                key = "/";
            }
        }

    }
}

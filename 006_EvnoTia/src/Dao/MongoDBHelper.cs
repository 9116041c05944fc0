/*
 * Keeps proxy records in the IPproxy collection of the EvnoTia database. Every operation gets the
 * collection through proxies(), which reuses one MongoClient until the mongoDB setting changes.
 * The operations validate addresses, insert a record unless its IP and port already exist, and
 * delete records by import source. The static constructor registers the IPproxy class map once,
 * before any member here first runs.
 */
using EvnoTia.Configs;
using EvnoTia.Model;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace EvnoTia.Dao
{
    /// <summary>
    /// 代理库：IPproxy 存在 MongoDB（连接见 Config.mongoDB）
    /// </summary>
    public static class MongoDBHelper
    {
        private static MongoClient client;
        private static string clientUrl;

        static MongoDBHelper()
        {
            // The server adds _id, which IPproxy has no member for.
            BsonClassMap.RegisterClassMap<IPproxy>(cm => { cm.AutoMap(); cm.SetIgnoreExtraElements(true); });
        }

        private static IMongoCollection<IPproxy> proxies()
        {
            string url = Conf.Metadata().mongoDB;
            // The setting is read on every call, so a changed connection string takes effect on
            // the next operation, through a new client.
            if (client == null || clientUrl != url)
            {
                client = new MongoClient(url);
                clientUrl = url;
            }
            return client.GetDatabase("EvnoTia").GetCollection<IPproxy>("IPproxy");
        }

        /// <summary>
        /// 是否为IPv4地址（四段0-255的数字）
        /// </summary>
        public static bool checkIP(string ip)
        {
            string[] parts = ip.Split('.');
            return parts.Length == 4 && parts.All(p => p.Length > 0 && p.Length <= 3 && p.All(char.IsAsciiDigit) && int.Parse(p) <= 255);
        }

        /// <summary>
        /// 添加代理，来源记在 importtype；已有同一IP和端口的不再添加，返回false
        /// </summary>
        public static bool AddProxyIP(string ip, int port, int source)
        {
            IMongoCollection<IPproxy> c = proxies();
            // Port is stored as a string, so the match compares text such as "80" with "80".
            if (c.Find(a => a.IP == ip && a.Port == port.ToString()).Any())
            {
                return false;
            }
            // addtime is the local time at insertion.
            c.InsertOne(new IPproxy() { IP = ip, Port = port.ToString(), importtype = source, addtime = DateTime.Now });
            return true;
        }

        /// <summary>
        /// 删除某一来源导入的代理，返回删除数量
        /// </summary>
        public static long deleteUrlImportIP(int source)
        {
            return proxies().DeleteMany(a => a.importtype == source).DeletedCount;
        }
    }
}

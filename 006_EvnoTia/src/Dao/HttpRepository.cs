/*
 * Sorts each trimmed line of a proxy list into added, duplicate or invalid. A valid line is one
 * IPv4 address and a port from 1 to 65535 around a single colon. Valid lines go straight to
 * MongoDBHelper.AddProxyIP, tagged with the given source.
 */
namespace EvnoTia.Dao
{
    /// <summary>
    /// 导入代理列表
    /// </summary>
    public class HttpRepository
    {
        /// <summary>
        /// 逐行导入 "ip:端口"，空行跳过
        /// </summary>
        /// <returns>{ 新增数, 重复数, 无效数 }</returns>
        public List<int> ReadTxt(int source, string[] lines)
        {
            List<int> counts = new List<int>() { 0, 0, 0 };
            foreach (string line in lines)
            {
                string s = line.Trim();
                if (s == "")
                {
                    continue;
                }
                string[] p = s.Split(':');
                if (p.Length != 2 || !MongoDBHelper.checkIP(p[0]) || !int.TryParse(p[1], out int port) || port < 1 || port > 65535)
                {
                    counts[2]++;
                }
                else if (MongoDBHelper.AddProxyIP(p[0], port, source))
                {
                    counts[0]++;
                }
                else
                {
                    // A valid line repeated later in the same input lands here, because its first
                    // copy was already inserted.
                    counts[1]++;
                }
            }
            return counts;
        }
    }
}

/*
 * Publishes the enabled verify entries as a new list, so changes to Enable count only after the
 * next call.
 */
using EvnoTia.Configs;

namespace EvnoTia.Dao
{
    /// <summary>
    /// 验证线程
    /// </summary>
    public static class ChecksIPThread
    {
        /// <summary>
        /// 把启用的验证地址交给验证列表
        /// </summary>
        public static void refreshVerify()
        {
            WindowTransport.VerifySets = Conf.Metadata().verifies.Where(v => v.Enable).ToList();
        }
    }
}

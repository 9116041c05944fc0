/*
 * One named import address plus the time it was last imported, which may be unset.
 */
namespace EvnoTia.Configs
{
    /// <summary>
    /// 导入地址
    /// </summary>
    public class UrlImportConf
    {
        public string Name { get; set; }
        public string Url { get; set; }
        //最后导入时间
        public DateTime? LastTime { get; set; }
    }
}

namespace EvnoTia.Tools
{
    /// <summary>
    /// 代理来源（IPproxy.importtype）；TXT导入为1
    /// </summary>
    public enum SourceEnum
    {
        url = 2
    }
}

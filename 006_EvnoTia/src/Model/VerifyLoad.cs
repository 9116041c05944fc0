using System.Collections.Generic;

namespace EvnoTia.Model
{
    //验证设置
    public class VerifyLoad
    {
        //标题
        public string popTitle { get; set; }
        //验证列表
        public List<Verify> VerifySets { get; set; }
        //超时
        public int YZtimeout { get; set; }
        //验证线程
        public int YZthreadCount { get; set; }

    }
}

using Prism.Events;

namespace Layui.Core.CustomEvent
{
    /// <summary>
    /// 全局加载事件
    /// </summary>
    public class GlobalLoadingEvent : PubSubEvent<(bool IsLoading, string Message)>
    {
    }

    /// <summary>
    /// 全局 SettingPage 事件，用于通知 SettingPage 切换页面
    /// </summary>
    public class SettingPageEvent : PubSubEvent<int>
    {
    }

    /// <summary>
    /// 验证口令事件
    /// </summary>
    public class VerifyPasswordEvent : PubSubEvent<VerifyPasswordEventArgs>
    {
    }

    /// <summary>
    /// 验证口令事件参数
    /// </summary>
    public class VerifyPasswordEventArgs
    {
        /// <summary>
        /// 是否验证成功
        /// </summary>
        public bool IsVerified { get; set; }
    }
}

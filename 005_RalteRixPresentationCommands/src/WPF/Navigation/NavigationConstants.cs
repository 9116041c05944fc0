/*
 * Holds one shared string constant naming the custom dialog window.
 */
namespace RalteRix.WPF.Navigation
{
    public class NavigationConstants
    {
        /// <summary>
        /// 自定义对话框窗口名称
        /// </summary>
        public const string CustomDialogWindowName = "CustomDialogWindow";
    }
}

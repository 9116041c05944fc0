/*
 * A check box that keeps the bool CheckStatus in step with its tick and labels either state. After
 * setting CheckStatus in code, call CheckHandle to refresh the display.
 */
using System.Windows.Controls;

namespace EvnoTia.View
{
    /// <summary>
    /// 是否检查响应码的开关
    /// </summary>
    public class VerifyHandle : CheckBox
    {
        public bool CheckStatus { get; set; }

        /// <summary>
        /// 显示与 CheckStatus 一致
        /// </summary>
        public void CheckHandle()
        {
            IsChecked = CheckStatus;
            Content = CheckStatus ? "检查响应码" : "不检查响应码";
        }

        protected override void OnClick()
        {
            base.OnClick();
            // An indeterminate (null) state counts as false.
            CheckStatus = IsChecked == true;
            CheckHandle();
        }
    }
}

/*
 * Name under which the add/edit dialog is registered with LayDialog.
 */
namespace GARTELIX.BackupConfigModule.Navigation
{
    public class BackupNavigationConstants
    {
        /// <summary>
        /// 添加/编辑备份任务对话框
        /// </summary>
        public const string BackupAddView = "BackupAddView";
    }
}

using GARTELIX.BackupConfigModule.Navigation;
using GARTELIX.ConfigModule.Services;
using GARTELIX.ConfigModule.ViewModels;
using LayUI.Wpf.Global;
using System.Windows;
using System.Windows.Controls;

namespace GARTELIX.ConfigModule.Views
{
    /// <summary>
    /// 备份任务界面：以实际服务创建 ConfigMainViewModel，拖放文件新建任务
    /// </summary>
    public partial class ConfigMainView : UserControl
    {
        static ConfigMainView()
        {
            LayDialog.RegisterDialog<BackupAddView, BackupAddViewModel>(BackupNavigationConstants.BackupAddView);
        }

        public ConfigMainView()
        {
            InitializeComponent();
            var configCacheService = new ConfigCacheService();
            // The view model keeps the dialog service but calls none of its members (dialogs go
            // through LayDialog), and the program has no implementation of it.
            DataContext = new ConfigMainViewModel(null, configCacheService, new BackupExecuteService(configCacheService));
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0)
            {
                ((ConfigMainViewModel)DataContext).AddBackupTask(files);
            }
        }
    }
}

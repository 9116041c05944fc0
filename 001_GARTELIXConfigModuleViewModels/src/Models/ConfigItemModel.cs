/*
 * One row of the backup task list: the BackupTask shown, a check state, and separate busy flags
 * and tips for backup and restore. SetProperty raises change notifications only when a value
 * differs.
 */
using GARTELIX.Domain.Entities;
using Prism.Mvvm;

namespace GARTELIX.ConfigModule.Models
{
    /// <summary>
    /// 备份任务列表行
    /// </summary>
    public class ConfigItemModel : BindableBase
    {
        private BackupTask _appConfig;
        public BackupTask AppConfig
        {
            get { return _appConfig; }
            set { SetProperty(ref _appConfig, value); }
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); }
        }

        /// <summary>
        /// Set while a backup runs on this row; restore has its own pair below.
        /// </summary>
        private bool _isBackupBusy;
        public bool IsBackupBusy
        {
            get { return _isBackupBusy; }
            set { SetProperty(ref _isBackupBusy, value); }
        }

        private string _backupBusyTips;
        public string BackupBusyTips
        {
            get { return _backupBusyTips; }
            set { SetProperty(ref _backupBusyTips, value); }
        }

        private bool _isRestoreBusy;
        public bool IsRestoreBusy
        {
            get { return _isRestoreBusy; }
            set { SetProperty(ref _isRestoreBusy, value); }
        }

        private string _restoreBusyTips;
        public string RestoreBusyTips
        {
            get { return _restoreBusyTips; }
            set { SetProperty(ref _restoreBusyTips, value); }
        }

        /// <summary>
        /// 刷新整行（全部属性）
        /// </summary>
        public void RaisePropertyChanged()
        {
            // An empty property name tells WPF bindings that every property changed, which
            // refreshes the row after fields inside AppConfig were changed in place.
            RaisePropertyChanged(string.Empty);
        }
    }
}

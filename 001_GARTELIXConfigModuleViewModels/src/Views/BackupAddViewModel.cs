/*
 * Edits a backup task in a dialog. OnDialogOpened loads the title, the task's name and its sources
 * into bindable properties, and the commands add or remove sources. OK validates, writes the name,
 * sources and modify time into the task read from the parameters, and closes with it as
 * "BackupTask". Cancel closes with ButtonResult.Cancel and writes nothing back.
 */
using GARTELIX.Domain.Entities;
using LayUI.Wpf.Enum;
using LayUI.Wpf.Global;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace GARTELIX.ConfigModule.ViewModels
{
    /// <summary>
    /// 添加/编辑备份任务对话框：接收 Title 与 BackupTask，确定时以 ButtonResult.OK 返回 BackupTask
    /// </summary>
    internal class BackupAddViewModel : BindableBase, ILayDialogAware
    {
        /// <summary>
        /// The task read from the parameters. OK writes into this object and returns it.
        /// </summary>
        private BackupTask _backupTask;

        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private string _taskName;
        public string TaskName
        {
            get { return _taskName; }
            set { SetProperty(ref _taskName, value); }
        }

        public ObservableCollection<BackupSourceInfo> SourceInfos { get; } = new ObservableCollection<BackupSourceInfo>();

        public DelegateCommand AddFileCommand { get; }
        public DelegateCommand AddFolderCommand { get; }
        public DelegateCommand<BackupSourceInfo> RemoveSourceCommand { get; }
        public DelegateCommand OkCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public event Action<ILayDialogResult> RequestClose;

        public BackupAddViewModel()
        {
            AddFileCommand = new DelegateCommand(ExecuteAddFileCommand);
            AddFolderCommand = new DelegateCommand(ExecuteAddFolderCommand);
            // Removing an item not in the list, or null, leaves the list unchanged.
            RemoveSourceCommand = new DelegateCommand<BackupSourceInfo>(x => SourceInfos.Remove(x));
            OkCommand = new DelegateCommand(ExecuteOkCommand);
            CancelCommand = new DelegateCommand(() => RequestClose?.Invoke(new LayDialogResult { Result = ButtonResult.Cancel }));
        }

        private void AddSource(BackupSourceInfo source)
        {
            // 去重（按UUID判断）
            if (!SourceInfos.Any(x => x.UUID == source.UUID))
            {
                SourceInfos.Add(source);
            }
        }

        private void ExecuteAddFileCommand()
        {
            var dialog = new OpenFileDialog { Multiselect = true, Title = "选择备份文件" };
            // ShowDialog returns a nullable bool, so a dismissed dialog adds nothing.
            if (dialog.ShowDialog() == true)
            {
                foreach (var file in dialog.FileNames)
                {
                    // Type 0 marks a single file and 1 a folder, the codes BackupExecuteService
                    // checks.
                    AddSource(new BackupSourceInfo(file, 0));
                }
            }
        }

        private void ExecuteAddFolderCommand()
        {
            var dialog = new OpenFolderDialog { Multiselect = true, Title = "选择备份文件夹" };
            if (dialog.ShowDialog() == true)
            {
                foreach (var folder in dialog.FolderNames)
                {
                    AddSource(new BackupSourceInfo(folder, 1));
                }
            }
        }

        private void ExecuteOkCommand()
        {
            // A failed check shows a warning and returns without raising RequestClose, so the
            // dialog stays open.
            if (string.IsNullOrWhiteSpace(TaskName))
            {
                LayMessage.Warning("任务名称不能为空", Delay: 3);
                return;
            }
            if (SourceInfos.Count == 0)
            {
                LayMessage.Warning("请添加需要备份的文件或文件夹", Delay: 3);
                return;
            }
            if (_backupTask.TaskName != TaskName)
            {
                _backupTask.UpdateTaskName(TaskName);
            }
            // A new list built from the collection, so the task holds a snapshot rather than the
            // bound collection.
            _backupTask.SourceInfos = SourceInfos.ToList();
            _backupTask.UpdateModifyTime();

            var parameters = new LayDialogParameter();
            parameters.Add("BackupTask", _backupTask);
            RequestClose?.Invoke(new LayDialogResult { Result = ButtonResult.OK, Parameters = parameters });
        }

        /// <summary>
        /// Always true, so closing with the window's own button goes through and LayDialog reports
        /// Cancel.
        /// </summary>
        public bool CanCloseDialog() => true;

        public void OnDialogClosed() { }

        /// <summary>
        /// LayDialog calls this before the window binds, so Title is set in time for the window
        /// title.
        /// </summary>
        public void OnDialogOpened(ILayDialogParameter parameters)
        {
            Title = parameters.GetValue<string>("Title");
            _backupTask = parameters.GetValue<BackupTask>("BackupTask");
            TaskName = _backupTask.TaskName;
            // Cleared before filling, so the collection shows only this task's sources.
            SourceInfos.Clear();
            foreach (var source in _backupTask.SourceInfos)
            {
                SourceInfos.Add(source);
            }
        }
    }
}

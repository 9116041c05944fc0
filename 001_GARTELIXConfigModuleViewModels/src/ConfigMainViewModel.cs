/*
 * Shows the stored backup tasks as a checkable list and runs backup, restore, delete, add and edit
 * on them, one task at a time or as a batch over the checked items. InitLoad reads every task from
 * the cache service, wraps each in a ConfigItemModel and rebuilds ConfigItems on the UI
 * dispatcher. Add and edit open the same dialog with a BackupTask parameter, write the result back
 * to the cache on OK, then call InitLoad again. Backup, restore and delete run on background tasks
 * started with Task.Factory.StartNew, guarded by per-item busy flags, and report progress by
 * rewriting the item's tips text.
 */
using GARTELIX.BackupConfigModule.Navigation;
using GARTELIX.ConfigModule.Models;
using GARTELIX.ConfigModule.Services;
using GARTELIX.Domain.Constants;
using GARTELIX.Domain.Entities;
using GARTELIX.Domain.Exceptions;
using LayUI.Wpf.Enum;
using LayUI.Wpf.Global;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RalteRix.Shared.Extensions;
using RalteRix.Shared.Helpers;
using RalteRix.WPF.Navigation;
using ButtonResult = LayUI.Wpf.Enum.ButtonResult;

namespace GARTELIX.ConfigModule.ViewModels
{
    internal class ConfigMainViewModel : BindableBase
    {
        /// <summary>
        /// Runs backups and restores by task id and deletes a task's backed-up files; every long
        /// operation below goes through it.
        /// </summary>
        private BackupExecuteService? _backupExecuteService;

        private readonly IDialogService dialogService;

        /// <summary>
        /// Holds the task list: InitLoad reads from it, add and edit write to it, and delete
        /// persists it with SaveToFile.
        /// </summary>
        private ConfigCacheService? _backupConfigCacheService;


        /// <summary>
        /// Replaced as a whole by InitLoad on each reload, so views bound to the collection see a
        /// new instance after every add, edit or delete.
        /// </summary>
        private ObservableCollection<ConfigItemModel> _configItems = new ObservableCollection<ConfigItemModel>();
        public ObservableCollection<ConfigItemModel> ConfigItems
        {
            get { return _configItems; }
            set
            {
                // A new collection can change the count and the checked state, so the setter also
                // raises IsSelectedAll.
                SetProperty(ref _configItems, value);
                this.RaisePropertyChanged(nameof(IsSelectedAll));
            }
        }

        /// <summary>
        /// True only when the list is non-empty and every item is checked; with 3 items of which 2
        /// are checked it gives 2 == 3, false. An empty list gives false, not a vacuous true.
        /// </summary>
        public bool IsSelectedAll
        {
            get
            {
                if (ConfigItems.Count > 0)
                {
                    var selectedCount = ConfigItems.Where(x => x.IsChecked).Count();
                    return selectedCount == ConfigItems.Count;
                }
                else
                {
                    return false;
                }


            }
        }

        #region 未开发功能
        /// <summary>
        /// Bound to features not yet built; it only shows a placeholder notice.
        /// </summary>
        public ICommand UndevelopedCommand { get; set; }
        #endregion

        /// <summary>
        /// The parameter is nullable so a three-state checkbox can bind to it; null is handled as
        /// false in ExecuteSelectAllCommand.
        /// </summary>
        public DelegateCommand<bool?> SelectAllCommand { get; set; }
        public DelegateCommand<ConfigItemModel>? BackupCommand { get; set; }
        public DelegateCommand<ConfigItemModel> RestoreCommand { get; set; }
        public DelegateCommand SelectedItemsBackupCommand { get; set; } // 批量备份
        public DelegateCommand SelectedItemsRestoreCommand { get; set; } // 批量还原

        #region 添加备份
        public DelegateCommand? BackupAddCommand { get; set; }
        #endregion

        #region 编辑备份
        public DelegateCommand<ConfigItemModel> BackupUpdateCommand { get; set; }
        #endregion

        #region 删除备份
        public DelegateCommand<ConfigItemModel> BackupDeleteCommand { get; set; }
        #endregion

        /// <summary>
        /// The services must be stored before InitLoad runs at the end, because InitLoad reads the
        /// cache service and needs Application.Current to reach the UI dispatcher.
        /// </summary>
        public ConfigMainViewModel(
            IDialogService dialogService,
            ConfigCacheService backupConfigCacheService,
            BackupExecuteService backupExecuteService)
        {
            this.dialogService = dialogService;

            _backupExecuteService = backupExecuteService;
            _backupConfigCacheService = backupConfigCacheService;

            #region 未开发功能
            UndevelopedCommand = new DelegateCommand(ExecuteUndevelopedCommand);
            #endregion

            SelectAllCommand = new DelegateCommand<bool?>(ExecuteSelectAllCommand);
            BackupCommand = new DelegateCommand<ConfigItemModel>(ExecuteBackupCommand);
            RestoreCommand = new DelegateCommand<ConfigItemModel>(ExecuteRestoreCommand);
            SelectedItemsBackupCommand = new DelegateCommand(ExecuteSelectedItemsBackupCommand);
            SelectedItemsRestoreCommand = new DelegateCommand(ExecuteSelectedItemsRestoreCommand);
            BackupAddCommand = new DelegateCommand(ExecuteBackupAddCommand);
            BackupUpdateCommand = new DelegateCommand<ConfigItemModel>(ExecuteBackupUpdateCommand);
            BackupDeleteCommand = new DelegateCommand<ConfigItemModel>(ExecuteBackupDeleteCommand);

            InitLoad();
        }

        #region 添加备份
        /// <summary>
        /// Opens the add dialog with no preselected files, so AddBackupTask builds an empty task
        /// with a time-stamped name.
        /// </summary>
        private void ExecuteBackupAddCommand()
        {
            AddBackupTask();
        }

        /// <summary>
        /// fileNames lets a caller pre-fill the new task's sources. The dialog receives the task
        /// under the "BackupTask" key and hands the edited task back under the same key.
        /// </summary>
        public void AddBackupTask(string[]? fileNames = null)
        {
            LayDialogParameter param = new LayDialogParameter();
            param.Add("Title", "新建备份任务");
            param.Add("IsModel", "Title");
            // With null or empty fileNames the default name is the prefix followed by the current
            // time as yyyyMMddHHmmss, so two tasks made in the same second get the same name.
            if (fileNames.IsNullOrZero())
            {
                param.Add("BackupTask", new BackupTask($"备份任务{DateTime.Now:yyyyMMddHHmmss}", true));
            }
            else
            {
                // The name comes from the parent folder of the first file only: for
                // "C:\Data\Docs\a.txt" GetDirectoryName gives "C:\Data\Docs" and
                // DirectoryInfo.Name gives "Docs". Each path becomes one BackupSourceInfo.
                BackupTask backupTask = new BackupTask(new DirectoryInfo(Path.GetDirectoryName(fileNames[0])).Name, true, fileNames?.Select(x => new BackupSourceInfo(x)).ToList());
                // Sources are reordered by SourceType, highest value first, before the dialog
                // shows them.
                backupTask.SourceInfos = backupTask.SourceInfos.OrderByDescending(x => x.SourceType).ToList();
                param.Add("BackupTask", backupTask);
            }

            LayDialog.ShowDialogWindow(BackupNavigationConstants.BackupAddView, param, (result) =>
            {
                // Only OK changes anything; any other result leaves the cache and the list as they
                // were.
                if (result.Result == ButtonResult.OK)
                {
                    BackupTask task = result.Parameters.GetValue<BackupTask>("BackupTask");
                    _backupConfigCacheService.AddTask(task);
                    LayMessage.Success("添加备份任务成功", Delay: 3);
                    // Reload after adding so the new task appears as a fresh ConfigItemModel.
                    InitLoad();
                }
            }, NavigationConstants.CustomDialogWindowName);
        }

        #endregion

        #region 编辑备份
        /// <summary>
        /// Edits a task in the same dialog used for adding, then stores the result with UpdateTask.
        /// </summary>
        private void ExecuteBackupUpdateCommand(ConfigItemModel model)
        {
            LayDialogParameter param = new LayDialogParameter();
            param.Add("Title", $"修改备份任务");
            param.Add("BackupTask",
                model.AppConfig.DeepCopy());

            LayDialog.ShowDialogWindow(BackupNavigationConstants.BackupAddView, param, (result) =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    BackupTask task = result.Parameters.GetValue<BackupTask>("BackupTask");
                    _backupConfigCacheService.UpdateTask(task);
                    // The rebuilt list replaces the item that was edited, so no wrapper keeps the
                    // old AppConfig.
                    InitLoad();
                    LayMessage.Success("修改备份任务成功", Delay: 3);
                }
            }, NavigationConstants.CustomDialogWindowName);
        }
        #endregion       

        /// <summary>
        /// Deletes a task's backed-up files after a confirmation, then saves the cache and reloads
        /// the list. The work runs on a background task, so the reload inside it goes through the
        /// dispatcher in InitLoad.
        /// </summary>
        private void ExecuteBackupDeleteCommand(ConfigItemModel model)
        {
            LayDiglogHelper.ShowDialog("删除本备份任务会同时已备份的全部文件\r\n且本操作不可逆，请问是否继续？", result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    // A task in the middle of a backup is left alone, and the user gets no message
                    // about it.
                    if (model.IsBackupBusy)
                    {
                        return;
                    }
                    Task.Factory.StartNew(async () =>
                    {

                        try
                        {
                            // The removal is keyed by TaskId.
                            var failedCount = _backupExecuteService.DeleteBackupFiles(model.AppConfig.TaskId);
                            // A positive failedCount counts files that could not be removed. The user
                            // is offered to open the task folder under BackupRootPath to delete
                            // them by hand, and the flow still goes on to save and report success.
                            if (failedCount > 0)
                            {
                                LayDiglogHelper.ShowDialog("部分文件删除失败，请手动删除", openFolderResult =>
                                {
                                    if (openFolderResult.Result == ButtonResult.OK)
                                    {
                                        try
                                        {
                                            // The folder opened is BackupRootPath joined with the
                                            // TaskId.
                                            var path = PathHelper.Combine(new[] { BackupConst.BackupRootPath, model.AppConfig.TaskId });
                                            // UseShellExecute lets the shell open the directory
                                            // path in the system file browser instead of trying to
                                            // run it as a program.
                                            var psi = new System.Diagnostics.ProcessStartInfo
                                            {
                                                UseShellExecute = true,
                                                FileName = path,
                                                WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal
                                            };
                                            System.Diagnostics.Process.Start(psi);
                                        }
                                        catch (Exception ex)
                                        {
                                            // An error while opening the folder is only shown as a
                                            // message; the delete flow carries on.
                                            LayMessage.Error(ex.Message, Delay: 3);
                                        }
                                    }
                                });
                            }

                            // The cache is saved whether or not some files failed to delete.
                            _backupConfigCacheService.SaveToFile();

                            model.RaisePropertyChanged();
                            LayMessage.Success($"{model.AppConfig.TaskName} -> 删除成功", Delay: 3);
                            InitLoad();
                        }
                        catch (BackupExecuteException ex)
                        {
                            LayMessage.Error($"{model.AppConfig.TaskName} -> 删除失败：{ex.Message}", Delay: 3);
                        }
                        catch (Exception ex)
                        {
                            LayMessage.Error($"{model.AppConfig.TaskName} -> 删除异常：{ex.Message}", Delay: 3);
                        }
                    });


                }
            });

        }


        #region 未开发功能

        /// <summary>
        /// Shows the same placeholder text twice: once as a short toast and once as a dialog.
        /// </summary>
        private void ExecuteUndevelopedCommand()
        {
            LayMessage.Default("开发中，敬请期待...", Delay: 3);
            LayDiglogHelper.ShowDialog("开发中，敬请期待");
        }
        #endregion

        /// <summary>
        /// Backs up one task after a confirmation, showing progress in BackupBusyTips.
        /// </summary>
        private void ExecuteBackupCommand(ConfigItemModel model)
        {
            LayDiglogHelper.ShowDialog("请确认是否要备份？", result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    // A second confirmation on an item already backing up does nothing.
                    if (model.IsBackupBusy)
                    {
                        return;
                    }

                    // The flag is set on the calling thread before the background work starts, so
                    // a repeat click that arrives before the work begins is already turned away.
                    model.IsBackupBusy = true;
                    model.BackupBusyTips = "备份中...";
                    Task.Factory.StartNew(async () =>
                    {

                        try
                        {
                            await _backupExecuteService.ExecuteBackupAsync(model.AppConfig.TaskId, (p) =>
                            {
                                // The service reports a percentage; a report of 45 turns the tips
                                // into "备份(45%)".
                                model.BackupBusyTips = $"备份({p}%)";
                            });
                            model.RaisePropertyChanged();
                            LayMessage.Success($"{model.AppConfig.TaskName} -> 备份完成", Delay: 3);
                        }
                        catch (BackupExecuteException ex)
                        {
                            LayMessage.Error($"{model.AppConfig.TaskName} -> 备份失败：{ex.Message}", Delay: 3);
                        }
                        catch (Exception ex)
                        {
                            LayMessage.Error($"{model.AppConfig.TaskName} -> 备份异常：{ex.Message}", Delay: 3);
                        }
                        finally
                        {
                            // Cleared in finally, so a failed backup does not leave the item
                            // locked as busy.
                            model.IsBackupBusy = false;
                        }
                    });
                }
            });

        }

        /// <summary>
        /// Restores one task from its most recent backup version, showing progress in
        /// RestoreBusyTips.
        /// </summary>
        private void ExecuteRestoreCommand(ConfigItemModel model)
        {
            LayDiglogHelper.ShowDialog("请确认是否要还原？", result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    // Only the restore flag is checked here, so a restore can start while a backup
                    // of the same item is running.
                    if (model.IsRestoreBusy)
                    {
                        return;
                    }

                    model.IsRestoreBusy = true;
                    model.RestoreBusyTips = "还原中...";
                    Task.Factory.StartNew(async () =>
                    {

                        try
                        {
                            // GetLastBackupVersion picks which stored version is restored; earlier
                            // versions cannot be chosen from this command.
                            await _backupExecuteService.RestoreBackupAsync(model.AppConfig.TaskId, model.AppConfig.GetLastBackupVersion(), (p) =>
                            {
                                model.RestoreBusyTips = $"还原({p}%)";
                            });
                            model.RaisePropertyChanged();
                            LayMessage.Success($"{model.AppConfig.TaskName} -> 还原完成", Delay: 3);
                        }
                        catch (BackupExecuteException ex)
                        {
                            LayMessage.Error($"{model.AppConfig.TaskName} -> 还原失败：{ex.Message}", Delay: 3);
                        }
                        catch (Exception ex)
                        {
                            LayMessage.Error($"{model.AppConfig.TaskName} -> 还原异常：{ex.Message}", Delay: 3);
                        }
                        finally
                        {
                            model.IsRestoreBusy = false;
                        }
                    });



                }
            });


        }

        // 批量备份选中项
        private void ExecuteSelectedItemsBackupCommand()
        {
            var selecteditems = ConfigItems.Where(x => x.IsChecked).ToList();
            if (selecteditems.IsNullOrZero())
            {
                LayMessage.Warning("请选择最少一项任务进行备份", Delay: 3);
                return;
            }
            LayDiglogHelper.ShowDialog("请确认是否要批量备份选择项？", result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    // Items are backed up one after another, each awaited before the next begins,
                    // and each failure is recorded rather than stopping the batch.
                    _ = Task.Factory.StartNew(async () =>
                    {
                        // Keyed by each item's BackupTask and read after the loop to build a
                        // single report, with one line per failed task.
                        Dictionary<BackupTask, string> DicAppError = new Dictionary<BackupTask, string>();
                        foreach (var model in selecteditems)
                        {
                            if (model.IsBackupBusy)
                            {
                                // A busy task is skipped; the rest of the batch goes on.
                                continue;
                            }
                            model.IsBackupBusy = true;
                            model.BackupBusyTips = "备份中...";
                            try
                            {
                                await _backupExecuteService.ExecuteBackupAsync(model.AppConfig.TaskId, (p) =>
                                {
                                    // Percentages under 100 update the tips; a final 100 is not
                                    // written, so the last shown value stays below it until the
                                    // busy flag clears.
                                    if (p < 100)
                                    {
                                        model.BackupBusyTips = $"备份({p}%)";
                                    };
                                });
                                model.RaisePropertyChanged();
                            }
                            catch (BackupExecuteException ex)
                            {
                                DicAppError.Add(model.AppConfig, $"备份失败：{ex.Message}");
                            }
                            catch (Exception ex)
                            {
                                DicAppError.Add(model.AppConfig, $"备份异常：{ex.Message}");
                            }
                            finally
                            {
                                model.IsBackupBusy = false;
                            }
                        }
                        if (DicAppError.Count > 0)
                        {
                            StringBuilder builder = new StringBuilder();
                            foreach (var item in DicAppError)
                            {
                                builder.AppendLine($"{item.Key.TaskName} -> {item.Value}");
                            }
                            // All failures are shown together in one dialog, and the success toast
                            // appears only when no task failed; skipped busy items are not counted
                            // as failures.
                            LayDiglogHelper.ShowDialog(builder.ToString(), "批量备份");
                        }
                        else
                        {
                            LayMessage.Success("批量备份完成", Delay: 3);
                        }
                    });

                }
            });


        }



        // 批量还原选中项
        private void ExecuteSelectedItemsRestoreCommand()
        {
            var selecteditems = ConfigItems.Where(x => x.IsChecked).ToList();
            if (selecteditems.IsNullOrZero())
            {
                LayMessage.Warning("请选择最少一项任务进行还原", Delay: 3);
                return;
            }
            LayDiglogHelper.ShowDialog("请确认是否要批量还原选择项？", result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    _ = Task.Factory.StartNew(async () =>
                    {
                        Dictionary<BackupTask, string> DicAppError = new Dictionary<BackupTask, string>();
                        foreach (var model in selecteditems)
                        {
                            // A task already restoring or backing up is skipped; the rest go on.
                            if (model.IsRestoreBusy || model.IsBackupBusy)
                            {
                                continue;
                            }
                            model.IsRestoreBusy = true;
                            model.RestoreBusyTips = "还原中...";
                            try
                            {
                                // Each restore is awaited before the next starts, so only one
                                // restore from this batch runs at a time.
                                await _backupExecuteService.RestoreBackupAsync(model.AppConfig.TaskId, model.AppConfig.GetLastBackupVersion(), (p) =>
                                {
                                    model.RestoreBusyTips = $"还原({p}%)";
                                });
                                model.RaisePropertyChanged();
                            }
                            catch (BackupExecuteException ex)
                            {
                                DicAppError.Add(model.AppConfig, $"还原失败：{ex.Message}");
                            }
                            catch (Exception ex)
                            {
                                DicAppError.Add(model.AppConfig, $"还原异常：{ex.Message}");
                            }
                            finally
                            {
                                // Cleared per item in finally, so one failure does not leave that
                                // item blocked for later restores.
                                model.IsRestoreBusy = false;
                            }
                        }
                        if (DicAppError.Count > 0)
                        {
                            StringBuilder builder = new StringBuilder();
                            foreach (var item in DicAppError)
                            {
                                builder.AppendLine($"{item.Key.TaskName} -> {item.Value}");
                            }
                            // One line per failed task, in the order the tasks were processed.
                            LayDiglogHelper.ShowDialog(builder.ToString(), "批量还原");
                        }
                        else
                        {
                            LayMessage.Success("批量还原完成", Delay: 3);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Each assignment to IsChecked fires the item handler added in InitLoad, so IsSelectedAll
        /// is raised once per item.
        /// </summary>
        private void ExecuteSelectAllCommand(bool? isChecked)
        {
            foreach (var item in ConfigItems)
            {
                item.IsChecked = isChecked ?? false;
            }
        }

        /// <summary>
        /// Builds new wrappers from the cache every time, so check marks and busy flags on the old
        /// items are not carried over to the new list.
        /// </summary>
        private void InitLoad()
        {
            List<BackupTask> backups = _backupConfigCacheService.GetAllTasks();
            List<ConfigItemModel> list = new List<ConfigItemModel>();
            foreach (BackupTask backup in backups)
            {
                ConfigItemModel configItemModel = new ConfigItemModel
                {
                    AppConfig = backup,
                };
                // Each wrapper gets its own handler so that toggling any single checkbox
                // re-evaluates IsSelectedAll.
                configItemModel.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(ConfigItemModel.IsChecked))
                    {
                        this.RaisePropertyChanged(nameof(IsSelectedAll));
                    }
                };
                list.Add(configItemModel);
            }
            // Invoke is needed because InitLoad is also called from the background delete task,
            // and the bound collection must be changed on the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The old collection is emptied first, so views still bound to it show no stale
                // rows, before the setter swaps in the new collection and raises IsSelectedAll.
                ConfigItems.Clear();
                ConfigItems = new ObservableCollection<ConfigItemModel>(list);
            });
        }
    }
}

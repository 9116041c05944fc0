/*
 * Abstract base for Prism view models that takes shared services from the container and adds UI
 * helpers. The message helpers marshal to the WPF dispatcher, translate text through the language
 * service and open LayUI dialogs under "RootDialogToken". ShowLoading, HideLoading and doTaskCmd
 * all set BtnIsLoading and publish GlobalLoadingEvent with a (flag, text) tuple, so a loading
 * state started by ShowLoading also makes doTaskCmd drop calls until HideLoading runs. The
 * navigation members confirm requests, keep the view alive and decline reuse by default.
 */
using Layui.Core.CustomEvent;
using Layui.Core.Log;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Layui.Core.Base
{
    public abstract class LayuiViewModelBase : BindableBase, INavigationAware, IRegionMemberLifetime,IConfirmNavigationRequest
    {
        public  IRegionManager Region;

        public IDialogService Dialog;

        public IEventAggregator Event;

        public ILayLogger Logger;

        public IContainerExtension Container;

        /// <summary>
        /// Static, so each container-built instance overwrites the value that all view models see.
        /// The parameterless constructor leaves this and the instance fields unset; ShowLoading,
        /// HideLoading and doTaskCmd check Event for null before publishing.
        /// </summary>
        public static ILayLanguage language;

        public LayuiViewModelBase() { }
        public LayuiViewModelBase(IContainerExtension container)
        {
            language = container.Resolve<ILayLanguage>();
            Region = container.Resolve<IRegionManager>();
            Dialog = container.Resolve<IDialogService>();
            Event = container.Resolve<IEventAggregator>();
            Logger = container.Resolve<ILayLogger>();
            Container = container;
        }

        #region 加载事件
         
        public class OpenWinEvent : PubSubEvent<string> { }

        /// <summary>
        /// A process-wide static event, separate from GlobalLoadingEvent: SetGlobalLoading passes
        /// the flag to any attached handlers and does nothing when there are none.
        /// </summary>
        public static class EventBus
        {
            public static event Action<bool> GlobalLoadingChanged;

            public static void SetGlobalLoading(bool isLoading)
            {
                GlobalLoadingChanged?.Invoke(isLoading);
            }
        }

        private DelegateCommand _LoadedCommand;


        /// <summary>
        /// Created on first access and then reused; it calls the virtual ExecuteLoadedCommand,
        /// which is empty here for derived view models to override.
        /// </summary>
        public DelegateCommand LoadedCommand =>
            _LoadedCommand ?? (_LoadedCommand = new DelegateCommand(ExecuteLoadedCommand));

        public virtual void ExecuteLoadedCommand()
        {


        }

        #endregion

        #region 消息提示

        /// <summary>
        /// Both the message and the title are passed to the language service as keys; "error" picks
        /// the error title and any other type, null included, picks the notice title.
        /// Dispatcher.Invoke blocks the caller until the delegate has run on the UI thread.
        /// </summary>
        public void ShowMessage(string type,string message)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (type == "error")
                {
                    LayUI.Wpf.MessageBox.CustomMessageBox.Show(language.GetValue(message).ToString(), language.GetValue("错误提示").ToString(),
                    LayUI.Wpf.MessageBox.MessageBoxButton.OK);
                }
                else
                {
                    LayUI.Wpf.MessageBox.CustomMessageBox.Show(language.GetValue(message).ToString(), language.GetValue("温馨提示").ToString(),
                    LayUI.Wpf.MessageBox.MessageBoxButton.OK);
                }
            });
        }

        /// <summary>
        /// Off the UI thread the method calls itself through Dispatcher.Invoke and returns that
        /// result. On the UI thread the callback maps Yes to true and No to false, and leaves
        /// Cancel or any other result as null; the method returns whatever result holds once
        /// ShowDialog returns, which is null if the callback has not run by then.
        /// </summary>
        public bool? ShowDialogMessage(string message, string title, bool isModel)
        {
            bool? result = null;
            var dispatcher = Application.Current?.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                // 使用WPF的Dispatcher.Invoke进行阻塞式调用，并返回对话框结果
                return System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {

                    return ShowDialogMessage(message, title,isModel);
                
                });
            }

            LayUI.Wpf.Global.LayDialogParameter parameters = new();
            parameters.Add("IsModel", isModel);
            parameters.Add("Title", title);
            parameters.Add("Message", message);
            LayUI.Wpf.Global.LayDialog.ShowDialog("DialogMessageView", parameters, dialogResult =>
            {
                switch (dialogResult.Result)
                {
                    case LayUI.Wpf.Enum.ButtonResult.Yes:
                        result = true;
                        break;
                    case LayUI.Wpf.Enum.ButtonResult.No:
                        result = false;
                        break;
                    case LayUI.Wpf.Enum.ButtonResult.Cancel:
                        break;
                    default:
                        break;
                }

            },"RootDialogToken");

            return result;
        }


        public void ShowDialogMessage(string message, string title = "", int autoCloseMilliseconds = 0, Action onClosed = null)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ShowDialogMessage(message, title, autoCloseMilliseconds, onClosed);

                });
                return;
            }

            // Clears BtnIsLoading and publishes the loading event first, so the global loading
            // indicator is turned off before the message appears.
            HideLoading("");

            LayUI.Wpf.Global.LayDialogParameter parameters = new();
            parameters.Add("IsModel", true);
            parameters.Add("ShowProgress", false);
            parameters.Add("Message", message);
            parameters.Add("Title", title);
            parameters.Add("Btn", new string[] { });
            parameters.Add("Buttons", null);
            parameters.Add("ShowOKButton", false);
            parameters.Add("ShowCancelButton", false);
            parameters.Add("HideFooter", true);
            parameters.Add("CssClass", "no-dialog-buttons"); // 添加自定义CSS类名

            // The timer fires once (AutoReset false) on a pool thread, so closing and disposal go
            // through the dispatcher. For example, 3000 closes whatever dialog holds
            // "RootDialogToken" about three seconds later. Zero or a negative value starts no
            // timer.
            if (autoCloseMilliseconds > 0)
            {
                var timer = new System.Timers.Timer(autoCloseMilliseconds);
                timer.AutoReset = false;
                timer.Elapsed += (sender, e) =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        LayUI.Wpf.Global.LayDialog.Close("RootDialogToken");
                        timer.Dispose();
                    });
                };
                timer.Start();
            }

            LayUI.Wpf.Global.LayDialog.ShowDialog("DialogMessageView", parameters, result =>
            {
                // 回调
                onClosed?.Invoke();
            },"RootDialogToken");
        }

        /// <summary>
        /// Closes whichever dialog is open under "RootDialogToken", the message dialogs above
        /// included.
        /// </summary>
        public void HideLoadingDialog()
        {
            LayUI.Wpf.Global.LayDialog.Close("RootDialogToken");
        }

        #endregion

        #region 加载中

        /// <summary>
        /// 导航取消
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <param name="continuationCallback"></param>
        public virtual void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Allows every navigation; an override can pass false to keep the user on this view.
            continuationCallback(true);
        }
 


        /// <summary>
        /// 页面保存
        /// </summary>
        public bool KeepAlive { 
            get => true;
        }

        /// <summary>
        /// Returning false tells Prism not to reuse an existing view instance, so each navigation
        /// request to this view creates a new one.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext) => false;

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// Sets the flag before publishing so that handlers and bindings see the same value; while
        /// it stays true, doTaskCmd ignores calls until HideLoading clears it.
        /// </summary>
        public void ShowLoading(string message)
        {
           BtnIsLoading = true;
            if (Event != null)
            {
                Event.GetEvent<GlobalLoadingEvent>().Publish((BtnIsLoading, message));
            }
        }
        public void HideLoading(string message)
        {
            BtnIsLoading = false;
            if (Event != null)
            {
                Event.GetEvent<GlobalLoadingEvent>().Publish((BtnIsLoading, message));
            }
        }

        private bool _BtnIsLoading = false;

        public bool BtnIsLoading { get { return _BtnIsLoading; } set { SetProperty(ref _BtnIsLoading, value); } }

        /// <summary>
        /// Holds the cancellation source for the run in progress; doTaskCmd creates a new one for
        /// each run and sets it to null in its finally block.
        /// </summary>
        public CancellationTokenSource _currentTaskCts;
        /// <summary>
        /// Being async void, it cannot be awaited and callers never see its exceptions; failures
        /// are caught here and shown as a message. A run sets the flag, can publish the loading
        /// event with name as its text, runs action on the thread pool, reports the outcome and
        /// clears the flag.
        /// </summary>
        public   async void doTaskCmd(string name,Func<Task> action, string intro = "",bool showGlobalLoading = true)
        {
            if (BtnIsLoading)
            {
                Debug.WriteLine($"[{name}]指令操作被忽略，因为已有任务在执行");
                return;
            }

            BtnIsLoading = true;

            if (showGlobalLoading)
            {
                if (Event != null)
                {
                    Event.GetEvent<GlobalLoadingEvent>().Publish((BtnIsLoading, name));
                }
            }

            _currentTaskCts = new CancellationTokenSource();

            try
            {
                Debug.WriteLine($"----- 开始任务: {name} -----");

                // The token only stops Task.Run from starting the delegate if cancellation comes
                // first; action itself is not given the token, so cancelling does not interrupt an
                // action that is already running.
                await Task.Run(async () =>
                {
                    await action();
                }, _currentTaskCts.Token);

                Debug.WriteLine($"----- 任务成功: {name} -----");
            }
            catch (OperationCanceledException)
            {
                ShowMessage("info", "操作已取消");
                Debug.WriteLine($"----- 任务取消: {name} ----- ");
            }
            catch (Exception ex)
            {
                ShowMessage("error", ex.Message ?? "");
                Debug.WriteLine($"----- 任务错误: {ex.Message} ----- ");
                Debug.WriteLine($"----- 任务出错: {name}-{ex.Message}-----");
            }
            finally
            {
                // Cleared first, so a CancelCurrentTask call from this point on does nothing.
                _currentTaskCts = null;

                // 确保在UI线程更新状态
                Application.Current.Dispatcher.Invoke(() =>
                {
                    BtnIsLoading = false;
                    if (showGlobalLoading)
                    {
                        if (Event != null)
                        {
                            Event.GetEvent<GlobalLoadingEvent>().Publish((BtnIsLoading, name));
                        }
                    }

                });
            }

        }

        public void CancelCurrentTask()
        {
            // Null means no run is in progress; the second check turns repeated calls into no-ops.
            if (_currentTaskCts != null && !_currentTaskCts.IsCancellationRequested)
            {
                _currentTaskCts.Cancel();
                Debug.WriteLine($"正在取消当前任务");
            }
        }



        #endregion


        #region Connect

        public List<string> GetPageKeysBySerial()
        {
            return new List<string>() { "StatusView" ,"MultidynamicContrastView"
,"BlackBoxView"};
        }
        #endregion
    }
}

/*
 * Starts a dedicated, named Thread instead of using the pool, sets its background flag and
 * priority, and returns it already running. Both overloads wrap the work the same way: exceptions
 * go to the caller's callback or else to the console. A cancellable token is registered so that
 * cancelling it interrupts the thread. An interrupt caused by that cancellation ends the thread
 * without reporting an error. The second overload differs only in passing a state object to the
 * action. When no name is given, a short random name is generated.
 */
using SYDENOR.Common.CommonExtensions;
using System;
using System.Threading;

namespace SYDENOR.Common
{
    /// <summary>
    /// 单线程工具类
    /// </summary>
    public static class ThreadUtils
    {
        /// <summary>
        /// 启动一个带线程名的独立线程执行指定任务
        /// </summary>
        /// <param name="action">线程要执行的任务</param>
        /// <param name="threadName">自定义线程名（默认：Thread_随机6位编号）</param>
        /// <param name="isBackground">是否设为后台线程（默认：true）</param>
        /// <param name="priority">线程优先级（默认：Normal）</param>
        /// <param name="cancellationToken">可选的取消令牌，取消时终止线程</param>
        /// <param name="onException">自定义异常处理逻辑（可选）</param>
        /// <returns>启动后的线程实例</returns>
        /// <exception cref="ArgumentNullException">当任务为空时抛出</exception>
        public static Thread StartNamedThread(Action action, string threadName = null, bool isBackground = true,
            ThreadPriority priority = ThreadPriority.Normal, CancellationToken cancellationToken = default, Action<Exception> onException = null)
        {
            // 校验核心参数
            if (action == null)
                throw new ArgumentNullException(nameof(action), "线程执行任务不能为空");

            // 处理默认线程名
            string actualThreadName = GetActualThreadName(threadName);

            // 封装线程执行逻辑（捕获异常+支持取消）
            Thread thread = null;
            // The thread variable is assigned before Start, so by the time the body runs the
            // cancellation callback can refer to it.
            thread = new Thread(() =>
            {
                try
                {
                    // 注册取消回调（中断线程）
                    CancellationTokenRegistration registration = default;
                    // A default token cannot be cancelled, so no registration is made. Disposing
                    // the default registration in the using statement does nothing.
                    if (cancellationToken.CanBeCanceled)
                    {
                        // Interrupt only takes effect when the thread blocks (Sleep, Wait, Join);
                        // purely CPU-bound code keeps running. The registration is disposed when
                        // action ends.
                        registration = cancellationToken.Register(() =>
                        {
                            // Register runs the callback at once on this thread if the token is
                            // already cancelled. In that case the thread interrupts itself, and
                            // its first blocking call throws.
                            if (thread != null && thread.IsAlive)
                            {
                                thread.Interrupt();
                            }
                        });
                    }

                    // 执行任务
                    using (registration)
                        action();
                }
                catch (ThreadInterruptedException) when (cancellationToken.IsCancellationRequested)
                {
                    // 主动停止线程，不抛异常
                }
                catch (Exception ex)
                {
                    // 异常处理
                    if (onException != null)
                        onException(ex);
                    else
                        HandleExceptionDefault(actualThreadName, ex);
                }
            });

            // 配置线程属性
            thread.Name = actualThreadName; // 设置线程名称
            // A background thread does not keep the process alive after all foreground threads
            // have ended.
            thread.IsBackground = isBackground; // 前台/后台线程
            // Name, background flag and priority must all be set before Start.
            thread.Priority = priority;     // 线程优先级

            // 启动线程
            thread.Start();
            // The thread is returned already started, so callers can Join it or check IsAlive.
            return thread;
        }

        /// <summary>
        /// 启动带参数和线程名的独立线程执行任务
        /// </summary>
        /// <typeparam name="T">参数类型</typeparam>
        /// <param name="action">线程要执行的任务（带参数）</param>
        /// <param name="state">传递给任务的参数</param>
        /// <param name="threadName">自定义线程名（默认：Thread_随机6位编号）</param>
        /// <param name="isBackground">是否设为后台线程（默认：true）</param>
        /// <param name="priority">线程优先级（默认：Normal）</param>
        /// <param name="onException">异常处理器（默认打印到控制台）</param>
        /// <returns>启动后的线程实例</returns>
        public static Thread StartNamedThread(
            Action<object> action,
            object state,
            string threadName = null,
            bool isBackground = true,
            ThreadPriority priority = ThreadPriority.Normal,
            CancellationToken cancellationToken = default,
            Action<Exception> onException = null)
        {
            // 校验核心参数
            if (action == null)
                throw new ArgumentNullException(nameof(action), "线程执行任务不能为空");

            // 处理默认线程名
            string actualThreadName = GetActualThreadName(threadName);

            // 封装线程执行逻辑（捕获异常+支持取消）
            Thread thread = null;

            // Same wrapping as the overload without state, except that state is handed to the
            // action.
            thread = new Thread(() =>
            {
                try
                {
                    // Registration follows the same rules: none is made for a default token, and
                    // an already-cancelled token interrupts at once.
                    CancellationTokenRegistration registration = default;
                    if (cancellationToken.CanBeCanceled)
                    {
                        registration = cancellationToken.Register(() =>
                        {
                            if (thread != null && thread.IsAlive)
                            {
                                thread.Interrupt();
                            }
                        });
                    }
                    // The registration is disposed when the action returns or throws, so a later
                    // cancellation no longer interrupts this thread.
                    using (registration)
                        action(state); // 执行任务
                }
                catch (ThreadInterruptedException) when (cancellationToken.IsCancellationRequested)
                {
                }
                catch (Exception ex)
                {
                    // Interrupts that do not come from this token's cancellation reach this branch
                    // like any other exception.
                    if (onException != null)
                        onException(ex);
                    else
                        HandleExceptionDefault(actualThreadName, ex);
                }
            });

            // 配置线程属性
            thread.Name = actualThreadName; // 设置线程名称
            // Defaults to true, so the process can exit while this thread is still running.
            thread.IsBackground = isBackground; // 前台/后台线程
            thread.Priority = priority;     // 线程优先级

            // 启动线程
            thread.Start();
            return thread;
        }

        /// <summary>
        /// 获取实际线程名（为空时生成随机线程名）
        /// </summary>
        /// <param name="inputName">输入的线程名</param>
        /// <returns>输入的线程名或随机生成的线程名</returns>
        private static string GetActualThreadName(string inputName)
        {
            // Only null or empty input is replaced. A name made only of whitespace is kept as
            // given.
            if (!string.IsNullOrEmpty(inputName))
                return inputName;

            // 生成随机短编号，避免线程名重复
            string randomCode = Guid.NewGuid().ToString("N").Substring(0, 6);
            // 组装最终线程名
            return $"Thread_{randomCode}";
        }

        /// <summary>
        /// 默认异常处理
        /// </summary>
        private static void HandleExceptionDefault(string threadName, Exception ex)
        {
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] 线程 {threadName} 执行异常：{ex.Message}\n堆栈信息：{ex.StackTrace}");
        }
    }
}

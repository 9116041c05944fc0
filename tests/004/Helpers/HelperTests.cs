/*
 * Exercises the shared helpers one at a time: the Config.ini key store, epoch timestamps, the
 * log4net-backed LayLogger, the dated file log, named threads, named task-pool counters, Clamp,
 * the DatalinkThrottle change event and DeviceData ordering. Tests that touch a shared file,
 * logger or singleton save the prior state and restore it in a finally block, so the order tests
 * run in does not matter. The console tests join the "Console" collection because they swap the
 * process-wide Console.Out.
 */
using Layui.Core.AppHelper;
using Layui.Core.Log;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using SYDENOR.Common;
using SYDENOR.Common.CommonDevice.EntityOut;
using SYDENOR.Common.CommonExtensions;
using SYDENOR.CommonDevice;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests.SYDENOR.Helpers
{
    public class HelperTests
    {
        [Fact]
        public void ConfigHelper_ReadsUpdatesAndAppendsKeys()
        {
            // ConfigHelper reads and writes this Config.ini beside the test binaries, as the line
            // check below shows. Its bytes are saved first so the finally block can put the file
            // back exactly, which means the file must already exist.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.ini");
            // A key made unique with a fresh GUID cannot be present, so a missing key must come
            // back as null rather than throw.
            Assert.Null(ConfigHelper.ReadValue("url" + Guid.NewGuid()));
            byte[] before = File.ReadAllBytes(file);
            try
            {
                ConfigHelper.WriteValue("url", "http://127.0.0.1/?a=b");
                ConfigHelper.WriteValue("port", "80");
                // Writing url a second time replaces its line in place. The last two lines end up
                // as url=x=y then port=80, so url kept the position of its first write and port
                // was appended after it. The value itself contains '=', and it still reads back
                // whole.
                ConfigHelper.WriteValue("url", "x=y");
                Assert.Equal("x=y", ConfigHelper.ReadValue("url"));
                Assert.Equal("80", ConfigHelper.ReadValue("port"));
                // "ur" is a leading part of "url", so getting null here shows that lookup matches
                // the whole key only.
                Assert.Null(ConfigHelper.ReadValue("ur"));
                Assert.Equal(new[] { "url=x=y", "port=80" }, File.ReadAllLines(file).Skip(File.ReadAllLines(file).Length - 2));
            }
            finally
            {
                File.WriteAllBytes(file, before);
            }
        }

        [Fact]
        public void DateTimeToTimestamp_CountsFromTheUnixEpochInUtc()
        {
            // This is 1 s 500 ms after the epoch. The seconds call gives 1, dropping the half
            // second rather than rounding it up, and the milliseconds call gives 1500.
            var utc = new DateTime(1970, 1, 1, 0, 0, 1, 500, DateTimeKind.Utc);
            Assert.Equal((1L, 1500L), (DateTimeToTimestamp.ToTimestampSeconds(utc), DateTimeToTimestamp.ToTimestampMilliseconds(utc)));
            var local = new DateTime(2024, 6, 1, 12, 0, 0, DateTimeKind.Local);
            // A Local time is moved to UTC before counting, so it matches its own ToUniversalTime.
            // The next check shows that an Unspecified time with the same clock reading is treated
            // as Local.
            Assert.Equal(DateTimeToTimestamp.ToTimestampSeconds(local.ToUniversalTime()), DateTimeToTimestamp.ToTimestampSeconds(local));
            Assert.Equal(DateTimeToTimestamp.ToTimestampSeconds(local), DateTimeToTimestamp.ToTimestampSeconds(DateTime.SpecifyKind(local, DateTimeKind.Unspecified)));
        }

        [Fact]
        public void LayLogger_LogsEveryLevelUnderTheArrowLogger()
        {
            // LayLogger logs through the log4net repository of its own assembly, to the logger
            // named "==>". An in-memory appender is attached to that logger and its level is
            // forced to All, so every call is captured.
            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository(typeof(LayLogger).Assembly);
            var logger = (Logger)hierarchy.GetLogger("==>");
            var appender = new MemoryAppender();
            bool configured = hierarchy.Configured;
            logger.AddAppender(appender);
            logger.Level = Level.All;
            // log4net treats an unconfigured repository as disabled and drops its events, so
            // Configured is set for the test and put back afterwards.
            hierarchy.Configured = true;
            try
            {
                ILayLogger log = new LayLogger();
                var error = new InvalidOperationException("坏");
                log.Debug("d");
                log.Info("i");
                log.Warn("w");
                log.Error(error);
                var events = appender.GetEvents();
                Assert.All(events, e => Assert.Equal("==>", e.LoggerName));
                // Each call produces exactly one event at the matching level, in call order.
                Assert.Equal(new[] { Level.Debug, Level.Info, Level.Warn, Level.Error }, events.Select(e => e.Level));
                Assert.Equal(new[] { "d", "i", "w" }, events.Take(3).Select(e => e.RenderedMessage));
                // Error(exception) passes the exception object itself as the message, not its
                // text.
                Assert.Same(error, events[3].MessageObject);
            }
            finally
            {
                logger.RemoveAppender(appender);
                // A null level makes the logger inherit its parent's level again, as it did before
                // the test.
                logger.Level = null;
                hierarchy.Configured = configured;
            }
        }

        [Fact]
        public void WriteLog_AppendsEntriesToADatedFileUnderLog()
        {
            // A GUID subfolder keeps this run's file and its cleanup apart from any other log
            // folder.
            string sub = "t" + Guid.NewGuid().ToString("N");
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", sub);
            try
            {
                iError.WriteLog("第一行", sub);
                iError.WriteLog("第二行", sub, true);
                string text = "";
                // Each pass sleeps 100 ms, for up to 300 passes (30 s), until the second entry is
                // visible, because the file may be written only after WriteLog returns.
                for (int i = 0; i < 300 && !text.Contains("第二行"); i++)
                {
                    Thread.Sleep(100);
                    text = Directory.Exists(dir) ? string.Join("", Directory.GetFiles(dir, "*.txt").Select(File.ReadAllText)) : "";
                }
                // Each entry starts with a timestamp in 【】 brackets, formatted yyyy-MM-dd
                // HH:mm:ss.ffff. A blank line separates the first entry from the second.
                Assert.Matches(@"^【\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{4}】第一行\r?\n\r\n【[^】]+】第二行", text);
                // Both entries land in one file named yyyy-MM-dd.txt.
                Assert.Matches(@"^\d{4}-\d\d-\d\d\.txt$", Path.GetFileName(Directory.GetFiles(dir).Single()));
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void StartNamedThread_RunsNamedPassesStateReportsErrorsAndStopsOnCancel()
        {
            string name = null;
            // The second argument becomes Thread.Name. Join ensures the lambda has run before name
            // is read.
            ThreadUtils.StartNamedThread(() => name = Thread.CurrentThread.Name, "遥测").Join();
            Assert.Equal("遥测", name);
            object state = null;
            bool background = false;
            // The state overload hands 42 to the body and runs it as a background thread. With no
            // name given, the thread is called "Thread_" plus six lowercase hex digits.
            var thread = ThreadUtils.StartNamedThread(s => { state = s; background = Thread.CurrentThread.IsBackground; }, 42);
            thread.Join();
            Assert.Equal((42, true), (state, background));
            Assert.Matches("^Thread_[0-9a-f]{6}$", thread.Name);

            Exception error = null;
            // An exception thrown inside the body reaches the onException callback.
            ThreadUtils.StartNamedThread(() => throw new InvalidOperationException(), onException: e => error = e).Join();
            Assert.IsType<InvalidOperationException>(error);

            error = null;
            var cts = new CancellationTokenSource();
            var started = new ManualResetEventSlim();
            // The body sleeps forever. started makes sure cancellation hits a thread that is
            // already running. Cancelling must end the thread within 30 s without reporting
            // anything to onException.
            var sleeper = ThreadUtils.StartNamedThread(() => { started.Set(); Thread.Sleep(Timeout.Infinite); }, cancellationToken: cts.Token, onException: e => error = e);
            Assert.True(started.Wait(30000));
            cts.Cancel();
            Assert.True(sleeper.Join(30000));
            Assert.Null(error);
            // The cast picks the Action overload, which rejects a null body.
            Assert.Throws<ArgumentNullException>(() => ThreadUtils.StartNamedThread((Action)null));
        }

        [Fact]
        public void ThreadPoolUtils_CountsQueuedWorkAndReportsErrorsAndTimeouts()
        {
            // Pools are looked up by name, so a GUID name keeps this test's counts apart from any
            // other pool.
            string pool = "池" + Guid.NewGuid();
            var release = new ManualResetEventSlim();
            var done = new ManualResetEventSlim();
            // The task blocks on release, so it is counted as 1 for as long as it runs.
            ThreadPoolUtils.QueueTask(() => { release.Wait(); done.Set(); }, pool);
            Assert.Equal(1, ThreadPoolUtils.GetTaskCount(pool));
            Assert.Contains(pool, ThreadPoolUtils.GetAllPoolNames());
            Assert.Equal((pool, 1), (ThreadPoolUtils.GetMonitorInfo(pool).PoolName, ThreadPoolUtils.GetMonitorInfo(pool).CurrentTaskCount));
            release.Set();
            Assert.True(done.Wait(30000));
            // done is set inside the task before it fully finishes, so the test spins until the
            // count falls to 0 rather than asserting it at once.
            SpinWait.SpinUntil(() => ThreadPoolUtils.GetTaskCount(pool) == 0, 30000);
            Assert.Equal(0, ThreadPoolUtils.GetTaskCount(pool));

            // The three failing tasks may report in any order, so the test takes exactly three
            // errors and checks them by type.
            var errors = new BlockingCollection<Exception>();
            ThreadPoolUtils.QueueTask(() => throw new InvalidOperationException(), pool, errors.Add);
            // After 100 ms the token is cancelled. The callback receives a TimeoutException whose
            // message carries the limit, not the exception thrown inside the body.
            ThreadPoolUtils.QueueTaskWithTimeout(token => { token.WaitHandle.WaitOne(); token.ThrowIfCancellationRequested(); }, TimeSpan.FromMilliseconds(100), pool, errors.Add);
            // An exception thrown after an await in an async task is still caught and reported.
            ThreadPoolUtils.QueueTaskAsync(async () => { await Task.Yield(); throw new FormatException(); }, pool, errors.Add);
            var seen = new List<Exception>();
            for (int i = 0; i < 3; i++) { Assert.True(errors.TryTake(out var e, 30000)); seen.Add(e); }
            Assert.Contains(seen, e => e is InvalidOperationException);
            Assert.Contains(seen, e => e is FormatException);
            Assert.Contains("超时时间：100ms", Assert.Single(seen.OfType<TimeoutException>()).Message);

            // A zero timeout is refused when the task is queued.
            Assert.Throws<ArgumentOutOfRangeException>(() => ThreadPoolUtils.QueueTaskWithTimeout(_ => { }, TimeSpan.Zero));
            Assert.Throws<ArgumentNullException>(() => ThreadPoolUtils.QueueTask(null));
        }

        [Theory]
        [InlineData(5, 3)]
        [InlineData(0, 1)]
        [InlineData(2, 2)]
        public void Clamp_KeepsValuesInRange(int value, int expected)
        {
            // With bounds 1..3, 5 becomes 3, 0 becomes 1 and 2 stays 2. The double overload gives
            // the same results scaled by ten, for example 0.5 becomes 0.3.
            Assert.Equal(expected, MathExtensions.Clamp(value, 1, 3));
            Assert.Equal(expected / 10.0, MathExtensions.Clamp(value / 10.0, 0.1, 0.3));
        }

        [Fact]
        public void DatalinkThrottle_NotifiesOnlyOnChange()
        {
            // Instance is a shared singleton, so its value and the handler are restored
            // afterwards.
            var throttle = DatalinkThrottle.Instance;
            string before = throttle.IsThrottle;
            var names = new List<string>();
            PropertyChangedEventHandler handler = (s, e) => names.Add(e.PropertyName);
            throttle.PropertyChanged += handler;
            try
            {
                // The first assignment changes the value and raises PropertyChanged. Assigning the
                // same text again raises nothing, which leaves a single "IsThrottle" entry.
                throttle.IsThrottle = before + "已解锁";
                throttle.IsThrottle = before + "已解锁";
                Assert.Equal(new[] { "IsThrottle" }, names);
            }
            finally
            {
                throttle.PropertyChanged -= handler;
                throttle.IsThrottle = before;
            }
        }

        [Fact]
        public void DeviceData_SortsByIdWithNullsFirst()
        {
            var list = new List<DeviceData> { new DeviceData { id = 3 }, null, new DeviceData { id = 1, name = "b" }, new DeviceData { id = 2 } };
            // Sort uses DeviceData's own comparison. A null entry goes first and the rest sort by
            // ascending id; name plays no part.
            list.Sort();
            Assert.Equal(new int?[] { null, 1, 2, 3 }, list.Select(d => d?.id));
            // Any instance compares greater than null.
            Assert.Equal(1, new DeviceData().CompareTo(null));
        }
    }

    /// <summary>
    /// Capture swaps the process-wide Console.Out, so these tests run in the non-parallel "Console"
    /// collection.
    /// </summary>
    [Collection("Console")]
    public class ConsoleHelperTests
    {
        /// <summary>
        /// Captures what action writes to Console.Out. The original writer is restored even if
        /// action throws.
        /// </summary>
        private static string Capture(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        [Fact]
        public void ComputerId_FallsBackToAFreshGuid_WithoutWmi()
        {
            string first = null, second = null;
            // Generation fails on this host: the error text is printed and each call returns a new
            // random GUID, so two calls differ.
            string output = Capture(() => { first = ComputerIdGenerator.GenerateUuidFormatId(); second = ComputerIdGenerator.GenerateUuidFormatId(); });
            Assert.Contains("生成UUID格式ID时出错", output);
            Assert.True(Guid.TryParse(first, out _));
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void iLogger_WritesTheLineAndRestoresTheColor()
        {
            var color = Console.ForegroundColor;
            // Carriage returns are removed so the check holds for either newline style.
            Assert.Equal("警告\n", Capture(() => iLogger.Warning("警告")).Replace("\r", ""));
            // A null message prints just an empty line.
            Assert.Equal("\n", Capture(() => iLogger.Error(null)).Replace("\r", ""));
            // The foreground colour is the same after both calls as before them.
            Assert.Equal(color, Console.ForegroundColor);
        }
    }
}

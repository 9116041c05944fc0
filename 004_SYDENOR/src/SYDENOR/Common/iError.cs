/*
 * Collects log lines from any thread into a shared in-memory queue. One background writer thread,
 * started by the first WriteLog call, flushes that queue to daily text files about every two
 * seconds. Each flush takes a snapshot of the queued rows and removes exactly those rows. It
 * groups them by directory and file prefix, so each group needs only one append. It then writes a
 * line recording how many files and rows were written and how long it took. ErrorInfo holds one
 * queued entry. iLogger is a separate helper that writes colored lines to the console and restores
 * the previous color.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using Microsoft.Win32;
using System.Diagnostics;

namespace SYDENOR.Common
{
    /// <summary>
    /// 日志帮助类[写在bit/log目录下,因为deug_log在循环中写入日志,有可能有顾客长时间开启运行,产生大量文件]
    /// </summary>
    public class iError
    {
        /// <summary>
        /// A single writer thread is shared by the whole process; writerThread is set once and reused.
        /// </summary>
        private static Thread writerThread = null;
        /// <summary>
        /// Set and cleared only inside the writer loop.
        /// </summary>
        private static bool isWriting = false;
        /// <summary>
        /// A pending queue filled by WriteLog and drained by the writer. Every access locks this
        /// list, which also guards the setting of writerThread.
        /// </summary>
        private static List<ErrorInfo> rows = new List<ErrorInfo>();
        #region 写文件

        /// <summary>
        /// Any failure, such as a bad path, is ignored. The rows being written were already removed
        /// from the queue, so they are not retried.
        /// </summary>
        private static void WriteFile(string logPath, string logFile, string logMessage)
        {
            try
            {
                if (!Directory.Exists(logPath))
                    Directory.CreateDirectory(logPath);
                // Opens the file in append mode and creates it if it is missing. The file is named
                // by concatenating path, "/" and logFile.
                using (StreamWriter sr = File.AppendText(logPath + "/" + logFile))
                {
                    sr.WriteLine(logMessage);
                    sr.Flush();
                    sr.Close();
                    sr.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// 写日志线程
        /// </summary>
        private static void ThreadStart()
        {
            // Only the call that sets writerThread under the rows lock starts its writer.
            if (writerThread != null) return;
            // The thread is built before the lock. A caller that loses the race under the lock
            // just drops its unstarted thread.
            var writer = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        // Even when continue is used here or below, the finally block still runs,
                        // so the loop always sleeps two seconds between passes.
                        if (isWriting) continue;
                        isWriting = true;
                        double writeTime = 0;
                        DateTime startTime = DateTime.Now;
                        List<ErrorInfo> rows;
                        lock (iError.rows)
                            rows = new List<ErrorInfo>(iError.rows.ToArray());
                        if (rows.Count == 0) continue;
                        int length = rows.Count;
                        // Only the first length entries are removed. Rows added after the copy sit
                        // after them and wait for the next pass.
                        lock (iError.rows)
                            iError.rows.RemoveRange(0, length);
                        List<ErrorInfo> mergedRows = new List<ErrorInfo>();
                        foreach (var row in rows)
                        {
                            if (row == null) continue;
                            // Rows are grouped by the same path and file. For example, rows A1,
                            // B1, A2 become A with count 2 and text A1, a line break, A2, plus B
                            // with count 1.
                            ErrorInfo errorRow = mergedRows.Find(t => t.path == row.path && t.file == row.file);
                            if (errorRow == null)
                            {
                                mergedRows.Add(row);
                            }
                            else
                            {
                                errorRow.count++;
                                errorRow.intro = errorRow.intro + "\r\n" + row.intro;
                            }
                        }

                        int rowCount = 0;
                        foreach (var mergedRow in mergedRows)
                        {
                            rowCount += mergedRow.count;
                            string path = mergedRow.path;
                            // The date is taken at write time, while each line's timestamp was
                            // taken when WriteLog was called.
                            string file = mergedRow.file + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
                            WriteFile(path, file, mergedRow.intro);
                        }
                        writeTime = DateTime.Now.Subtract(startTime).TotalMilliseconds;
                        // Every pass that had rows also appends a summary to the _writelogs_
                        // folder under the Log directory.
                        string writePath = AppDomain.CurrentDomain.BaseDirectory + "/Log/_writelogs_";
                        string writeFile = DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
                        // For example, 3 files and 12 rows in 15.5 ms give "本次写入    3个文件
                        // 12行，用时0015.500毫秒".
                        string writeLog = "【" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff") + "】本次写入"
                                          + mergedRows.Count.ToString().PadLeft(5, ' ') + "个文件"
                                          + rowCount.ToString().PadLeft(5, ' ') + "行，用时" + writeTime.ToString("0000.000") + "毫秒";
                        WriteFile(writePath, writeFile, writeLog);
                    }
                    catch (Exception)
                    {
                    }
                    // 这里不要抛异常，否则线程会提前结束
                    finally
                    {
                        // Clearing the flag and sleeping happen on every path, including early
                        // continues and swallowed exceptions.
                        isWriting = false;
                        Thread.Sleep(2000);
                    }
                }
            });
            lock (rows)
            {
                // A second check under the lock, so that only one writer is ever assigned, even
                // when callers race past the first check.
                if (writerThread != null) return;
                writerThread = writer;
            }
            // Only the caller that assigned writerThread reaches this point, so the thread is
            // named, marked as background and started exactly once.
            iError.writerThread.Name = "日志" + DateTime.Now.ToString("HHmmssfff");
            iError.writerThread.IsBackground = true;
            iError.writerThread.Start();
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="debugstr">内容</param>
        public static void WriteLog(string debugstr)
        {
            // The short overloads fill in defaults of an empty subdirectory, no blank line and an
            // empty file prefix.
            WriteLog(debugstr, "");
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="debugstr">内容</param>
        /// <param name="path">子目录</param>
        public static void WriteLog(string debugstr, string path)
        {
            WriteLog(debugstr, path, false);
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="debugstr">内容</param>
        /// <param name="path">子目录</param>
        public static void WriteLog(string debugstr, string path, bool isAddRow)
        {
            WriteLog(debugstr, path, "", isAddRow);
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="debugstr">内容</param>
        /// <param name="path">子目录</param>
        /// <param name="file">文件名</param>
        public static void WriteLog(string debugstr, string path, string file)
        {
            // The file prefix passes through iCommon.ToStringSafe before reaching the full
            // overload.
            WriteLog(debugstr, path, iCommon.ToStringSafe(file), false);
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="debugstr">内容</param>
        /// <param name="path">子目录</param>
        /// <param name="file">文件名</param>
        /// <param name="isAddRow">是否在内容前加空行</param>
        public static void WriteLog(string debugstr, string path, string file, bool isAddRow)
        {
            // Makes sure the writer thread exists before the row is queued.
            ThreadStart();
            // The subdirectory is placed under the Log folder in the application base directory,
            // and any "//" is collapsed to "/".
            path = (AppDomain.CurrentDomain.BaseDirectory + "/Log/" + path).Replace("//", "/");
            // When isAddRow is true, a line break comes before the timestamp, so a blank line
            // appears in the file.
            string intro = (isAddRow ? "\r\n" : "") +
                "【" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff") + "】" +
                debugstr;
            // Queuing is the only work done on the caller's thread; all file I/O happens in the
            // writer thread.
            lock (rows)
                rows.Add(ErrorInfo.Add(path, file, intro));
        }
    }

    public class ErrorInfo
    {
        public string path { get; set; }
        public string file { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string intro { get; set; }
        /// <summary>
        /// 次数
        /// </summary>
        public int count { get; set; }
        /// <summary>
        /// A new entry starts with count 1. The writer raises the count when it merges rows for the
        /// same path and file.
        /// </summary>
        public static ErrorInfo Add(string path, string file, string message)
        {
            var error = new ErrorInfo();
            error.path = path;
            error.file = file;
            error.intro = message;
            error.count = 1;
            return error;
        }
        /// <summary>
        /// Appends the message with no separator, unlike the writer's merge, which inserts a line
        /// break.
        /// </summary>
        public void Update(string message)
        {
            intro += message;
            count++;
        }
    }
    public class iLogger
    {
        public static void Log(string message, ConsoleColor color = ConsoleColor.Gray)
        {
            // The current color is saved so the finally block can restore it even if WriteLine
            // throws.
            ConsoleColor origin = Console.ForegroundColor;
            try
            {
                Console.ForegroundColor = color;
                Console.WriteLine(message);
            }
            finally
            {
                Console.ForegroundColor = origin;
            }
        }

        /// <summary>
        /// A null message is printed as an empty line, here in green; the three methods below
        /// differ only in color.
        /// </summary>
        public static void Info(string message) => Log(message ?? "", ConsoleColor.Green);
        public static void Warning(string message) => Log(message ?? "", ConsoleColor.Yellow);
        public static void Error(string message) => Log(message ?? "", ConsoleColor.Red);
        public static void Debug(string message) => Log(message ?? "", ConsoleColor.Cyan);
    }
}

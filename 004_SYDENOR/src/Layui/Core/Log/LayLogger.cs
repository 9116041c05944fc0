/*
 * Writes debug, info, warn and error entries through log4net; each call fetches the logger named
 * "==>", so all output shares that logger's configured appenders and level.
 */
using System;
using log4net;

namespace Layui.Core.Log
{
    /// <summary>
    /// 自定义日志助手
    /// </summary>
    public class LayLogger : ILayLogger
    {
        public void Debug(string message)
        {
            var log = LogManager.GetLogger("==>");
            log.Debug(message);
        }

        public void Error(Exception exception)
        {
            var log = LogManager.GetLogger("==>");
            // Passes the exception object itself, so log4net formats it.
            log.Error(exception);
        }

        public void Info(string message)
        {
            var log = LogManager.GetLogger("==>");
            log.Info(message);
        }

        public void Warn(string message)
        {
            var log = LogManager.GetLogger("==>");
            log.Warn(message);
        }
    }
}

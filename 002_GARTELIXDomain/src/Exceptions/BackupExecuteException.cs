/*
 * Exception for backup run failures, with an optional execution-type label.
 */
using System;

namespace GARTELIX.Domain.Exceptions
{
    public class BackupExecuteException : Exception
    {
        /// <summary>
        /// No constructor sets this; callers assign it after creating the exception.
        /// </summary>
        public string ExecuteType { get; set; }

        public BackupExecuteException(string message)
            : base(message) { }

        public BackupExecuteException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}

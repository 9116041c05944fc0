/*
 * Exception type for backup configuration errors, following the standard constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace GARTELIX.Domain.Exceptions
{
    [Serializable]
    public class BackupConfigException : Exception
    {
        public BackupConfigException() { }
        public BackupConfigException(string message) : base(message) { }
        public BackupConfigException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Serialization constructor that [Serializable] exceptions need to be rebuilt from
        /// serialized data.
        /// </summary>
        protected BackupConfigException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}

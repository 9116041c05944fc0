/*
 * Event data that turns a dialog answer string into a MessageResult flag.
 */
using System;

namespace EvnoTia.View
{
    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(string result)
        {
            // Only the exact, case-sensitive "Yes" sets IsYes; "yes", null or any other value
            // gives false.
            Result = new MessageResult { IsYes = result == "Yes" };
        }

        public MessageResult Result { get; set; }
    }

    public class MessageResult
    {
        public bool IsYes { get; set; }
    }
}

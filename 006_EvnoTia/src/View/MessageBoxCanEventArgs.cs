/*
 * Event data that carries a dialog answer as the raw string, unlike MessageBoxEventArgs, which
 * turns it into a boolean.
 */
using System;

namespace EvnoTia.View
{
    public class MessageBoxCanEventArgs : EventArgs
    {
        public MessageBoxCanEventArgs(string result)
        {
            Result = result;
        }

        //"Yes" 或 "No"
        public string Result { get; set; }
    }

    public class MessageResultCan
    {
        public bool IsYes { get; set; }

    }
}

using System;

namespace EvnoTia.View
{
    public class MessageBoxEventArgs : EventArgs
    {
        public MessageResult Result { get; set; }
    }

    public class MessageResult
    {
        public bool IsYes { get; set; }
    }
}

using System;

namespace EvnoTia.View
{
    public class MessageBoxCanEventArgs : EventArgs
    {
        public MessageResultCan Result { get; set; }
    }

    public class MessageResultCan
    {
        public bool IsYes { get; set; }

    }
}

using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LayUI.Wpf.ExtendSb.ESCControl
{
    /// <summary>
    /// One ESC card of ESCControl. Every property raises PropertyChanged, so the card follows
    /// changes made in code and writes user edits back through its two-way bindings. Channel and
    /// ThrottleChannel hold the text boxes' text, so an empty box shows its watermark.
    /// </summary>
    public class ESCItem : INotifyPropertyChanged
    {
        private int _id;
        private ESCStatus _status;
        private bool _isConnected;
        private string _channel;
        private string _throttleChannel;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public ESCStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        public string Channel
        {
            get => _channel;
            set => SetProperty(ref _channel, value);
        }

        public string ThrottleChannel
        {
            get => _throttleChannel;
            set => SetProperty(ref _throttleChannel, value);
        }

        private void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value)) return;
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

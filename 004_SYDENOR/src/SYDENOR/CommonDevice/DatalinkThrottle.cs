/*
 * Holds one process-wide, bindable throttle status string. The status starts at a fixed text, and
 * a change notification is raised whenever it is set to a different value. The Lazy wrapper and
 * private constructor ensure all callers share one instance, created on first access to Instance.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SYDENOR.CommonDevice
{
    public class DatalinkThrottle : INotifyPropertyChanged
    {
        // 单例实例
        private static readonly Lazy<DatalinkThrottle> _instance =
            new Lazy<DatalinkThrottle>(() => new DatalinkThrottle());

        public static DatalinkThrottle Instance => _instance.Value;


        private string _isThrottle { get; set; } = "油门未解锁";
        private DatalinkThrottle() { }

        public string IsThrottle
        {
            get => _isThrottle;
            set
            {
                // Setting the same string again raises nothing. A real change raises
                // PropertyChanged with the name "IsThrottle", supplied by CallerMemberName.
                if (_isThrottle != value)
                {
                    _isThrottle = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Holds two observable lists of version strings for data binding.
 */
using System.Collections.ObjectModel;
using Prism.Mvvm;


namespace SYDENOR.Common.CommonDevice.EntityOut
{
    public class DeviceSettingVer : BindableBase
    {
        private ObservableCollection<string> _Vers_1DataLink = new ObservableCollection<string>();
        private ObservableCollection<string> _Vers_2Esc = new ObservableCollection<string>();

        public ObservableCollection<string> Vers_1DataLink
        {
            get => _Vers_1DataLink;
            // Replacing a whole list raises a change notification through Prism's SetProperty.
            // Adding to or removing from a list raises only that collection's own change events.
            set => SetProperty(ref _Vers_1DataLink, value);
        }

        public ObservableCollection<string> Vers_2Esc
        {
            get => _Vers_2Esc;
            set => SetProperty(ref _Vers_2Esc, value);
        }
    }
}

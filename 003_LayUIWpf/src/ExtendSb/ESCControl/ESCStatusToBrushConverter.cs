using System;
using System.Windows;
using System.Windows.Media;

namespace LayUI.Wpf.ExtendSb.ESCControl
{
    public class ESCStatusToBrushConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Colours the status icon and text: grey when not connected, blue when connected (both
        /// from application resources), orange while writing, green once written. A non-status
        /// value gives null, which draws nothing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ESCStatus status)
            {
                switch (status)
                {
                    case ESCStatus.NotConnected:
                        return Application.Current.Resources["Gray"];
                    case ESCStatus.Connected:
                        return Application.Current.Resources["Blue"];
                    case ESCStatus.Writing:
                        return Brushes.Orange;
                    case ESCStatus.WriteComplete:
                        return Brushes.Green;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Used only with OneWay bindings, so a reverse conversion is never requested.
            throw new NotSupportedException();
        }
    }
}

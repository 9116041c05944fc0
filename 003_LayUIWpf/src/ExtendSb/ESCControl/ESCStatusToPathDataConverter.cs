/*
 * Turns an ESCStatus into the geometry resource for its icon, looked up by key in the application
 * resources. Any of the four known states maps to its own key. Any other value, or a value that is
 * not an ESCStatus, gives null.
 */
using System;
using System.Windows;

namespace LayUI.Wpf.ExtendSb.ESCControl
{
    public class ESCStatusToPathDataConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ESCStatus status)
            {
                switch (status)
                {
                    case ESCStatus.Connected:
                        return Application.Current.Resources["SVG连接"];
                    case ESCStatus.Writing:
                        return Application.Current.Resources["SVG写入中"];
                    case ESCStatus.WriteComplete:
                        return Application.Current.Resources["SVG写入完成"];
                    case ESCStatus.NotConnected:
                        return Application.Current.Resources["SVG未连接"];
                    // This branch covers a value outside the four named states, such as an integer
                    // cast to ESCStatus.
                    default:
                        return null;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Because of this throw, bindings that use this converter must be OneWay, as the ESC
            // cards' bindings are.
            throw new NotSupportedException();
        }
    }
}

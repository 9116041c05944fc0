using System;

namespace LayUI.Wpf.ExtendSb.ESCControl
{
    public class ESCStatusToTextConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Names each status as its icon resource does (SVG未连接, SVG连接, SVG写入中, SVG写入完成). A
        /// non-status value gives an empty text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ESCStatus status)
            {
                switch (status)
                {
                    case ESCStatus.NotConnected:
                        return "未连接";
                    case ESCStatus.Connected:
                        return "连接";
                    case ESCStatus.Writing:
                        return "写入中";
                    case ESCStatus.WriteComplete:
                        return "写入完成";
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Used only with OneWay bindings, so a reverse conversion is never requested.
            throw new NotSupportedException();
        }
    }
}

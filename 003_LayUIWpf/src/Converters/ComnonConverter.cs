/*
 * Maps a bound value to one of two strings taken from the converter parameter, written as
 * keys:match:else, where the keys may be joined with '|'. Both sides are lowercased before
 * comparing, so matching ignores case, and the returned strings come back lowercased too.
 * ConvertBack maps only the match string back, to the first key.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace LayUI.Wpf.Converters
{
    /// <summary>
    /// 当匹配值到值相等的时候
    /// key1|key2:value
    /// key:value
    /// key2:value
    /// 
    /// ConverterParameter="Error|Warning|Unknown|None|ResultSuccess|ResultFail:1:0"
    /// 
    /// 或者
    /// ConverterParameter="ResultSuccess|ResultFail:1:0"
    /// 
    /// 或者
    /// ConverterParameter="Error:1:0"
    /// 
    /// 或者ResultState不等于Success,"ResultSuccess:0:1"
    /// 
    /// 返回  第一个第二个 符合的都返回第一个值 其他情况返回第二个值
    /// </summary>
    public class ComnonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter needs at least three colon-separated parts. For example, "Error:1:0"
            // splits into ["error","1","0"].
            var strs = parameter.ToString().ToLower().Split(':');

            if (value == null) return strs[2];

            // Example: value Warning with the parameter "Error|Warning:1:0" gives "warning", which
            // is in ["error","warning"], so the result is "1". A single key needs an exact
            // equality match instead.
            if (strs[0].Contains("|")) return strs[0].Split('|').Contains(value.ToString().ToLower()) ? strs[1] : strs[2];
            else return strs[0].Equals(value.ToString().ToLower()) ? strs[1] : strs[2];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string otherValue = "otherValue";

            var strs = parameter.ToString().ToLower().Split(':');

            if (value == null) return otherValue;
            var text = value.ToString().ToLower();
            // Only a value equal to the match string maps back. Anything else, including null,
            // yields the literal "otherValue".
            if (text != strs[1]) return otherValue;
            return strs[0].Contains('|') ? strs[0].Split('|')[0] : strs[0];
        }
    }
}

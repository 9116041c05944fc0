using System.Collections.Generic;

namespace LayUI.Wpf.Global
{
    /// <summary>
    /// Named values handed to a dialog when it opens, and back from it in its result.
    /// </summary>
    public interface ILayDialogParameter
    {
        void Add(string key, object value);

        T GetValue<T>(string key);
    }

    public class LayDialogParameter : ILayDialogParameter
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Adding a key again replaces its value.
        /// </summary>
        public void Add(string key, object value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// A missing key, or a value that is not a T, gives default(T), so callers can test for
        /// null to keep their own defaults.
        /// </summary>
        public T GetValue<T>(string key)
        {
            return _values.TryGetValue(key, out object value) && value is T t ? t : default;
        }
    }
}

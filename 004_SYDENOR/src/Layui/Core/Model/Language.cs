/*
 * Holds a display title and a key; setters use SetProperty, so bound views refresh only when a
 * value really changes.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using Layui.Core.Common;


namespace Layui.Core.Model
{
    public class Language : BindableBase
    {
        private string _Title;
        private string _Key;

        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }
        public string Key
        {
            get { return _Key; }
            set { SetProperty(ref _Key, value); }
        }

    }
}

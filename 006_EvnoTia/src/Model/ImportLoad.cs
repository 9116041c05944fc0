/*
 * Plain mutable data holder, whose five public properties each read and write a matching private
 * field directly, with no validation, conversion or change notification.
 */
namespace EvnoTia.Model
{
    public class ImportLoad
    {
        private string _popTitle;

        private int _source;

        private string _url;

        private int _xieyi;

        private string _text;

        /// <summary>
        /// Nothing in the class sets its fields, so unset string properties return null and unset
        /// int properties return 0.
        /// </summary>
        public string popTitle
        {
            get { return _popTitle; }
            set { _popTitle = value; }
        }

        public int source
        {
            get { return _source; }
            set { _source = value; }
        }

        public string url
        {
            get { return _url; }
            set { _url = value; }
        }

        public int xieyi
        {
            get { return _xieyi; }
            set { _xieyi = value; }
        }

        public string text
        {
            get { return _text; }
            set { _text = value; }
        }
    }
}

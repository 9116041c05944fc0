using System.ComponentModel;

namespace EvnoTia.Model
{
    //验证
    public class Verify: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        //标题
        public string popTitle { get; set; }
        //id
        public int id { get; set; }
        //地址
        public string url { get; set; }
        //特征
        public string featStr { get; set; }
        //编码
        public string encoding { get; set; }
        //是否启用
        public int enable { get; set; }
        /// <summary>
        /// Only states raises PropertyChanged, so bound views refresh on status changes but not on
        /// edits to url, featStr or the other fields.
        /// </summary>
        private string states_;
        public string states
        {
            get { return states_; }
            set
            {
                states_ = value;
                if (PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("states"));
            }
        }

        public string _url;
        public string _featStr;
        public string _encoding;
        public int _enable;


    }
}

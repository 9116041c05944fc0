/*
 * Describes one verification target: a page address, a feature string to look for, an encoding and
 * an enable flag, plus retry, timeout, interval and status-code settings. Only states raises
 * PropertyChanged, so a bound view refreshes when the state changes but not when other properties
 * do.
 */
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
        private string states_;
        public string states
        {
            get { return states_; }
            set
            {
                states_ = value;
                // The name passed must match the property name "states" for bindings to pick up
                // the change; with no subscribers nothing is raised.
                if (PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("states"));
            }
        }

        /// <summary>
        /// These public fields are separate from url, featStr, encoding and enable, and nothing
        /// shown links them.
        /// </summary>
        public string _url;
        public string _featStr;
        public string _encoding;
        public int _enable;

        /// <summary>
        /// Each instance gets a fresh Guid when created unless one is assigned.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Url { get; set; }
        public bool Enable { get; set; }
        //描述
        public string Note { get; set; }
        public bool Http { get; set; }
        public bool Https { get; set; }
        //间隔(毫秒)
        public int Interval { get; set; }
        public int RetryTimes { get; set; }
        public int TimeoutMs { get; set; }
        //代理源数量
        public int SourceTarget { get; set; }
        //响应码
        public string StatusCode { get; set; }
        //是否检查响应码
        public bool CheckStatus { get; set; }


    }
}

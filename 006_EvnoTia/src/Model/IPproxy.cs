/*
 * Plain record of one proxy. The address and port are kept as strings, and the status and check
 * time as text. The counters and type flags are ints that start at zero, and ischeck starts true.
 */
using System;

namespace EvnoTia.Model
{
    public class IPproxy
    {
        public bool ischeck { get; set; } = true;
        public string IP { get; set; }
        public string Port { get; set; }
        public string status { get; set; }
        public int sleep { get; set; } = 0;
        public string dengji { get; set; }
        public string adr { get; set; }
        public DateTime addtime { get; set; }
        public string checktime { get; set; }
        public int livesec { get; set; } = 0;
        public int importtype { get; set; } = 0;
        public int xieyi { get; set; } = 0;
        public int DBstate { get; set; }
    }
}

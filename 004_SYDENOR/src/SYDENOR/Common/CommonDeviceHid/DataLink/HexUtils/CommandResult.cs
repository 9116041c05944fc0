/*
 * Holds one command: a name, the hex text to send, the expected reply prefix and error marker, how
 * many reply packets to expect (default 1) and a timeout in milliseconds (default 3000); the
 * setters just overwrite these values.
 */
namespace SYDENOR.Common.CommonDeviceHid.DataLink.HexUtils
{
    /// <summary>
    /// 定义一个指令操作
    /// </summary>
    public class CommandResult
    {
        /// <summary>
        /// 指令名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 发送指令，16进制字符形式，不要空格
        /// </summary>
        public string hex { get; set; }
        /// <summary>
        /// 返回开头
        /// </summary>
        public string RxStart { get; set; }
        /// <summary>
        /// 返回错误标识
        /// </summary>
        public string RxErr { get; set; }
        /// <summary>
        /// 返回数据包数量
        /// </summary>
        public int RxTotal { get; set; } = 1;
        /// <summary>
        /// 超时时间，毫秒
        /// </summary>
        public int Timeout { get; set; } = 3000;



        /// <summary>
        /// RxTotal is not a constructor parameter, so it stays 1 until SetRxTotal is called.
        /// </summary>
        public CommandResult(string name, string hex, string rxStart = "", string rxErr = "", int timeout = 3000)
        {
            this.name = name;
            // Spaces are removed only here; SetTx stores its argument as given, so "AA 01" keeps
            // its space. A null hex throws a NullReferenceException here.
            this.hex = hex.Replace(" ", "");
            RxStart = rxStart;
            RxErr = rxErr;
            Timeout = timeout;
        }
        public void SetTx(string tx)
        {
            hex = tx;
        }
        public void SetRx(string rxStart, string rxErr)
        {
            RxStart = rxStart;
            RxErr = rxErr;

        }
        public void SetRxTotal(int rxTotal)
        {
            RxTotal = rxTotal;
        }
        public void SetTimeout(int timeout)
        {
            Timeout = timeout;
        }


    }
}

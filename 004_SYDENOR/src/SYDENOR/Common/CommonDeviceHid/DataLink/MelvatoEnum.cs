namespace SYDENOR.Common.CommonDeviceHid.DataLink
{
    public class MelvatoEnum
    {
        // 串口速率换算表
        public enum UartRateCode
        {
            /// <summary>
            /// Enum values are the wire codes in declaration order (0x00 upward), so reordering
            /// members changes what is sent.
            /// </summary>
            Rate19200,      // 0x00 -> 19,200bps
            Rate38400,      // 0x01 -> 38,400bps
            Rate57600,      // 0x02 -> 57,600bps
            Rate115200,     // 0x03 -> 115,200bps
            Rate256000      // 0x04 -> 256,000bps
        }

        // CAN速率换算表
        public enum CanRateCode
        {
            Rate1MHz,       // 0x00 -> 1MHz
            Rate500KHz,     // 0x01 -> 500kHz
            Rate250KHz,     // 0x02 -> 250kHz
            Rate200KHz,     // 0x03 -> 200kHz
            Rate100KHz,     // 0x04 -> 100kHz
            Rate50KHz       // 0x05 -> 50kHz
        }

        // CAN速率换算表
        public enum CanBusRate
        {
            /// <summary>
            /// Same code range as CanRateCode but a different order of rates; the two tables are
            /// not interchangeable.
            /// </summary>
            Rate100Kbps,    // 0x00 -> 100Kbps
            Rate250Kbps,    // 0x01 -> 250Kbps
            Rate500Kbps,    // 0x02 -> 500Kbps
            Rate1000Kbps,   // 0x03 -> 1000Kbps
        }

        // 电机类型
        public enum MotorType
        {
            内转子 = 0x00,
            外转子 = 0x01
        }

        // 启动方式
        public enum StartType
        {
            软启动 = 0x00,
            标准启动 = 0x01,
            硬启动 = 0x02
        }

        public enum DatalinkMode
        {
            正常模式 = 0x00,
            自身固件升级 = 0x01,
            串口电调升级 = 0x02,
            CAN模块升级 = 0x03,
            CAN电调升级 = 0x04
        }

        // 盒子参数1字节（0x01查询时可写，0x00恢复默认不可写）
        public enum DatalinkStyle
        {
            串口电调参数设定 = 0x00,
            串口大数据转发 = 0x01,
            CAN电调参数设定 = 0x02,
            CAN大数据转发 = 0x03,
        }

        // 盒子参数2字节（0x01查询时可写，0x00恢复默认时归零）
        public enum DatalinkBaudRate
        {
            Baud115200 = 0x00,
            Baud230400 = 0x01,
            Baud460800 = 0x02,
            Baud921600 = 0x03
        }


        // 枚举类，指定参数类型
        public enum RateType
        {
            UartRate,
            CanRate
        }
    }
}

namespace SYDENOR.Common.CommonDevice.Entity
{
    /// <summary>
    /// 设备类型
    /// </summary>
    public enum DeviceType
    {

        /// <summary>
        /// 数据链路
        /// </summary>
        DATALINK = 0,

        /// <summary>
        /// ESC
        /// </summary>
        ESC,

        /// <summary>
        /// CAN模块
        /// </summary>
        CAN_MODULE
    }
}

/*
 * Declares the byte layouts of device replies. Each property carries a HexField attribute with two
 * numbers and a FieldType, which the HexUtils code uses to place the property in a byte frame.
 * OutBase is only a shared base type with an empty constructor. Each derived type declares its own
 * CommandType byte, so each layout is read on its own and a field can sit at different numbers in
 * different types.
 */
using SYDENOR.Common.CommonDeviceHid.DataLink.HexUtils;
using System;


namespace SYDENOR.Common.CommonDevice.EntityOut
{
    //
    // 摘要:
    //     基础指令
    // 
    public class OutBase
    {
        public OutBase()
        {
        }
    }

    //
    // 摘要:
    //     基础指令
    // 
    public class OutBaseInfo : OutBase
    {
        [HexField(2, 1, FieldType.Byte)]
        public byte CommandType { get; set; }//设备信息
    }

    //
    // 摘要:
    //     设置信息0x30
    // 
    public class OutDeviceInfo : OutBase
    {
        [HexField(2, 1, FieldType.Byte)]
        public byte CommandType { get; set; }//电调信息

        // 摘要:
        //     字符串
        [HexField(5, 16, FieldType.String)]
        public string DataString { get; set; }
    }


    /// <summary>
    /// Differs from OutDeviceInfo: CommandType is declared at 3 rather than 2, and the string field
    /// at 10 with width 64 rather than at 5 with width 16. The two types cannot stand in for each
    /// other.
    /// </summary>
    public class OutDeviceInfoEsc : OutBase
    {
        [HexField(3, 1, FieldType.Byte)]
        public byte CommandType { get; set; }//电调信息
        [HexField(10, 64, FieldType.String)]
        public string DataString { get; set; }
    }


    /// <summary>
    /// Eight one-byte fields whose first numbers run from 6 to 13 with no gaps. Changing one number
    /// moves that field relative to the others.
    /// </summary>
    public class OutDeviceInfoTap: OutBase
    {
        [HexField(2, 1, FieldType.Byte)]
        public byte CommandType { get; set; }//电调信息

        [HexField(6, 1, FieldType.Byte)]
        public byte DataTap1 { get; set; }//DATA1

        [HexField(7, 1, FieldType.Byte)]
        public byte DataTap2 { get; set; }//DATA2

        [HexField(8, 1, FieldType.Byte)]
        public byte DataTap3 { get; set; }//DATA3

        [HexField(9, 1, FieldType.Byte)]
        public byte DataTap4 { get; set; }//DATA4

        [HexField(10, 1, FieldType.Byte)]
        public byte DataTap5 { get; set; }//DATA5

        [HexField(11, 1, FieldType.Byte)]
        public byte DataTap6 { get; set; }//DATA6

        [HexField(12, 1, FieldType.Byte)]
        public byte DataTap7 { get; set; }//DATA7

        [HexField(13, 1, FieldType.Byte)]
        public byte DataTap8 { get; set; }//DATA8
    }
}

using System.Collections.Generic;

namespace SYDENOR.Common.CommonDevice.EntityOut
{
    /// <summary>
    /// 电调故障：状态字的16位各对应一个故障。
    /// The code holds no fault names, so each bit has a placeholder name (故障1 is the lowest bit).
    /// </summary>
    public class DeviceErr
    {
        /// <summary>
        /// 故障项
        /// </summary>
        public class Item
        {
            public string Name { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// 第 i 个故障（从0开始）
        /// </summary>
        internal static Item GetItem(int i)
        {
            return new Item { Name = "故障" + (i + 1) };
        }

        /// <summary>
        /// 状态字（16位二进制字符串，高位在前）中置位的故障名称，无故障为“正常”
        /// </summary>
        public static string GetDeviceErrName(string bits16)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < bits16.Length; i++)
            {
                if (bits16[bits16.Length - 1 - i] == '1')
                    names.Add(GetItem(i).Name);
            }
            return names.Count == 0 ? "正常" : string.Join(",", names);
        }
    }

    /// <summary>
    /// 黑匣子故障类型
    /// </summary>
    public static class DeviceErrBlack
    {
        /// <summary>
        /// 第 i 个故障计数（0–15）的故障类型
        /// </summary>
        public static DeviceErr.Item GetDeviceErr(int i)
        {
            return DeviceErr.GetItem(i);
        }

        /// <summary>
        /// 故障详情组的故障类型
        /// </summary>
        public static DeviceErr.Item GetDeviceErr1(int groupIndex)
        {
            return DeviceErr.GetItem(groupIndex);
        }
    }
}

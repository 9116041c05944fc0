/*
 * Holds one device record (id, name, idEsc, throttleChannel). Records compare by id, so sorting a
 * list puts them in ascending id order. A null record counts as smaller than any record and sorts
 * first.
 */
using System;

namespace SYDENOR.Common.CommonDevice.EntityOut
{
    public class DeviceData : IComparable<DeviceData>
    {

        public int id { get; set; } = 0;
        public string name { get; set; } = "";
        public int idEsc { get; set; } = 0;
        public int throttleChannel { get; set; } = 0;
        
        public DeviceData()
        {
            id = 0;
            name = "";
            idEsc = 0;
            throttleChannel = 0;
        }

        //排序接口实现
        public int CompareTo(DeviceData other)
        {
            if (other == null)
                return 1;

            return this.id.CompareTo(other.id);
        }
    }
}

/*
 * Holds one device tap's state for a Prism-bound view: its ID numbers, version and update-progress
 * fields, and a group of EstSetting values. Every property goes through SetProperty, so bound
 * views hear of each change. The EstSettingH* values travel to and from the device as six-byte hex
 * payloads. GetHeightParmHexA and GetHeightParmHexB pack the current values and append a checksum.
 * SetHeightParamA and SetHeightParamB unpack a received reply into the same properties and keep
 * the raw bytes in EstSettingH1 or EstSettingH2.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using System.Data;
using System.Data.SQLite;

namespace SYDENOR.Common.CommonDevice.EntityOut
{
    /// <summary>
    /// BindableBase.SetProperty stores the value and raises PropertyChanged only when the new value
    /// differs from the stored one, so assigning the same value again notifies nobody.
    /// </summary>
    public class DeviceTap : BindableBase
    {
        private string _deviceTypeName = "";
        private string _versionHardware = "";
        private string _versionFirmware = "";
        private string _uniqueCode = "";
        /// <summary>
        /// Starts at 1, so a new instance selects the first mode listed on UpdateStatus.
        /// </summary>
        private int _updateStatus = 1;
        private int _updateStatusInfo = 0;
        private int _updateProgress = 0;

        private int _estSetting1OilTran = 0;
        private int _estSetting1OilFlag = 0;
        private int _estSetting2ArmHz = 0;
        private int _estSetting2ArmColorR = 0;
        private int _estSetting2ArmColorG = 0;
        private int _estSetting2ArmColorB = 0;
        private int _estSetting3SpeedMax = 0;
        private int _estSetting3SpeedMin = 0;
        private int _estSetting4CanFlag = 0;
        private int _estSetting4CanRate = 0;

        //高度计 2024-08-22
        private int _estSettingH1001 = 0;
        /// <summary>
        /// Each EstSettingH value has a paired visibility flag that starts false; in this class
        /// only its property reads or writes it.
        /// </summary>
        private bool _estSettingH1001_IsVisible = false;
        private int _estSettingH1002 = 0;
        private bool _estSettingH1002_IsVisible = false;
        private int _estSettingH1003 = 0;
        private bool _estSettingH1003_IsVisible = false;
        private int _estSettingH1004 = 0;
        private bool _estSettingH1004_IsVisible = false;
        private int _estSettingH1005 = 0;
        private bool _estSettingH1005_IsVisible = false;
        private int _estSettingH1006 = 0;
        private bool _estSettingH1006_IsVisible = false;
        private int _estSettingH2001 = 0;
        private bool _estSettingH2001_IsVisible = false;
        private int _estSettingH2002 = 0;
        private bool _estSettingH2002_IsVisible = false;
        private int _estSettingH2003 = 0;
        private bool _estSettingH2003_IsVisible = false;
        private int _estSettingH3001 = 0;
        private bool _estSettingH3001_IsVisible = false;
        private int _estSettingH3002 = 0;
        private bool _estSettingH3002_IsVisible = false;
        private int _estSettingH4001 = 0;
        private bool _estSettingH4001_IsVisible = false;
        private int _estSettingH4002 = 0;
        private bool _estSettingH4002_IsVisible = false;
        private int _estSettingH4003 = 0;
        private bool _estSettingH4003_IsVisible = false;

        /// <summary>
        /// These flags are kept out of JSON and are set only by the DeviceTapNo and DeviceTapNoOil
        /// setters.
        /// </summary>
        [JsonIgnore]
        public bool IsChangeId { get; set; }
        [JsonIgnore]
        public bool IsChangeIdOil { get; set; }

        private int _deviceTapId;
        public int DeviceTapId
        {
            get => _deviceTapId;
            set
            {
                SetProperty(ref _deviceTapId, value);
            }
        }

        //上层显示ID
        private string _deviceTapNo;
        public string DeviceTapNo
        {
            get => _deviceTapNo;
            set
            {
                // Clamps to 1..127 and stores the clamped number as text: "200" becomes "127", and
                // anything ConvertToIntSafe turns into a value below 1 becomes "1".
                if (iCommon.ConvertToIntSafe(value) < 1) value = 1.ToString();
                if (iCommon.ConvertToIntSafe(value) > 127) value = 127.ToString();

                //是否修改了Id
                IsChangeId = iCommon.ConvertToIntSafe(_deviceTapNo) > 0 && iCommon.ConvertToIntSafe(_deviceTapNo) != iCommon.ConvertToIntSafe(value);

                // IsChangeId is worked out before SetProperty, while _deviceTapNo still holds the
                // old value, and it is recomputed on every set. The first assignment, from a null
                // or 0 old value, gives false. Old "5" with new "200" clamps to "127" and gives
                // true. Old "5" with new "05" converts to the same number and gives false.
                SetProperty(ref _deviceTapNo, value);
            }
        }

        //需要新改变的ID
        private string _deviceTapNoNew;

        //上层显示Oil ID
        private string _deviceTapNoOil;
        public string DeviceTapNoOil
        {
            get => _deviceTapNoOil;
            set
            {
                // Same rule as DeviceTapNo but clamped to 1..20, so "25" is stored as "20".
                if (iCommon.ConvertToIntSafe(value) < 1) value = 1.ToString();
                if (iCommon.ConvertToIntSafe(value) > 20) value = 20.ToString();

                //是否修改了Oil Id
                IsChangeIdOil = iCommon.ConvertToIntSafe(_deviceTapNoOil) > 0 && iCommon.ConvertToIntSafe(_deviceTapNoOil) != iCommon.ConvertToIntSafe(value);

                // IsChangeIdOil only compares this assignment with the value just before it, so
                // setting the same number twice leaves it false.
                SetProperty(ref _deviceTapNoOil, value);
            }
        }

        private int _deviceTapNoRate;
        public int DeviceTapNoRate
        {
            get => _deviceTapNoRate;
            set
            {
                SetProperty(ref _deviceTapNoRate, value);
            }
        }

        private bool _deviceTapIsChecked;
        public bool DeviceTapIsChecked
        {
            get => _deviceTapIsChecked;
            set
            {
                SetProperty(ref _deviceTapIsChecked, value);
            }
        }

        private bool _deviceTapIsUpdate;
        public bool DeviceTapIsUpdate
        {
            get => _deviceTapIsUpdate;
            set
            {
                SetProperty(ref _deviceTapIsUpdate, value);
            }
        }

        private bool _deviceTapIsData;
        public bool DeviceTapIsData
        {
            get => _deviceTapIsData;
            set
            {
                SetProperty(ref _deviceTapIsData, value);
            }
        }

        public string DeviceTypeName
        {
            get => _deviceTypeName;
            set
            {
                SetProperty(ref _deviceTypeName, value);
            }
        }

        public string VersionHardware
        {
            get => _versionHardware;
            set
            {
                SetProperty(ref _versionHardware, value);
            }
        }

        public string VersionFirmware
        {
            get => _versionFirmware;
            set
            {
                SetProperty(ref _versionFirmware, value);
            }
        }

        public string UniqueCode
        {
            get => _uniqueCode;
            set
            {
                SetProperty(ref _uniqueCode, value);
            }
        }

        //1：快速升级(更新当前模块)  2：升级(当前模块)
        public int UpdateStatus
        {
            get => _updateStatus;
            set
            {
                SetProperty(ref _updateStatus, value);
            }
        }

        //0：升级 -1：数据格式错误 -2：升级文件不匹配 -3：升级文件较旧不允许升级 -4：异常
        public int UpdateStatusInfo
        {
            get => _updateStatusInfo;
            set
            {
                SetProperty(ref _updateStatusInfo, value);
            }
        }

        //1 - 99
        public int UpdateProgress
        {
            get => _updateProgress;
            set
            {
                SetProperty(ref _updateProgress, value);
            }
        }

        /// <summary>
        /// Every EstSetting property carries JsonIgnore, so serializing this object writes the ID,
        /// version and update fields but none of these settings.
        /// </summary>
        [JsonIgnore]
        public int EstSetting1OilTran { get => _estSetting1OilTran; set => SetProperty(ref _estSetting1OilTran, value); }
        [JsonIgnore]
        public int EstSetting1OilFlag { get => _estSetting1OilFlag; set => SetProperty(ref _estSetting1OilFlag, value); }
        [JsonIgnore]
        public int EstSetting2ArmHz { get => _estSetting2ArmHz; set => SetProperty(ref _estSetting2ArmHz, value); }
        [JsonIgnore]
        public int EstSetting2ArmColorR { get => _estSetting2ArmColorR; set => SetProperty(ref _estSetting2ArmColorR, value); }
        [JsonIgnore]
        public int EstSetting2ArmColorG { get => _estSetting2ArmColorG; set => SetProperty(ref _estSetting2ArmColorG, value); }
        [JsonIgnore]
        public int EstSetting2ArmColorB { get => _estSetting2ArmColorB; set => SetProperty(ref _estSetting2ArmColorB, value); }
        [JsonIgnore]
        public int EstSetting3SpeedMax { get => _estSetting3SpeedMax; set => SetProperty(ref _estSetting3SpeedMax, value); }
        [JsonIgnore]
        public int EstSetting3SpeedMin { get => _estSetting3SpeedMin; set => SetProperty(ref _estSetting3SpeedMin, value); }
        [JsonIgnore]
        public int EstSetting4CanFlag { get => _estSetting4CanFlag; set => SetProperty(ref _estSetting4CanFlag, value); }
        [JsonIgnore]
        public int EstSetting4CanRate { get => _estSetting4CanRate; set => SetProperty(ref _estSetting4CanRate, value); }

        #region 高度计  2024-08-22

        /// <summary>
        /// Values are stored unchanged. The packing methods below divide some of them by 10 and
        /// keep only a few bits of others, so values outside those limits do not survive a write
        /// and read-back.
        /// </summary>
        [JsonIgnore] public int EstSettingH1001 { get => _estSettingH1001; set => SetProperty(ref _estSettingH1001, value); }
        [JsonIgnore] public bool EstSettingH1001_IsVisible { get => _estSettingH1001_IsVisible; set => SetProperty(ref _estSettingH1001_IsVisible, value); }
        [JsonIgnore] public int EstSettingH1002 { get => _estSettingH1002; set => SetProperty(ref _estSettingH1002, value); }
        [JsonIgnore] public bool EstSettingH1002_IsVisible { get => _estSettingH1002_IsVisible; set => SetProperty(ref _estSettingH1002_IsVisible, value); }
        [JsonIgnore] public int EstSettingH1003 { get => _estSettingH1003; set => SetProperty(ref _estSettingH1003, value); }
        [JsonIgnore] public bool EstSettingH1003_IsVisible { get => _estSettingH1003_IsVisible; set => SetProperty(ref _estSettingH1003_IsVisible, value); }
        [JsonIgnore] public int EstSettingH1004 { get => _estSettingH1004; set => SetProperty(ref _estSettingH1004, value); }
        [JsonIgnore] public bool EstSettingH1004_IsVisible { get => _estSettingH1004_IsVisible; set => SetProperty(ref _estSettingH1004_IsVisible, value); }
        [JsonIgnore] public int EstSettingH1005 { get => _estSettingH1005; set => SetProperty(ref _estSettingH1005, value); }
        [JsonIgnore] public bool EstSettingH1005_IsVisible { get => _estSettingH1005_IsVisible; set => SetProperty(ref _estSettingH1005_IsVisible, value); }
        [JsonIgnore] public int EstSettingH1006 { get => _estSettingH1006; set => SetProperty(ref _estSettingH1006, value); }
        [JsonIgnore] public bool EstSettingH1006_IsVisible { get => _estSettingH1006_IsVisible; set => SetProperty(ref _estSettingH1006_IsVisible, value); }
        [JsonIgnore] public int EstSettingH2001 { get => _estSettingH2001; set => SetProperty(ref _estSettingH2001, value); }
        [JsonIgnore] public bool EstSettingH2001_IsVisible { get => _estSettingH2001_IsVisible; set => SetProperty(ref _estSettingH2001_IsVisible, value); }
        [JsonIgnore] public int EstSettingH2002 { get => _estSettingH2002; set => SetProperty(ref _estSettingH2002, value); }
        [JsonIgnore] public bool EstSettingH2002_IsVisible { get => _estSettingH2002_IsVisible; set => SetProperty(ref _estSettingH2002_IsVisible, value); }
        [JsonIgnore] public int EstSettingH2003 { get => _estSettingH2003; set => SetProperty(ref _estSettingH2003, value); }
        [JsonIgnore] public bool EstSettingH2003_IsVisible { get => _estSettingH2003_IsVisible; set => SetProperty(ref _estSettingH2003_IsVisible, value); }
        [JsonIgnore] public int EstSettingH3001 { get => _estSettingH3001; set => SetProperty(ref _estSettingH3001, value); }
        [JsonIgnore] public bool EstSettingH3001_IsVisible { get => _estSettingH3001_IsVisible; set => SetProperty(ref _estSettingH3001_IsVisible, value); }
        [JsonIgnore] public int EstSettingH3002 { get => _estSettingH3002; set => SetProperty(ref _estSettingH3002, value); }
        [JsonIgnore] public bool EstSettingH3002_IsVisible { get => _estSettingH3002_IsVisible; set => SetProperty(ref _estSettingH3002_IsVisible, value); }
        [JsonIgnore] public int EstSettingH4001 { get => _estSettingH4001; set => SetProperty(ref _estSettingH4001, value); }
        [JsonIgnore] public bool EstSettingH4001_IsVisible { get => _estSettingH4001_IsVisible; set => SetProperty(ref _estSettingH4001_IsVisible, value); }
        [JsonIgnore] public int EstSettingH4002 { get => _estSettingH4002; set => SetProperty(ref _estSettingH4002, value); }
        [JsonIgnore] public bool EstSettingH4002_IsVisible { get => _estSettingH4002_IsVisible; set => SetProperty(ref _estSettingH4002_IsVisible, value); }
        [JsonIgnore] public int EstSettingH4003 { get => _estSettingH4003; set => SetProperty(ref _estSettingH4003, value); }
        [JsonIgnore] public bool EstSettingH4003_IsVisible { get => _estSettingH4003_IsVisible; set => SetProperty(ref _estSettingH4003_IsVisible, value); }

        //高度计A参数
        [JsonIgnore] public string EstSettingH1 = "";
        //高度计B参数
        [JsonIgnore] public string EstSettingH2 = "";

        //高度计A参数   // H1
        public string GetHeightParmHexA()
        {
            // The code treats hexToStr2 output as one character per bit. H1002 becomes a
            // 16-position string whose positions 4–7 (bits 11–8) go to byte 5 and positions 8–15
            // (bits 7–0) to byte 4. Example: 1443 (0x5A3) puts 0xA3 in byte 4 and 0x5 in the low
            // half of byte 5.
            string bitsH1002 = iCommonHex.hexToStr2(iCommonHex.intToHex(EstSettingH1002, 4));
            string bitsH1002High = bitsH1002.Substring(4, 4);
            string bitsH1002Low = bitsH1002.Substring(8);
            // One-byte fields become eight bit characters. Substring(4) keeps the low four bits,
            // so H2001–H3002 only carry 0–15.
            string bitsH2001 = iCommonHex.hexToStr2(iCommonHex.intToHex(EstSettingH2001, 2));
            string bitsH2002 = iCommonHex.hexToStr2(iCommonHex.intToHex(EstSettingH2002, 2));
            string bitsH2003 = iCommonHex.hexToStr2(iCommonHex.intToHex(EstSettingH2003, 2));
            string bitsH3001 = iCommonHex.hexToStr2(iCommonHex.intToHex(EstSettingH3001, 2));
            string bitsH3002 = iCommonHex.hexToStr2(iCommonHex.intToHex(EstSettingH3002, 2));
            // H1003 is sent in tenths after integer division, and only its low five bits are used:
            // 120 becomes 12, while 350 becomes 35, of which 3 (35 & 31) survives.
            string bitsH1003 = iCommonHex.hexToStr2(iCommonHex.intToHex(EstSettingH1003 / 10, 2));
            // H1004, H1005 and H1006 are joined as decimal text in front of those five bits,
            // filling the top three positions of byte 1. The byte stays eight positions wide only
            // when each is 0 or 1.
            string estSettingH1456 = string.Format("{0}{1}{2}", EstSettingH1004, EstSettingH1005, EstSettingH1006);

            // Payload order: 1 = H1004–H1006 plus H1003/10; 2 = H3001 high half, H3002 low half; 3
            // = H2002 high, H2003 low; 4 = low byte of H1002; 5 = H2001 high half plus bits 11–8
            // of H1002; 6 = H1001/10. SetHeightParamA reads the same layout.
            string hex1 = iCommonHex.intToHex(iCommonHex.str2ToInt(estSettingH1456 + bitsH1003.Substring(3)), 2);
            string hex2 = iCommonHex.intToHex(iCommonHex.str2ToInt(bitsH3001.Substring(4) + bitsH3002.Substring(4)), 2);
            string hex3 = iCommonHex.intToHex(iCommonHex.str2ToInt(bitsH2002.Substring(4) + bitsH2003.Substring(4)), 2);
            string hex4 = iCommonHex.intToHex(iCommonHex.str2ToInt(bitsH1002Low), 2);//两个值合并
            string hex5 = iCommonHex.intToHex(iCommonHex.str2ToInt(bitsH2001.Substring(4) + bitsH1002High), 2);//两个值合并

            // H1001 is sent in tenths: 255 gives byte value 25, which reads back as 250.
            string hex6 = iCommonHex.intToHex(EstSettingH1001 / 10, 2);

            string hex = hex1 + hex2 + hex3 + hex4 + hex5 + hex6;

            bool result = hex == EstSettingH1;

            // The checksum is computed over "0A" followed by the payload, but the "0A" itself is
            // not part of the returned string.
            string checksum = SYDENOR.Common.CommonDeviceHid.DataLink.MelvatoCrc.CalculateSum("0A" + hex, 8);

            return hex + checksum;
        }

        //高度计 低位在前 B参数  16进制常规否则发送出去
        public string GetHeightParmHexB()
        {
            // The B payload starts with three zero bytes, then H4003 unchanged and H4002 and H4001
            // in tenths. These are the offsets SetHeightParamB reads.
            string hex = "000000";
            hex += iCommonHex.intToHex(EstSettingH4003, 2);
            hex += iCommonHex.intToHex(EstSettingH4002 / 10, 2);
            hex += iCommonHex.intToHex(EstSettingH4001 / 10, 2);

            // Same checksum call as the A payload, with "0B" in front.
            string checksum = SYDENOR.Common.CommonDeviceHid.DataLink.MelvatoCrc.CalculateSum("0B" + hex, 8);

            return hex + checksum;
        }

        //读取设备的参数  解析到对应参数
        public void SetHeightParamA(string hex)
        {
            // Replies shorter than 34 characters leave every property unchanged. The six payload
            // bytes sit at character offsets 22–33.
            if (hex.Length < 34) return;

            string hex1 = iCommonHex.hexToStr2(hex.Substring(22, 2));
            string hex2 = iCommonHex.hexToStr2(hex.Substring(24, 2));
            string hex3 = iCommonHex.hexToStr2(hex.Substring(26, 2));
            string hex4 = iCommonHex.hexToStr2(hex.Substring(28, 2));
            string hex5 = iCommonHex.hexToStr2(hex.Substring(30, 2));
            string hex6 = iCommonHex.hexToStr2(hex.Substring(32, 2));
            // Keeps the raw twelve characters in the same form GetHeightParmHexA builds before
            // adding its checksum.
            EstSettingH1 = hex.Substring(22, 12);
            // The whole of byte 6 is scaled by 10, the reverse of the /10 in GetHeightParmHexA.
            EstSettingH1001 = iCommonHex.str2ToInt(hex6) * 10;
            // Rebuilds the 12-bit H1002 from the low four bits of byte 5 followed by all eight
            // bits of byte 4.
            EstSettingH1002 = iCommonHex.str2ToInt(hex5.Substring(4) + hex4);
            // Low five bits of byte 1 times 10. The first three characters of byte 1 become
            // H1004–H1006 as 0 or 1.
            EstSettingH1003 = iCommonHex.str2ToInt(hex1.Substring(3)) * 10;
            EstSettingH1004 = iCommon.ConvertToIntSafe(hex1.Substring(0, 1));
            EstSettingH1005 = iCommon.ConvertToIntSafe(hex1.Substring(1, 1));
            EstSettingH1006 = iCommon.ConvertToIntSafe(hex1.Substring(2, 1));
            // High halves of bytes 5, 3 and 2 give H2001, H2002 and H3001. Low halves of bytes 3
            // and 2 give H2003 and H3002.
            EstSettingH2001 = iCommonHex.str2ToInt(hex5.Substring(0, 4));
            EstSettingH2002 = iCommonHex.str2ToInt(hex3.Substring(0, 4));
            EstSettingH2003 = iCommonHex.str2ToInt(hex3.Substring(4));
            EstSettingH3001 = iCommonHex.str2ToInt(hex2.Substring(0, 4));
            EstSettingH3002 = iCommonHex.str2ToInt(hex2.Substring(4));
        }

        public void SetHeightParamB(string hex)
        {
            // Same length rule and offsets as SetHeightParamA, but only the last three bytes are
            // decoded, straight from hex.
            if (hex.Length < 34) return;

            string hex1 = iCommonHex.hexToStr2(hex.Substring(22, 2));
            string hex2 = iCommonHex.hexToStr2(hex.Substring(24, 2));
            string hex3 = iCommonHex.hexToStr2(hex.Substring(26, 2));
            string hex4 = hex.Substring(28, 2);
            string hex5 = hex.Substring(30, 2);
            string hex6 = hex.Substring(32, 2);
            EstSettingH2 = hex.Substring(22, 12);
            // H4001 and H4002 come back multiplied by 10 (byte value 25 gives 250), undoing the
            // division in GetHeightParmHexB.
            EstSettingH4001 = iCommonHex.hexToInt(hex6) * 10;
            EstSettingH4002 = iCommonHex.hexToInt(hex5) * 10;
            // Only the low three bits are kept, so H4003 reads back as 0–7 even though the whole
            // byte is sent.
            EstSettingH4003 = iCommonHex.hexToInt(hex4) & 0x07;
        }

        #endregion
    }
}

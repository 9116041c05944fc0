/*
 * Holds one sample of a device tap's live readings (speed, oil, current, voltage, temperatures,
 * status) and fills it from 32-character hex frames. SetHexStr parses three separate frame types,
 * each setting one isGetHexStr flag, so isGetHexStrAll is true only once all three parts have
 * arrived. 0A04 frames instead go through AddHexStr0A04, which buffers them per tap ID until an
 * 08, 08, 03 run appears and passes it to SetHexStr0A04. Init clears a sample for reuse and Copy
 * takes over another. ToListStr and ToStrCsv format the values for display rows and CSV lines.
 */
using Layui.Core.AppHelper;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace SYDENOR.Common.CommonDevice.EntityOut
{
    public class DeviceTapData : BindableBase
    {
        public double Time = 0;//接收数据的时间 数量值 = 单位秒 
        /// <summary>
        /// Each flag marks one parsed part of a sample. Init clears them, and SetHexStr0A04 sets
        /// all three at once.
        /// </summary>
        public bool isGetHexStr1 = false;
        public bool isGetHexStr2 = false;
        public bool isGetHexStr3 = false;

        private int _deviceTapId = 0;
        private double _dataSpeed = 0;
        private double _dataOil = 0;
        private double _dataA = 0;
        private double _dataV = 0;
        private double _dataTemp = 0;
        private double _dataTempMos = 0;
        private double _dataTempCap = 0;
        private double _dataTempMotor = 0;
        private DateTime _dataTime;
        private int _dataStatus;
        private string _dataStatusName;
        private int _typeEsc;

        public int DeviceTapId
        {
            get => _deviceTapId;
            set => SetProperty(ref _deviceTapId, value);
        }

        public double DataSpeed
        {
            get => _dataSpeed;
            set => SetProperty(ref _dataSpeed, value);
        }

        public double DataOil
        {
            get => _dataOil;
            set => SetProperty(ref _dataOil, value);
        }

        public double DataA
        {
            get => _dataA;
            set => SetProperty(ref _dataA, value);
        }

        public double DataV
        {
            get => _dataV;
            set => SetProperty(ref _dataV, value);
        }

        public double DataTemp
        {
            get => _dataTemp;
            set => SetProperty(ref _dataTemp, value);
        }

        public double DataTempMos
        {
            get => _dataTempMos;
            set => SetProperty(ref _dataTempMos, value);
        }

        public double DataTempCap
        {
            get => _dataTempCap;
            set => SetProperty(ref _dataTempCap, value);
        }

        public double DataTempMotor
        {
            get => _dataTempMotor;
            set => SetProperty(ref _dataTempMotor, value);
        }

        public DateTime DataTime
        {
            get => _dataTime;
            set => SetProperty(ref _dataTime, value);
        }

        public int DataStatus
        {
            get => _dataStatus;
            set => SetProperty(ref _dataStatus, value);
        }

        public string DataStatusName
        {
            get => _dataStatusName;
            set => SetProperty(ref _dataStatusName, value);
        }

        public int TypeEsc
        {
            get => _typeEsc;
            set => SetProperty(ref _typeEsc, value);
        }

        //数据初始化
        public void Init()
        {
            // DataTime, Time and _cache0A04 are not reset, so a reused instance still carries its
            // last timestamp and any buffered frames.
            this.DeviceTapId = 0;
            this.DataSpeed = 0;
            this.DataOil = 0;
            this.DataStatus = 0;
            this.DataStatusName = "";
            this.TypeEsc = 0;
            this.DataV = 0;
            this.DataA = 0;
            this.DataTemp = 0;
            this.DataTempMos = 0;
            this.DataTempCap = 0;
            this.DataTempMotor = 0;
            this.isGetHexStr1 = false;
            this.isGetHexStr2 = false;
            this.isGetHexStr3 = false;
        }

        //数据复制
        public void Copy(DeviceTapData deviceTapData)
        {
            // Copies every reading plus DataTime, Time and the three flags, but not the 0A04
            // buffer. A null argument throws a NullReferenceException here.
            this.DeviceTapId = deviceTapData.DeviceTapId;
            this.DataSpeed = deviceTapData.DataSpeed;
            this.DataOil = deviceTapData.DataOil;
            this.DataStatus = deviceTapData.DataStatus;
            this.DataStatusName = deviceTapData.DataStatusName;
            this.TypeEsc = deviceTapData.TypeEsc;
            this.DataV = deviceTapData.DataV;
            this.DataA = deviceTapData.DataA;
            this.DataTemp = deviceTapData.DataTemp;
            this.DataTempMos = deviceTapData.DataTempMos;
            this.DataTempCap = deviceTapData.DataTempCap;
            this.DataTempMotor = deviceTapData.DataTempMotor;
            this.DataTime = deviceTapData.DataTime;
            this.Time = deviceTapData.Time;
            this.isGetHexStr1 = deviceTapData.isGetHexStr1;
            this.isGetHexStr2 = deviceTapData.isGetHexStr2;
            this.isGetHexStr3 = deviceTapData.isGetHexStr3;
        }

        //是否获取到完整的16进制数据
        public bool isGetHexStrAll()
        {
            return isGetHexStr1 && isGetHexStr2 && isGetHexStr3;
        }

        /// <summary>
        /// Pending 0A04 frames keyed by the tap ID in characters 2–3, so frames from several taps
        /// are grouped separately. The buffer belongs to this instance, so all frames of a group
        /// must reach the same object.
        /// </summary>
        private readonly Dictionary<int, List<string>> _cache0A04 = new Dictionary<int, List<string>>();

        //设置16进制数据
        public bool SetHexStr(string hexStr)
        {
            bool resultFlag = false;
            try
            {
                // Other lengths and unknown types at characters 4–7 return false and change
                // nothing. A null string throws inside the try and also returns false. In every
                // branch characters 2–3 hold the tap ID and the payload starts at character 12.
                if (hexStr.Length == 32)
                {
                    var frameType = hexStr.Substring(4, 4);
                    if (frameType.CompareTo("524E") == 0)
                    {
                        // Two-byte fields pass through toLB before hexToInt. Oil is divided by
                        // 100, so 1234 becomes 12.34.
                        string speedHex = iCommonHex.toLB(hexStr.Substring(12, 4));
                        string oilHex = iCommonHex.toLB(hexStr.Substring(16, 4));
                        string statusHex = iCommonHex.toLB(hexStr.Substring(20, 4));
                        this.DataTime = DateTime.Now;
                        this.DeviceTapId = iCommonHex.hexToInt(hexStr.Substring(2, 2));
                        this.DataSpeed = iCommonHex.hexToInt(speedHex);
                        this.DataOil = iCommonHex.hexToInt(oilHex) / 100.0;
                        this.DataStatus = iCommonHex.hexToInt(statusHex);
                        // Joins the error name found for the status with the status as four hex
                        // digits; status 18 ends in "(0012)".
                        this.DataStatusName = DeviceErr.GetDeviceErrName(iCommonHex.hexToStr2(statusHex)) + "(" + this.DataStatus.ToString("X4") + ")";
                        // TypeEsc is the first character of the same hexToStr2 form, read as a
                        // number.
                        this.TypeEsc = Convert.ToInt16(iCommonHex.hexToStr2(statusHex).Substring(0, 1));
                        isGetHexStr1 = true;
                        resultFlag = true;
                    }
                    else if (frameType.CompareTo("534E") == 0)
                    {
                        // Voltage is unsigned tenths. Current goes through GetHexValue, so it is
                        // sign-magnitude in tenths. The one-byte temperature uses GetHexValue's
                        // one-byte rule.
                        string voltageHex = iCommonHex.toLB(hexStr.Substring(12, 4));
                        string currentHex = iCommonHex.toLB(hexStr.Substring(16, 4));
                        string tempHex = hexStr.Substring(20, 2);
                        this.DeviceTapId = iCommonHex.hexToInt(hexStr.Substring(2, 2));
                        this.DataV = iCommonHex.hexToInt(voltageHex) / 10.0;
                        this.DataA = GetHexValue(currentHex) / 10.0;
                        this.DataTemp = GetHexValue(tempHex);
                        isGetHexStr2 = true;
                        resultFlag = true;
                    }
                    else if (frameType.CompareTo("544E") == 0)
                    {
                        // Three one-byte temperatures, each decoded by GetHexValue's one-byte
                        // rule, so 0xFF reads as -1.
                        string tempMosHex = hexStr.Substring(12, 2);
                        string tempCapHex = hexStr.Substring(14, 2);
                        string tempMotorHex = hexStr.Substring(16, 2);
                        this.DeviceTapId = iCommonHex.hexToInt(hexStr.Substring(2, 2));
                        this.DataTempMos = GetHexValue(tempMosHex);
                        this.DataTempCap = GetHexValue(tempCapHex);
                        this.DataTempMotor = GetHexValue(tempMotorHex);
                        isGetHexStr3 = true;
                        resultFlag = true;
                    }
                    else if (frameType.CompareTo("0A04") == 0)
                    {
                        // 已统一由 AddHexStr0A04 走状态缓冲流程，这里直接忽略单帧直接解析以防塞入非顺序数据
                        resultFlag = false;
                    }
                }
            }
            catch { }

            // An exception leaves whatever properties were already assigned, does not set the part
            // flag and returns false.
            return resultFlag;
        }

        //设置0A04格式完整16进制数据(Frame1 + Frame2 + Frame3)
        public bool SetHexStr0A04(string frame1, string frame2, string frame3)
        {
            bool resultFlag = false;
            try
            {
                // Malformed frames are rejected before any property is touched.
                if (string.IsNullOrEmpty(frame1) || string.IsNullOrEmpty(frame2) || string.IsNullOrEmpty(frame3))
                {
                    return false;
                }

                if (frame1.Length != 32 || frame2.Length != 32 || frame3.Length != 32)
                {
                    return false;
                }

                if (frame1.Substring(4, 4) != "0A04" || frame2.Substring(4, 4) != "0A04" || frame3.Substring(4, 4) != "0A04")
                {
                    return false;
                }

                // Build0A04Bytes merges the three frames into one byte array, which must hold at
                // least 14 bytes for the fields read below.
                var data = SYDENOR.CommonDevice.DatalinkProtocol.Instance.Build0A04Bytes(frame1, frame2, frame3);

                if (data.Length < 14)
                {
                    return false;
                }

                this.DataTime = DateTime.Now;
                this.DeviceTapId = iCommonHex.hexToInt(frame1.Substring(2, 2));

                // Bytes 0–3 hold the status as little-endian 32-bit; bytes 4–5, 6–7 and 8–9 hold
                // voltage, current and MOS temperature as little-endian half-floats.
                this.DataStatus = (int)SYDENOR.CommonDevice.DatalinkProtocol.Instance.DecodeUInt32LE(data, 0);
                this.DataV = SYDENOR.CommonDevice.DatalinkProtocol.Instance.DecodeHalfFloatLE(data, 4);
                this.DataA = SYDENOR.CommonDevice.DatalinkProtocol.Instance.DecodeHalfFloatLE(data, 6);
                this.DataTempMos = SYDENOR.CommonDevice.DatalinkProtocol.Instance.DecodeHalfFloatLE(data, 8);

                // Speed is 18 bits wide: byte 10 is the low byte, byte 11 the next, and the top
                // two bits of byte 12 become bits 16–17. Bytes 0x10, 0x27, 0x59 give 10000 + 65536
                // = 75536.
                this.DataSpeed = (data[10] | (data[11] << 8) | ((data[12] & 0xC0) << 10));
                // Oil is 7 bits wide: the low six bits of byte 12 shifted left once, plus the top
                // bit of byte 13. With 0x59 and 0x80 that is 25*2 + 1 = 51.
                this.DataOil = ((data[12] & 0x3F) << 1) | ((data[13] & 0x80) >> 7);

                // Writes frame1 characters 16–19 as sixteen bit characters and takes position 8,
                // the top bit of the byte at characters 18–19: "0080" gives 1 and "007F" gives 0.
                string typeEscHex = frame1.Substring(16, 4);
                byte hiByte = Convert.ToByte(typeEscHex.Substring(0, 2), 16);
                byte loByte = Convert.ToByte(typeEscHex.Substring(2, 2), 16);
                List<byte> byteArray = new List<byte>();
                byteArray.Add(hiByte);
                byteArray.Add(loByte);
                byte[] bytes = byteArray.ToArray();
                System.Text.StringBuilder binaryString = new System.Text.StringBuilder();
                foreach (byte b in bytes)
                {
                    binaryString.Append(Convert.ToString(b, 2).PadLeft(8, '0'));
                }
                string binary = binaryString.ToString();
                this.TypeEsc = Convert.ToInt16(binary.Substring(8, 1));

                // Bytes 0–1 of the payload, as four hex characters, go through the same toLB and
                // hexToStr2 steps SetHexStr uses for the name lookup. X4 prints the full 32-bit
                // status, so values above 0xFFFF show more than four digits.
                string statusHex = iCommonHex.hexToStr2(iCommonHex.toLB(BitConverter.ToString(data).Replace("-", "").Substring(0, 4)));
                this.DataStatusName = DeviceErr.GetDeviceErrName(statusHex) + "(" + this.DataStatus.ToString("X4") + ")";

                // 三帧组合完整，视为数据已就绪
                isGetHexStr1 = true;
                isGetHexStr2 = true;
                isGetHexStr3 = true;

                resultFlag = true;
            }
            catch
            {
                // Properties assigned before the exception keep their new values; the flags stay
                // as they were.
                resultFlag = false;
            }

            return resultFlag;
        }

        //添加16进制数据至缓冲区(解析0A04格式数据)
        public bool AddHexStr0A04(string hexStr)
        {
            bool bResult = false;

            try
            {
                // Only 32-character 0A04 frames are queued; anything else returns false and leaves
                // the buffer alone.
                if (string.IsNullOrEmpty(hexStr) || hexStr.Length != 32)
                {
                    return false;
                }

                string flag = hexStr.Substring(4, 4);
                if (flag != "0A04")
                {
                    return false;
                }

                int deviceTapId = iCommonHex.hexToInt(hexStr.Substring(2, 2));

                // 将数据暂存到设备独立队列中，连续3个包按帧类型(08, 08, 03)匹配后解析

                if (!_cache0A04.ContainsKey(deviceTapId))
                {
                    _cache0A04[deviceTapId] = new List<string>();
                }

                var queue = _cache0A04[deviceTapId];
                queue.Add(hexStr);

                // With fewer than three frames the loop is skipped and the frame just waits. A
                // wrong head is dropped one frame at a time: queue [03, 08, 08] plus a new 03
                // drops the first 03, then decodes 08, 08, 03.
                while (queue.Count >= 3)
                {
                    if (Is0A04FrameFlag(queue[0], "08") && Is0A04FrameFlag(queue[1], "08") && Is0A04FrameFlag(queue[2], "03"))
                    {
                        bResult = SetHexStr0A04(queue[0], queue[1], queue[2]);
                        // The group is removed even if SetHexStr0A04 rejects it. The break decodes
                        // at most one group per call and leaves later frames queued.
                        queue.RemoveRange(0, 3);
                        break;
                    }
                    else
                    {
                        // 舍弃一个不匹配的包作为噪音头，继续向前游标
                        queue.RemoveAt(0);
                    }
                }
            }
            catch { }

            // True only when this call completed a group that SetHexStr0A04 accepted; merely
            // buffering returns false.
            return bResult;
        }

        private bool Is0A04FrameFlag(string hexStr, string expectedType)
        {
            // The frame subtype sits at characters 10–11. Null or shorter strings never match.
            return !string.IsNullOrEmpty(hexStr) && hexStr.Length >= 12 && hexStr.Substring(10, 2) == expectedType;
        }

        public void ToListStr(ref List<string> list, string timeSpace, int index)
        {
            // Appends eleven cells in a fixed order: time in whole seconds, speed with default
            // formatting, the electrical and temperature values with one decimal, then the
            // caller's timeSpace, the status name and index.
            list.Add(this.Time.ToString("F0") + "s");
            list.Add(this.DataSpeed.ToString() + "Rpm");
            list.Add(this.DataOil.ToString("F1") + "%");
            list.Add(this.DataA.ToString("F1") + "A");
            list.Add(this.DataV.ToString("F1") + "V");
            list.Add(this.DataTempMos.ToString("F1") + "°C");
            list.Add(this.DataTempCap.ToString("F1") + "°C");
            list.Add(this.DataTempMotor.ToString("F1") + "°C");
            list.Add(timeSpace);
            list.Add(this.DataStatusName);
            list.Add(index.ToString());
        }

        public string ToStrCsv(int canFlag, int canRate)
        {
            string deviceTapId;
            // IDs below 10 get a leading zero, so 7 becomes "07".
            if (this.DeviceTapId < 10)
            {
                deviceTapId = "0" + this.DeviceTapId.ToString();
            }
            else
                deviceTapId = this.DeviceTapId.ToString();

            string dataSpeed = "";
            // Exact zeros of speed, oil and the three temperatures are written as "0". Current and
            // voltage always use one decimal, so 0 gives "0.0".
            if (this.DataSpeed == 0)
            {
                dataSpeed = "0";
            }
            else
                dataSpeed = this.DataSpeed.ToString("F1");

            string dataOil = "";
            if (this.DataOil == 0)
            {
                dataOil = "0";
            }
            else
                dataOil = this.DataOil.ToString("F1");

            string dataA = this.DataA.ToString("F1");
            string dataV = this.DataV.ToString("F1");

            string dataTempMos = "";
            if (this.DataTempMos == 0)
            {
                dataTempMos = "0";
            }
            else
                dataTempMos = this.DataTempMos.ToString("F1");

            string dataTempCap = "";
            if (this.DataTempCap == 0)
            {
                dataTempCap = "0";
            }
            else
                dataTempCap = this.DataTempCap.ToString("F1");

            string dataTempMotor = "";
            if (this.DataTempMotor == 0)
            {
                dataTempMotor = "0";
            }
            else
                dataTempMotor = this.DataTempMotor.ToString("F1");

            string dataStatus = this.DataStatus.ToString();
            // DataTime is written as a seconds timestamp with six decimals.
            string dataTime = Layui.Core.AppHelper.DateTimeToTimestamp.ToTimestampSeconds(this.DataTime).ToString("F6");
            string dataCanSendType = "";
            // canFlag 1 writes "1" and any other value writes "HwCAN"; canRate is written as
            // given.
            if (canFlag == 1)
            {
                dataCanSendType = "1";
            }
            else
            {
                dataCanSendType = "HwCAN";
            }
            string dataCanSendRate = canRate.ToString();

            // Twelve columns: id, speed, oil, current, voltage, MOS, capacitor and motor
            // temperatures, decimal status, timestamp, CAN type and CAN rate. DataTemp is not
            // included.
            return deviceTapId + "," + dataSpeed + "," + dataOil + "," + dataA + "," + dataV + "," +
                 dataTempMos + "," + dataTempCap + "," + dataTempMotor + "," + dataStatus + "," + dataTime + "," + dataCanSendType + "," + dataCanSendRate;

        }

        /// <summary>
        /// Builds a new sample from the three separate frame types, at the offsets SetHexStr uses,
        /// without checking length or type, so a short frame makes Substring throw. Oil is divided
        /// by 10 here. TypeEsc and the isGetHexStr flags keep their defaults, so isGetHexStrAll is
        /// false on the result.
        /// </summary>
        public static DeviceTapData GetData(string frame1, string frame2, string frame3)
        {
            string speedHex = iCommonHex.toLB(frame1.Substring(12, 4));
            string oilHex = iCommonHex.toLB(frame1.Substring(16, 4));
            string statusHex = iCommonHex.toLB(frame1.Substring(20, 4));

            string voltageHex = iCommonHex.toLB(frame2.Substring(12, 4));
            string currentHex = iCommonHex.toLB(frame2.Substring(16, 4));
            string tempHex = frame2.Substring(20, 2);

            string tempMosHex = frame3.Substring(12, 2);
            string tempCapHex = frame3.Substring(14, 2);
            string tempMotorHex = frame3.Substring(16, 2);

            DeviceTapData data = new DeviceTapData();
            data.DataTime = DateTime.Now;
            data.DeviceTapId = iCommonHex.hexToInt(frame1.Substring(2, 2));
            data.DataSpeed = iCommonHex.hexToInt(speedHex);
            data.DataOil = iCommonHex.hexToInt(oilHex) / 10.0;
            data.DataV = iCommonHex.hexToInt(voltageHex) / 10.0;
            data.DataA = GetHexValue(currentHex) / 10.0;
            data.DataTemp = GetHexValue(tempHex);
            data.DataTempMos = GetHexValue(tempMosHex);
            data.DataTempCap = GetHexValue(tempCapHex);
            data.DataTempMotor = GetHexValue(tempMotorHex);
            data.DataStatus = iCommonHex.hexToInt(statusHex);
            data.DataStatusName = DeviceErr.GetDeviceErrName(iCommonHex.hexToStr2(statusHex)) + "(" + data.DataStatus.ToString("X4") + ")";

            return data;
        }

        /// <summary>
        /// Two converted bytes decode as sign-magnitude, and a single byte treats values above 215
        /// as negative. Any other byte count returns 0.
        /// </summary>
        public static int GetHexValue(string hexStr)
        {
            int val = 0;

            byte[] hexData = iCommonHex.toBytesByHexStr(hexStr);
            if (hexData.Length == 2)
            {
                // The top bit is the sign and the other 15 bits the magnitude, not two's
                // complement: 0x8005 gives -5 and 0x0105 gives 261.
                if ((hexData[0] & 0x80) != 0) // 检查是否存在符号位
                {
                    // 处理负数
                    val = (((hexData[0] & 0x7F) * 256) + hexData[1]) * -1; 
                }
                else
                {
                    // 处理正数
                    val = (hexData[0] * 256) + hexData[1];
                }
            }
            else if (hexData.Length == 1)
            {
                val = hexData[0];
                // Single bytes 216–255 map to -40 through -1 (0xFF gives -1); 0–215 stay positive.
                if (val > 215)
                {
                    val = val - 256;
                }
            }

            return val;
        }
    }
}

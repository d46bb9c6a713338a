/*
 * Decodes reply frames from a blood-pressure monitor into strings, dates and setting objects. Each
 * parser takes the whole frame, whose header byte at index 0 is never read. It checks the length
 * and, in most parsers, the checksum, and returns false with the out value left at its default
 * when a check fails. There are two checksum forms: CheckSumData compares one trailing binary
 * byte, while CheckSum compares two trailing ASCII hex digits and is used for frames whose payload
 * is itself hex text. Text fields are decoded through FormatTransfer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using WBP_Home.Class;
using WBP_Home.Enum;

namespace WBP_Home.Decode
{
    public abstract class DeviceInfoParser
    {
        /// <summary>
        /// Sums bytes 1 to size-3 modulo 256, formats the sum as two uppercase hex digits and
        /// compares their ASCII codes with the last two bytes. For example, payload bytes 0x30 and
        /// 0x31 sum to 0x61, so the frame must end with '6' '1' (0x36, 0x31).
        /// </summary>
        static bool CheckSum(List<byte> DataAry, int size)
        {
            if (size < 2)
            {
                return false;
            }

            byte checksum = 0;

            try
            {
                // 算checksum
                for (int i = 1; i <= size - 3; i++)
                {
                    // Casual check sum
                    checksum = (byte)(checksum + DataAry[i]); // 累加
                }
            }
            catch
            {
            }


            char[] checksumHexASCII = checksum.ToString("X2").ToCharArray();
            char[] checkSumHexAry = new char[]
            {
                checksumHexASCII[checksumHexASCII.Length - 2],
                checksumHexASCII[checksumHexASCII.Length - 1]
            };
            var checksumBytes = Encoding.ASCII.GetBytes(checkSumHexAry);

            if (size == 0 || DataAry[size - 2] != checksumBytes[0] || DataAry[size - 1] != checksumBytes[1])
                return false;

            return true;
        }

        /// <summary>
        /// Sums bytes 1 to size-2 modulo 256 and compares the result with the last byte; comparing
        /// hex strings gives the same answer as comparing the bytes. Any exception, such as size
        /// exceeding the list, gives false.
        /// </summary>
        static bool CheckSumData(List<byte> DataAry, int size)
        {
            byte checksum = 0;

            // 算checksum
            try
            {
                for (int i = 1; i <= size - 2; i++)
                {
                    // Casual check sum
                    checksum = (byte)(checksum + DataAry[i]); // 累加
                }

                var checksumHex = string.Format("{0:X2}", checksum);
                return string.Format("{0:X2}", DataAry[size - 1]) == checksumHex;
            }
            catch
            {
            }

            return false;

        }

        /// <summary>
        /// 解析 DeviceID
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="Device_ID"></param>
        /// <returns></returns>
        internal static bool ParseDeviceID(List<byte> dataAry, out string Device_ID)
        {
            Device_ID = string.Empty;

            // The frame is a header, seven ID bytes and one binary checksum.
            if (dataAry.Count != 9)
            {
                return false;
            }

            if (!CheckSumData(dataAry, dataAry.Count))
            {
                return false;
            }

            byte[] tmpDataAry = dataAry.ToArray();

            string deviceIDHex = string.Empty;

            if (tmpDataAry != null)
            {
                StringBuilder sbArray = new StringBuilder();

                // Skips the header and the checksum, so seven bytes become 14 uppercase hex
                // characters; for example, 0x0A 0x1B ... gives "0A1B...".
                for (int iter = 1; iter < tmpDataAry.Length - 1; iter++)
                {
                    sbArray.Append(tmpDataAry[iter].ToString("X2"));
                }

                deviceIDHex = sbArray.ToString();
            }

            Device_ID = deviceIDHex;

            return true;
        }

        /// <summary>
        /// 解析 DeviceSN
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="deviceSN"></param>
        /// <returns></returns>
        internal static bool ParseDeviceSN(List<byte> dataAry, out string deviceSN)
        {
            deviceSN = string.Empty;

            // The frame is a header, 20 ASCII text bytes and one binary checksum.
            if (dataAry.Count != 22)
            {
                return false;
            }

            if (!CheckSumData(dataAry, dataAry.Count))
            {
                return false;
            }

            int length = 0;
            // The serial ends at the first zero byte or after 20 bytes, whichever comes first.
            for (int i = 1; i <= 20; i++)
            {
                if (dataAry[i] == 0)
                {
                    break;
                }
                else
                {
                    length++;
                }
            }

            deviceSN = Encoding.ASCII.GetString(dataAry.ToArray(), 1, length);

            return true;
        }

        /// <summary>
        /// 解析 ID, 可包含DeviceID 和名字
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        internal static bool ParseID(List<byte> dataAry, out string deviceID)
        {
            deviceID = string.Empty;

            // Needs more than 32 bytes, though only bytes 1 to 22 are decoded.
            if (dataAry.Count <= 32)
            {
                return false;
            }

            if (!CheckSum(dataAry, dataAry.Count))
            {
                return false;
            }

            int i = 1;
            // i only counts, rising 1, 3, ... 21 for 11 passes, while j reads the pairs 1-2, 3-4
            // ... 21-22. Each pair is two ASCII hex digits decoded to one character, so '4' '1'
            // gives "A". Zero pairs and whitespace characters are dropped.
            for (int j = 1; i <= 22; j++)
            {
                string ID = FormatTransfer.ByteToString(new byte[] { dataAry[j], dataAry[++j] });
                if (ID != "\0" && !string.IsNullOrWhiteSpace(ID))
                {
                    deviceID += ID;
                }
                i += 2;
            }

            return true;
        }

        /// <summary>
        /// 解析 DeviceName
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public static bool ParseDeviceName(List<byte> dataAry, out string deviceName)
        {
            deviceName = string.Empty;

            if (!CheckSum(dataAry, dataAry.Count))
            {
                return false;
            }

            // Decodes every two-byte hex pair between the header and the two checksum digits; the
            // ++i inside the call plus the loop's i++ move two bytes per pass. Unlike ParseID,
            // zero pairs are kept as "\0" characters.
            for (int i = 1; i < dataAry.Count - 2; i++)
            {
                deviceName += FormatTransfer.ByteToString(new byte[] { dataAry[i], dataAry[++i] });
            }

            return true;
        }

        /// <summary>
        /// 解析 DeviceDateTime
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="deviceDateTime"></param>
        /// <returns></returns>
        internal static bool ParseDeviceDateTime(List<byte> dataAry, out DateTimeOffset deviceDateTime)
        {
            deviceDateTime = DateTimeOffset.MinValue;//設置預設初始值

            // The bytes hold two-digit ASCII fields: month at 1-2, day at 3-4, year at 5-6, hour
            // at 9-10, minute at 11-12 and second at 13-14, and bytes 7-8 are not read. Non-digit
            // text makes Int32.Parse throw inside FormatTransfer, which is not caught here.
            if (dataAry.Count < 17)
            {
                return false;
            }

            if (!CheckSum(dataAry, dataAry.Count))
            {
                return false;
            }

            byte[] year = new byte[] { dataAry[5], dataAry[6] };
            byte[] month = new byte[] { dataAry[1], dataAry[2] };
            byte[] date = new byte[] { dataAry[3], dataAry[4] };
            byte[] hour = new byte[] { dataAry[9], dataAry[10] };
            byte[] minute = new byte[] { dataAry[11], dataAry[12] };
            byte[] sec = new byte[] { dataAry[13], dataAry[14] };

            deviceDateTime = FormatTransfer.DateTimeByteToAsc(year, month, date, hour, minute, sec);

            return true;
        }

        /// <summary>
        /// 解析 BPMSetting
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="bpmSetting"></param>
        /// <returns></returns>
        internal static bool ParseBPMSetting(List<byte> dataAry, out BPMSetting bpmSetting)
        {
            bpmSetting = new BPMSetting();
            // The frame layout is a header, 12 setting bytes and a binary checksum.
            if (dataAry.Count != 14)
            {
                return false;
            }

            if (CheckSumData(dataAry, dataAry.Count))
            {
                // With the count fixed at 14 above, this is always 1, so each index below is one
                // past the field's position in the payload.
                int headerLength = dataAry.Count == 13 ? 0 : 1;

                bpmSetting.MorAFrom = dataAry[0 + headerLength];
                bpmSetting.MorATo = dataAry[1 + headerLength];
                bpmSetting.EveAFrom = dataAry[2 + headerLength];
                bpmSetting.EveATo = dataAry[3 + headerLength];
                bpmSetting.DiagTimes = dataAry[4 + headerLength];
                // A little-endian 16-bit value with byte 6 low and byte 7 high: 0x2C and 0x01 give
                // 44 + 256 = 300.
                bpmSetting.WaitTime = dataAry[6 + headerLength] * 256 + dataAry[5 + headerLength];
                bpmSetting.RESTTime = dataAry[7 + headerLength];
                bpmSetting.WorkingDay = dataAry[8 + headerLength];
                // BitArray index 0 is the least significant bit, so setting1Bits[0] is mask 0x01
                // and setting1Bits[7] is 0x80.
                BitArray setting1Bits = new BitArray(new byte[] { dataAry[9 + headerLength] });
                bpmSetting.Setting1.Linear_Or_Passive_Value = setting1Bits[0];
                bpmSetting.Setting1.MeasureOnOffLine = setting1Bits[1];
                bpmSetting.Setting1.O12h_Or_24h = setting1Bits[2];
                bpmSetting.Setting1.AutoSendDataAfterMeasure = setting1Bits[3];
                bpmSetting.Setting1.BeepOn_Or_BeepOff = setting1Bits[4];
                bpmSetting.Setting1.WithEliminate1DayReading = setting1Bits[5];
                bpmSetting.Setting1.Kpa = setting1Bits[6];
                bpmSetting.Setting1.With_Or_Without_LabVIEW_RS232 = setting1Bits[7];

                bpmSetting.MemorySet = dataAry[10 + headerLength];

                // As with Setting1, bit n maps to the nth flag in the class's declared order.
                BitArray setting2Bits = new BitArray(new byte[] { dataAry[11 + headerLength] });
                bpmSetting.Setting2.ALL_AFIBOn_Or_AFIBOff = setting2Bits[0];
                bpmSetting.Setting2.UsualMode_PADOn_Or_PADOff = setting2Bits[1];
                bpmSetting.Setting2.UsualMode_AFIBOn_Or_AFIBOff = setting2Bits[2];
                bpmSetting.Setting2.ALL_BeepOn_Or_BeepOff = setting2Bits[3];
                bpmSetting.Setting2.ALL_PADOn_Or_PADOff = setting2Bits[4];
                bpmSetting.Setting2.NocturnalModePAD = setting2Bits[5];
                bpmSetting.Setting2.NocturnalModeAFIB = setting2Bits[6];
                bpmSetting.Setting2.NocturnalMode = setting2Bits[7];

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a second 14-byte settings frame with a trailing binary checksum; frame bytes 1 to
        /// 5 and 11 are not read here.
        /// </summary>
        public static bool ParseBPMSetting2(List<byte> dataAry, out BPMSetting2 bpmSetting)
        {
            bpmSetting = new BPMSetting2();

            if (dataAry.Count != 14)
            {
                return false;
            }

            if (CheckSumData(dataAry, dataAry.Count))
            {
                int headerLength = dataAry.Count == 13 ? 0 : 1;

                // Any byte other than 3, 4 or 5 still casts, giving an unnamed BaudRate value.
                bpmSetting.BaudRate = (BaudRate)dataAry[7 + headerLength];
                // Stored in tenths, so a byte of 31 gives 3.1.
                bpmSetting.Batteryf = dataAry[11 + headerLength] / 10d;
                bpmSetting.OffsetYear = dataAry[9 + headerLength];
                // Bit 2 of the next byte (value 4) times 64 adds 256, acting as a ninth bit: 0x2C
                // with that bit set gives 44 + 256 = 300.
                bpmSetting.HI_infPressure = dataAry[5 + headerLength] + ((dataAry[6 + headerLength] & 0b00000100) * 64);

                // Bits 0-6 follow the order in which BPMSetting3.ToArray packs them; bit 7 is
                // ignored.
                BitArray setting3Bits = new BitArray(new byte[] { dataAry[8 + headerLength] });
                bpmSetting.Setting3.MAPCorrection = setting3Bits[0];
                bpmSetting.Setting3.RxWakeup = setting3Bits[1];
                bpmSetting.Setting3.HomeAUI = setting3Bits[2];
                bpmSetting.Setting3.HideDiagnosticModeResults = setting3Bits[3];
                bpmSetting.Setting3.Bluetooth = setting3Bits[4];
                bpmSetting.Setting3.Bluetooth_NewUI = setting3Bits[5];
                bpmSetting.Setting3.FactoryTest = setting3Bits[6];

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 解析 MeasurementSetting
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="MeasurementSetting"></param>
        /// <returns></returns>
        internal static bool ParseMeasurementSetting(List<byte> dataAry, out MeasurementSetting MeasurementSetting)
        {
            MeasurementSetting = new MeasurementSetting();

            // Only the length is checked: the checksum byte at index 14 is not verified, and bytes
            // 5 and 7-13 are skipped.
            if (dataAry.Count != 15)
            {
                return false;
            }

            MeasurementSetting.MeasurementTimes = dataAry[1];
            MeasurementSetting.RestTime = (Measurement_Setting_Time)dataAry[2];
            MeasurementSetting.IntervalTime = (Measurement_Setting_Time)dataAry[3];
            // Convert.ToBoolean on a byte is true for any nonzero value.
            MeasurementSetting.ExcludeAverage = Convert.ToBoolean(dataAry[4]);
            MeasurementSetting.SW_Afib = Convert.ToBoolean(dataAry[6]);

            return true;
        }


        /// <summary>
        /// 解析 NocturnalSetting
        /// </summary>
        /// <param name="dataAry"></param>
        /// <param name="NocturnalSetting"></param>
        /// <returns></returns>
        internal static bool ParseNocturnalSetting(List<byte> dataAry, out NocturnalSetting NocturnalSetting)
        {
            NocturnalSetting = new NocturnalSetting();

            // Checks only the length, with no checksum; bytes 1-5 follow
            // NocturnalSetting.ToArray's order, one byte further in because of the header.
            if (dataAry.Count != 6)
            {
                return false;
            }

            NocturnalSetting.Enable = Convert.ToBoolean(dataAry[1]);
            NocturnalSetting.StartYear = dataAry[2];
            NocturnalSetting.StartMonth = dataAry[3];
            NocturnalSetting.StartDay = dataAry[4];
            NocturnalSetting.StartHour = dataAry[5];

            return true;
        }
    }
}

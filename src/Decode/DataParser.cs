/*
 * Decodes measurement packets, made of systolic, diastolic and pulse readings with packed date and
 * flag bytes, into Data, AvgData, NocturnalData, MemoryIndex and count values. Each internal Parse
 * method takes one whole packet as a byte list and checks its length, and in most cases its
 * checksum through CheckSumData. On a mismatch it returns false, and its out value stays a freshly
 * built, empty object. Several parsers share two private decoders: one reads a 7-byte record
 * (three readings and then four packed bytes), the other a 17-byte averaged record. The diagnostic
 * and nocturnal parsers repeat the same bit unpacking inline. The static ErrCount is the only
 * shared state, and only the nocturnal parser changes it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WBP_Home.Class;

namespace WBP_Home.Decode
{
    /// <summary>
    /// All members are static, so the class only groups the parsers. Being abstract, it cannot be
    /// instantiated.
    /// </summary>
    public abstract class DataParser
    {

        /// <summary>
        /// Incremented once per nocturnal record that carries the error marker pair, including code
        /// 0x04. Nothing in this class resets it, so the count keeps growing across calls and
        /// packets.
        /// </summary>
        public static int ErrCount;

        /// <summary>
        /// Returns true when the last byte, at index size-1, equals the 8-bit sum of bytes 1
        /// through size-2. Byte 0 and the checksum byte itself are left out of the sum.
        /// </summary>
        static bool CheckSumData(List<byte> DataAry, int size)
        {
            Byte checksum = 0x00;
            try
            {

                for (int i = 1; i <= size - 2; i++)
                {
                    // The byte cast wraps the sum modulo 256. For example, bytes 0x10 and 0xF5 sum
                    // to 0x105, which is kept as 0x05.
                    checksum = (byte)(checksum + DataAry[i]);
                }
                string strChk = String.Format("{0:X2}", checksum);

                // Both sides are formatted as two-digit uppercase hex, so this amounts to
                // comparing the two byte values directly.
                if (String.Format("{0:X2}", DataAry[size - 1]) == strChk)
                    return true;
                else
                    return false;

            }
            catch (Exception)
            {
            }
            // Also reached after any exception. For example, size 0 makes the code read index -1,
            // and a size larger than the list reads past its end; both land here and return false.
            return false;
        }

        /// <summary>
        /// Expects 30 + 17 * dataAry[3] bytes: a header, dataAry[3] averaged records and a checksum
        /// byte. Byte 1 becomes Mode. MData stays empty whenever false is returned.
        /// </summary>
        internal static bool ParseUsuDataWithEachMeasurements(List<byte> dataAry, out UsualDataWithEachMeasurements UsualDataWithEach, int OffSetYear = 0)
        {
            UsualDataWithEach = new UsualDataWithEachMeasurements();
            UsualDataWithEach.MData = new List<AvgData>();
            if (dataAry.Count <= 4)
            {
                return false;
            }
            // Example: dataAry[3] = 2 gives 2 * 17 + 30 = 64 bytes. The records sit at 29 and 46,
            // the second ends at index 62, and the checksum is at 63.
            int datasize = dataAry[3] * 17 + 30;
            if (dataAry.Count != datasize)
            {
                return false;
            }
            if (!CheckSumData(dataAry, dataAry.Count))
            {
                return false;
            }
            if (dataAry.Count < 28)
            {
                return false;
            }
            UsualDataWithEach.History_Data_Number = dataAry[3];
            UsualDataWithEach.Mode = dataAry[1];
            for (int j = 0; j < UsualDataWithEach.History_Data_Number; j++)
            {
                // Each 17-byte record is decoded by DecodeUsualModeAvgData. The offset 29 + 17 * j
                // places the last record immediately before the checksum byte.
                UsualDataWithEach.MData.Add(DecodeUsualModeAvgData(dataAry, 29 + 17 * j, OffSetYear));
            }
            return true;
        }

        /// <summary>
        /// Reads count 7-byte records, then one trailing reading triple, so on success the list
        /// holds count + 1 entries. OffSetYear is passed on to each decoded record's year.
        /// </summary>
        internal static bool ParseUsuData(List<byte> dataAry, out List<Data> usuData, int OffSetYear = 0)
        {
            usuData = new List<Data>();
            if (dataAry.Count < 15)
            {
                return false;
            }
            int datasize = 0;
            // When byte 7 is 1, the record count is fixed at 250, whatever byte 1 holds.
            if (dataAry[7] == 1)
            {
                datasize = 249;
            }
            else
            {
                datasize = dataAry[1] - 2;
            }
            // Example: byte 1 = 4 and byte 7 not 1 give 23 + 2 * 7 = 37 bytes. In the fixed case
            // the length is 23 + 249 * 7 = 1766.
            datasize = 23 + datasize * 7;
            if (dataAry.Count != datasize)
            {
                return false;
            }
            if (!CheckSumData(dataAry, dataAry.Count))
            {
                return false;
            }
            if (dataAry.Count < 15)
            {
                return false;
            }


            // count is byte 1 minus one, or 250 in the fixed case. The check below, 16 + 7 *
            // count, equals the length computed above in both cases: 9 + 7 * byte1 for the normal
            // case and 1766 for the fixed one.
            int count = dataAry[1] - 1;
            if (dataAry[7] == 1)
            {
                count = 250;
            }

            if (7 + count * 7 + 9 != dataAry.Count)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {

                // The offset 1 + 7 * (i + 1) is 8 + 7i, so records begin right after the 8-byte
                // header.
                usuData.Add(DecodeUsualModeData(dataAry, 1 + 7 * (i + 1), OffSetYear));

            }

            // The triple after the last record has no date bytes decoded. Its time is set to
            // DateTimeOffset.MinValue, which marks it as having no date.
            Data data3 = new Data()
            {
                Systole = dataAry[8 + 7 * count + 0],
                Diastole = dataAry[8 + 7 * count + 1],
                Pulse = dataAry[8 + 7 * count + 2],
                MeasureDateTime = DateTimeOffset.MinValue,
                DataType = Data.DataTypeEnum.usual
            };
            usuData.Add(data3);
            return true;
        }

        /// <summary>
        /// Reads 56 fixed 7-byte diagnostic records, then three summary triples: average, morning
        /// and evening. The packet must pass the checksum and be at least 422 bytes long. Every
        /// returned entry has DataType diagnostic.
        /// </summary>
        internal static bool ParseDiagData(List<byte> dataAry, out List<Data> diagData, int OffSetYear = 0)
        {
            diagData = new List<Data>();
            int count = 56;
            // The checksum runs first. A list too short for it makes CheckSumData fail, and false
            // is returned here.
            if (!CheckSumData(dataAry, dataAry.Count) || dataAry.Count <= 421)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                Data data = new Data()
                {
                    Systole = dataAry[1 + 7 * i + 0],
                    Diastole = dataAry[1 + 7 * i + 1],
                    Pulse = dataAry[1 + 7 * i + 2]
                };

                // These four bytes carry the date, time and flag bits. The same layout is used by
                // DecodeUsualModeData.
                String bits1 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[1 + 7 * i + 3]));
                String bits2 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[1 + 7 * i + 4]));
                String bits3 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[1 + 7 * i + 5]));
                String bits4 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[1 + 7 * i + 6]));


                // Character 0 of each 8-character bit string is treated as the most significant
                // bit. The 5-bit year is bits4[0] followed by bits1[0..3], e.g. "10111" = 23, which
                // gives year "2023" when the offset is 0.
                String sb_year = String.Empty;
                sb_year += bits4[0].ToString();
                for (int d = 0; d < 4; d++)
                {
                    sb_year += bits1[d].ToString();
                }

                int year = Convert.ToByte(sb_year, 2);
                // The year plus OffSetYear is written after the literal "20" with at least two
                // digits. For example, 5 becomes "2005" and 23 becomes "2023".
                var time_y = String.Format(@"20{0:00}", year + OffSetYear);

                String sb_month = String.Empty;
                // Month is 4 bits, day is 5 bits, hour is 5 bits split across bits2 and bits3, and
                // minute is the 6 low bits of bits3.
                for (int k = 4; k < 8; k++)
                {
                    sb_month += bits1[k].ToString();
                }

                var time_mon = Convert.ToByte(sb_month, 2).ToString();

                String sb_date = String.Empty;

                for (int j = 0; j < 5; j++)
                {
                    sb_date += bits2[j].ToString();
                }

                var time_d = Convert.ToByte(sb_date, 2).ToString();

                String sb_time_HH = String.Empty;
                for (int d = 5; d < 8; d++)
                {
                    sb_time_HH += bits2[d].ToString();
                }

                for (int g = 0; g < 2; g++)
                {
                    sb_time_HH += bits3[g].ToString();
                }

                int time_HH = Convert.ToByte(sb_time_HH, 2);

                String sb_time_MM = String.Empty;
                for (int d = 2; d < 8; d++)
                {
                    sb_time_MM += bits3[d].ToString();
                }

                int time_MM = Convert.ToByte(sb_time_MM, 2);
                // Month 0 with day 0 is treated as "no date". Any other month or day outside the
                // calendar makes the DateTimeOffset constructor throw ArgumentOutOfRangeException,
                // and nothing in this method catches it.
                if (time_mon == "0" && time_d == "0")
                {
                    data.MeasureDateTime = DateTimeOffset.MinValue;
                }
                else
                {
                    // The offset is the machine's local UTC offset at the moment of parsing, not a
                    // value read from the packet.
                    data.MeasureDateTime = new DateTimeOffset(int.Parse(time_y), Int32.Parse(time_mon), Int32.Parse(time_d), time_HH, time_MM, 0, DateTimeOffset.Now.Offset);
                }
                // The last bit of the fourth packed byte marks atrial fibrillation.
                if (bits4[7] != '0')
                {
                    data.Arr = ArrhythmiaEnum.AFIB;
                }
                else
                {
                    data.Arr = ArrhythmiaEnum.noArr;
                }

                // The am bit takes precedence over the pm bit. If neither bit is set, Ampm keeps
                // the default from Data.
                if (bits4[5] != '0')
                {
                    data.Ampm = Data.AMPM.am;
                }
                else
                {
                    if (bits4[6] != '0')
                    {
                        data.Ampm = Data.AMPM.pm;
                    }
                }
                data.DataType = Data.DataTypeEnum.diagnostic;
                diagData.Add(data);

            }

            // The summary triples follow the 56 records at offsets 393 (average), 400 (morning)
            // and 407 (evening). Their date bytes are not read.
            Data data1 = new Data()
            {
                Systole = dataAry[1 + 7 * count + 0],
                Diastole = dataAry[1 + 7 * count + 1],
                Pulse = dataAry[1 + 7 * count + 2],
                DateType = Data.DateTypeEnum.Average,
                DataType = Data.DataTypeEnum.diagnostic
            };
            diagData.Add(data1);

            Data data2 = new Data()
            {
                Systole = dataAry[1 + 7 * (count + 1) + 0],
                Diastole = dataAry[1 + 7 * (count + 1) + 1],
                Pulse = dataAry[1 + 7 * (count + 1) + 2],
                DateType = Data.DateTypeEnum.Morning,
                DataType = Data.DataTypeEnum.diagnostic
            };
            diagData.Add(data2);

            Data data3 = new Data()
            {
                Systole = dataAry[1 + 7 * (count + 2) + 0],
                Diastole = dataAry[1 + 7 * (count + 2) + 1],
                Pulse = dataAry[1 + 7 * (count + 2) + 2],
                DateType = Data.DateTypeEnum.Evening,
                DataType = Data.DataTypeEnum.diagnostic
            };
            // An all-zero evening triple gets MinValue as its time. The average and morning
            // entries keep whatever default Data gives them.
            if (data3.Systole == 0 && data3.Diastole == 0 && data3.Pulse == 0)
            {
                data3.MeasureDateTime = DateTimeOffset.MinValue;
            }
            diagData.Add(data3);
            return true;
        }

        /// <summary>
        /// The layout is one header byte, then n records of 7 bytes, then a checksum, so Count
        /// minus 2 must be divisible by 7. A 2-byte packet yields an empty list and true.
        /// </summary>
        internal static bool ParseMemoData(List<byte> dataAry, out List<DateTimeOffset> memoData)
        {
            memoData = new List<DateTimeOffset>();
            if (!CheckSumData(dataAry, dataAry.Count))
            {
                return false;
            }
            int count = (dataAry.Count - 2) / 7;

            if ((dataAry.Count - 2) % 7 != 0)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                // Each record holds six plain date and time bytes. The seventh byte, at 7 + 7i, is
                // not read.
                int year = dataAry[1 + 7 * i];
                int month = dataAry[2 + 7 * i];
                int day = dataAry[3 + 7 * i];
                int Hour = dataAry[4 + 7 * i];
                int Minute = dataAry[5 + 7 * i];
                int second = dataAry[6 + 7 * i];
                // The year is simply 2000 plus the raw byte, and OffSetYear is not applied here.
                // An invalid month, day or time makes the constructor throw.
                memoData.Add(new DateTimeOffset(2000 + year, month, day, Hour, Minute, second, DateTimeOffset.Now.Offset));

            }
            return true;

        }

        /// <summary>
        /// A null array gives an empty string. Every byte, including the last, is followed by a
        /// space.
        /// </summary>
        public static String ToHexString(byte[] bytes) // 0xae 0x00 0x00 0xc0 0xff 0xee -> "AE 00 00 C0 FF EE "
        {
            String hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                for (int i = 0; i < bytes.Length; i++)
                {
                    strB.Append(bytes[i].ToString("X2"));
                    strB.Append(" ");
                }
                hexString = strB.ToString();
            }

            return hexString;
        }


        /// <summary>
        /// NocturnalData.Times is taken from byte 1, and one ABP Data entry is produced per record.
        /// Records that carry the error marker get an error code but no readings, yet their date
        /// bits are still decoded.
        /// </summary>
        internal static bool ParseNocturnalData(List<byte> dataAry, out NocturnalData Nocturnaldata, int OffSetYear = 0)
        {
            Nocturnaldata = new NocturnalData();
            Nocturnaldata.data = new List<Data>();
            // This parser performs no checksum check. Byte 1 gives the record count, the start
            // date/hour is in bytes 2 to 5, and records start at index 15 with a 7-byte stride.
            // A packet too short for its record count is refused.
            if (dataAry.Count <= 35 || dataAry.Count < 15 + 7 * dataAry[1])
            {
                return false;
            }
            Nocturnaldata.Times = dataAry[1];
            Nocturnaldata.StartYear = dataAry[2];
            Nocturnaldata.StartMonth = dataAry[3];
            Nocturnaldata.StartDay = dataAry[4];
            Nocturnaldata.StartHour = dataAry[5];
            for (int i = 0; i < Nocturnaldata.Times; i++)
            {
                var data = new Data();
                // Records whose first two bytes are 0x45 then 0x72 are error records. For those
                // records the third byte holds an error code instead of a diastolic value.
                if (dataAry[15 + 7 * i] == 0x45 && dataAry[16 + 7 * i] == 0x72)
                {

                    ErrCount++;
                    // Codes 0x04 and any unlisted code leave Err and ErrMsg unset, so those
                    // records end up looking like an empty reading.
                    switch (dataAry[17 + 7 * i])
                    {
                        //無 Err資料
                        case 0x04:
                            break;
                        case 0x01:
                            data.Err = "Err 1";
                            data.ErrMsg = Data.ErrMsgEnum.SignalsIsTooWeak;
                            break;
                        case 0x02:
                            data.Err = "Err 2";
                            data.ErrMsg = Data.ErrMsgEnum.ErrorSignal;
                            break;
                        case 0x03:
                            data.Err = "Err 3";
                            data.ErrMsg = Data.ErrMsgEnum.NoPressureInTheCuff;
                            break;
                        case 0x05:
                            data.Err = "Err 5";
                            data.ErrMsg = Data.ErrMsgEnum.AbnormalResult;
                            break;
                        case 0x42:
                            data.Err = "Err B";
                            data.ErrMsg = Data.ErrMsgEnum.LowBattery;
                            break;
                        case 0x50:
                            data.Err = "Err P";
                            data.ErrMsg = Data.ErrMsgEnum.ManualStopMeasurement;
                            break;
                        case 0x51:
                            data.Err = "Err Q";
                            data.ErrMsg = Data.ErrMsgEnum.Busy;
                            break;
                        case 0x52:
                            data.Err = "Err R";
                            data.ErrMsg = Data.ErrMsgEnum.PastTime;
                            break;
                        default:
                            break;
                    }

                }
                else
                {
                    // Only records without the marker get readings. Error records keep the default
                    // reading values of Data.
                    data.Systole = dataAry[15 + 7 * i + 0];
                    data.Diastole = dataAry[15 + 7 * i + 1];
                    data.Pulse = dataAry[15 + 7 * i + 2];
                }
                String bits1 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[15 + 7 * i + 3]));
                String bits2 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[15 + 7 * i + 4]));
                String bits3 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[15 + 7 * i + 5]));
                String bits4 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[15 + 7 * i + 6]));


                String sb_year = String.Empty;
                sb_year += bits4[0].ToString();
                for (int d = 0; d < 4; d++)
                {
                    sb_year += bits1[d].ToString();
                }

                int year = Convert.ToByte(sb_year, 2);
                // The offset is added numerically and 2000 is added at construction. For example,
                // year 23 with offset 0 gives 2023.
                year += OffSetYear;


                String sb_month = String.Empty;
                for (int k = 4; k < 8; k++)
                {
                    sb_month += bits1[k].ToString();
                }

                int month = Convert.ToByte(sb_month, 2);


                String sb_date = String.Empty;
                for (int j = 0; j < 5; j++)
                {
                    sb_date += bits2[j].ToString();
                }

                int day = Convert.ToByte(sb_date, 2);


                String sb_time_HH = String.Empty;
                for (int d = 5; d < 8; d++)
                {
                    sb_time_HH += bits2[d].ToString();
                }

                for (int g = 0; g < 2; g++)
                {
                    sb_time_HH += bits3[g].ToString();
                }

                int time_HH = Convert.ToByte(sb_time_HH, 2);

                String sb_time_MM = String.Empty;
                for (int d = 2; d < 8; d++)
                {
                    sb_time_MM += bits3[d].ToString();
                }

                int time_MM = Convert.ToByte(sb_time_MM, 2);

                if (month == 0 && day == 0)
                {
                    data.MeasureDateTime = DateTimeOffset.MinValue;
                }
                else
                {
                    data.MeasureDateTime = new DateTimeOffset(2000 + year, month, day, time_HH, time_MM, 0, DateTimeOffset.Now.Offset);
                }
                // The flags are checked in order: AFIB first, then PAD from bit 1, then noArr.
                if (bits4[7] != '0')
                {
                    data.Arr = ArrhythmiaEnum.AFIB;
                }
                else
                {

                    if (bits4[1] != '0')
                    {
                        data.Arr = ArrhythmiaEnum.PAD;
                    }
                    else
                    {
                        data.Arr = ArrhythmiaEnum.noArr;
                    }
                }
                if (bits4[5] != '0')
                {
                    data.Ampm = Data.AMPM.am;
                }
                else
                {
                    if (bits4[6] != '0')
                    {
                        data.Ampm = Data.AMPM.pm;
                    }
                }

                // Bit 1 also marks night. Since it drives PAD as well, a PAD record without AFIB
                // is always also a night record. The day bit is only consulted when bit 1 is
                // clear.
                if (bits4[1] != '0')
                {
                    data.DayNight = Data.DayNightEnum.night;
                }
                else
                {
                    if (bits4[4] != '0')
                    {
                        data.DayNight = Data.DayNightEnum.day;
                    }
                }

                data.DataType = Data.DataTypeEnum.ABP;
                Nocturnaldata.data.Add(data);

            }

            return true;
        }

        /// <summary>
        /// The packet is exactly 7 bytes: byte 1 is the mode, two 16-bit big-endian indexes follow,
        /// and the last byte is the checksum.
        /// </summary>
        internal static bool ParseMemoryIndex(List<byte> dataAry, out MemoryIndex MemoryIndex )
        {
            MemoryIndex = new MemoryIndex();

            if (dataAry.Count != 7)
            {
                return false;
            }

            if (!CheckSumData(dataAry, dataAry.Count))
            {
                return false;
            }
            MemoryIndex.Mode = dataAry[1];
            // Both indexes are big-endian. For example, bytes 0x01 and 0x2C give 300.
            MemoryIndex.TotalMemoryIndex = dataAry[2] * 256 + dataAry[3];
            MemoryIndex.CurrentMemoryIndex = dataAry[4] * 256 + dataAry[5];



            return true;
        }

		/// <summary>
		/// The packet is exactly 9 bytes. Only bytes 1 to 3 are read, and byte 8 is the checksum.
		/// </summary>
		internal static bool ParseMeasuretimes(List<byte> dataAry, out int Measuretimes )
		{
			Measuretimes = 0;

			if (dataAry.Count != 9)
			{
				return false;
			}

			if (!CheckSumData(dataAry, dataAry.Count))
			{
				return false;
			}
			// This is a 24-bit little-endian value. For example, 0x10 0x27 0x00 gives 16 + 39 *
			// 256 = 10000. The maximum is 16777215.
			Measuretimes = dataAry[1] + dataAry[2]*256 + dataAry[3]*65536;

			return true;
		}

		/// <summary>
		/// The packet is exactly 11 bytes: a 16-bit big-endian ID in bytes 1 and 2, one 7-byte
		/// record at 3 to 9, and the checksum at 10.
		/// </summary>
		internal static bool ParseSingleMemoryData(List<byte> dataAry, out Data Data, int OffSetYear = 0)
        {
			Data = new Data();

			if (dataAry.Count != 11)
			{
				return false;
			}

			if (!CheckSumData(dataAry, dataAry.Count))
			{
				return false;
			}
			// The decoder returns a new object that replaces the empty Data created above. The ID
			// is therefore set after decoding, so it is not lost.
			Data = DecodeUsualModeData(dataAry, 3, OffSetYear);
			Data.ID = dataAry[1]*256 + dataAry[2];


			return true;
		}

		/// <summary>
		/// Decodes 17 bytes starting at offset. The layout is three averages, four packed date and
		/// flag bytes, three reading triples at offset + 7 to + 15, and a fibrillation bit mask at
		/// offset + 16. The caller must ensure that offset + 16 is inside the list.
		/// </summary>
		static AvgData DecodeUsualModeAvgData(List<byte> dataAry, int offset, int OffSetYear = 0)
        {
            AvgData data = new AvgData()
            {
                SystoleAvg = dataAry[offset],
                DiastoleAvg = dataAry[offset + 1],
                PulseAvg = dataAry[offset + 2],
            };


            // Example with the bit layout used here: 0x76 0x7B 0x9E 0x80 decode to year 23, month
            // 6, day 15, 14:30, with no flags set.
            String bits1 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[offset + 3]));
            String bits2 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[offset + 4]));
            String bits3 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[offset + 5]));
            String bits4 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[offset + 6]));


            String sb_year = String.Empty;
            sb_year += bits4[0].ToString();
            for (int d = 0; d < 4; d++)
            {
                sb_year += bits1[d].ToString();
            }

            int year = Convert.ToByte(sb_year, 2);
            var time_y = String.Format(@"20{0:00}", year + OffSetYear);

            String sb_month = String.Empty;
            for (int k = 4; k < 8; k++)
            {
                sb_month += bits1[k].ToString();
            }

            var time_mon = Convert.ToByte(sb_month, 2).ToString();

            String sb_date = String.Empty;

            for (int j = 0; j < 5; j++)
            {
                sb_date += bits2[j].ToString();
            }

            var time_d = Convert.ToByte(sb_date, 2).ToString();

            String sb_time_HH = String.Empty;
            for (int d = 5; d < 8; d++)
            {
                sb_time_HH += bits2[d].ToString();
            }

            for (int g = 0; g < 2; g++)
            {
                sb_time_HH += bits3[g].ToString();
            }

            int time_HH = Convert.ToByte(sb_time_HH, 2);

            String sb_time_MM = String.Empty;
            for (int d = 2; d < 8; d++)
            {
                sb_time_MM += bits3[d].ToString();
            }

            int time_MM = Convert.ToByte(sb_time_MM, 2);
            if (time_mon == "0" && time_d == "0")
            {
                data.MeasureDateTime = DateTimeOffset.MinValue;
            }
            else
            {
                data.MeasureDateTime = new DateTimeOffset(Int32.Parse(time_y), Int32.Parse(time_mon), Int32.Parse(time_d), time_HH, time_MM, 0, DateTimeOffset.Now.Offset);
            }
            if (bits4[7] != '0')
            {
                data.Arr = ArrhythmiaEnum.AFIB;
            }
            else
            {
                data.Arr = ArrhythmiaEnum.noArr;
            }

            // If both the usual bit and the diagnostic bit are set, diagnostic wins because it is
            // assigned last. If neither is set, DataType keeps its default.
            if (bits4[2] != '0')
            {
                data.DataType = AvgData.DataTypeEnum.usual;
            }

            if (bits4[3] != '0')
            {
                data.DataType = AvgData.DataTypeEnum.diagnostic;
            }

            data.Sys1 = dataAry[offset + 7];
            data.Dia1 = dataAry[offset + 8];
            data.Pulse1 = dataAry[offset + 9];
            data.Sys2 = dataAry[offset + 10];
            data.Dia2 = dataAry[offset + 11];
            data.Pulse2 = dataAry[offset + 12];
            data.Sys3 = dataAry[offset + 13];
            data.Dia3 = dataAry[offset + 14];
            data.Pulse3 = dataAry[offset + 15];
            // Bits 0, 1 and 2 of the last byte flag fibrillation in readings 1, 2 and 3
            // respectively. An unset bit leaves the corresponding flag at its default.
            if ((dataAry[offset + 16] & 1) > 0)
            {
                data.AF1 = true;
            }
            if ((dataAry[offset + 16] & 2) > 0)
            {
                data.AF2 = true;
            }
            if ((dataAry[offset + 16] & 4) > 0)
            {
                data.AF3 = true;
            }


            return data;
        }

        /// <summary>
        /// Decodes one 7-byte record at offset: systolic, diastolic and pulse, then four packed
        /// bytes. It is shared by ParseUsuData and ParseSingleMemoryData.
        /// </summary>
        static Data DecodeUsualModeData(List<byte> dataAry, int offset, int OffSetYear = 0)
        {
            Data data = new Data()
            {
                Systole = dataAry[offset],
                Diastole = dataAry[offset + 1],
                Pulse = dataAry[offset + 2]
            };


            // The bits are laid out as follows. Year: bit 0 of byte 4 followed by bits 0 to 3 of
            // byte 1. Month: bits 4 to 7 of byte 1. Day: bits 0 to 4 of byte 2. Hour: bits 5 to 7
            // of byte 2 followed by bits 0 and 1 of byte 3. Minute: bits 2 to 7 of byte 3.
            String bits1 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[offset + 3]));
            String bits2 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[offset + 4]));
            String bits3 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[offset + 5]));
            String bits4 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[offset + 6]));


            String sb_year = String.Empty;
            sb_year += bits4[0].ToString();
            for (int d = 0; d < 4; d++)
            {
                sb_year += bits1[d].ToString();
            }

            int year = Convert.ToByte(sb_year, 2);
            var time_y = String.Format(@"20{0:00}", year + OffSetYear);

            String sb_month = String.Empty;
            for (int k = 4; k < 8; k++)
            {
                sb_month += bits1[k].ToString();
            }

            var time_mon = Convert.ToByte(sb_month, 2).ToString();

            String sb_date = String.Empty;

            for (int j = 0; j < 5; j++)
            {
                sb_date += bits2[j].ToString();
            }

            var time_d = Convert.ToByte(sb_date, 2).ToString();

            String sb_time_HH = String.Empty;
            for (int d = 5; d < 8; d++)
            {
                sb_time_HH += bits2[d].ToString();
            }

            for (int g = 0; g < 2; g++)
            {
                sb_time_HH += bits3[g].ToString();
            }

            int time_HH = Convert.ToByte(sb_time_HH, 2);

            String sb_time_MM = String.Empty;
            for (int d = 2; d < 8; d++)
            {
                sb_time_MM += bits3[d].ToString();
            }

            int time_MM = Convert.ToByte(sb_time_MM, 2);
            if (time_mon == "0" && time_d == "0")
            {
                data.MeasureDateTime = DateTimeOffset.MinValue;
            }
            else
            {
                data.MeasureDateTime = new DateTimeOffset(Int32.Parse(time_y), Int32.Parse(time_mon), Int32.Parse(time_d), time_HH, time_MM, 0, DateTimeOffset.Now.Offset);
            }
            if (bits4[7] != '0')
            {
                data.Arr = ArrhythmiaEnum.AFIB;
            }
            else
            {
                data.Arr = ArrhythmiaEnum.noArr;
            }


            // Same precedence as the averaged decoder: diagnostic overrides usual, and with
            // neither bit set DataType is left unchanged.
            if (bits4[2] != '0')
            {
                data.DataType = Data.DataTypeEnum.usual;
            }

            if (bits4[3] != '0')
            {
                data.DataType = Data.DataTypeEnum.diagnostic;
            }


            return data;


        }
    }
}

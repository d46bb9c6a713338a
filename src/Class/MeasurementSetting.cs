/*
 * Measurement schedule: reading count, rest and interval codes, and two switches, serialised by
 * ToArray.
 */
using WBP_Home.Enum;

namespace WBP_Home.Class
{
    //量測時間 大概  如：0-3,5,10,15 分
    public class MeasurementSetting
    {
        /// <summary>
        /// { 0, 1, 2, 3, 4, 5, 7}
        /// </summary>
        public int MeasurementTimes { get; set; }
        public Measurement_Setting_Time RestTime { get; set; }
        public Measurement_Setting_Time IntervalTime { get; set; }
        public bool ExcludeAverage { get; set; }
        public bool SW_Afib { get; set; }

        /// <summary>
        /// Builds a 14-byte frame whose last byte is the low byte of the sum of the fields. For
        /// example, 3 readings, Sec_60 (3), sec_15 (1) and ExcludeAverage on give 3+3+1+1 = 8.
        /// </summary>
        public byte[] ToArray()
        {
            var cs = 0;
            cs += MeasurementTimes;
            cs += (byte)RestTime;
            cs += (byte)IntervalTime;
            if (ExcludeAverage)
            {
                cs += 1;
            }
            if (SW_Afib)
            {
                cs += 1;
            }
            cs = (byte)(cs & 0xFF);

            return new byte[] { (byte)MeasurementTimes, (byte)RestTime, (byte)IntervalTime, (byte)(ExcludeAverage ? 1 : 0), 0x00, (byte)(SW_Afib ? 1 : 0), 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, (byte)cs };
        }
    }
}

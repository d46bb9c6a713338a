/*
 * Record for one averaged blood-pressure result. It holds the three averages, the individual
 * systolic, diastolic, pulse and AF readings behind them, and the same classification fields that
 * Data carries. Its nested enums match those in Data member for member but are separate types, so
 * copying between the two records needs a cast for each enum field. UsualDataWithEachMeasurements
 * holds a list of these.
 */
using System;

namespace WBP_Home.Class
{
    public class AvgData
    {
        public int ID { get; set; }

        public DateTypeEnum DateType { get; set; }//日期類型

        public DateTimeOffset MeasureDateTime { get; set; }//量測時間
        #region Avg
        public int SystoleAvg { get; set; }

        public int DiastoleAvg { get; set; }

        public int PulseAvg { get; set; }

        #endregion

        #region EachMeasurement
        /// <summary>
        /// Sys1–Sys3, Dia1–Dia3, Pulse1–Pulse3 and AF1–AF3 are indexed by reading, so fields with
        /// the same number belong to the same measurement.
        /// </summary>
        public int Sys1 { get; set; }

        public int Sys2 { get; set; }

        public int Sys3 { get; set; }

        public int Dia1 { get; set; }

        public int Dia2 { get; set; }

        public int Dia3 { get; set; }

        public int Pulse1 { get; set; }

        public int Pulse2 { get; set; }

        public int Pulse3 { get; set; }

        public bool AF1 { get; set; }

        public bool AF2 { get; set; }

        public bool AF3 { get; set; }

        #endregion

        public int Mam { get; set; }

        public int Comments { get; set; }

        public ArrhythmiaEnum Arr { get; set; }//心跳不整類型

        public AMPM Ampm { get; set; }

        public DayNightEnum DayNight { get; set; }

        public DataTypeEnum DataType { get; set; }//自動量、手動量、user設定量

        public ErrMsgEnum ErrMsg { get; set; }

        public int MAP { get; set; }

        public string Err { get; set; }

        /// <summary>
        /// 日期類型
        /// </summary>
        public enum DateTypeEnum
        {
            normal,//一般
            Average,//平均
            Morning,//日間
            Evening,//夜間
        }

        public enum AMPM
        {
            none,//一般
            am,
            pm,
        }

        public enum DayNightEnum
        {
            none,//一般
            day,
            night,
        }

        /// <summary>
        /// Starts at none, so a default-constructed record reports no data type rather than all.
        /// </summary>
        public enum DataTypeEnum
        {
            none,
            all,
            usual,
            diagnostic,
            ABP,
            memo,
        }

        public enum ErrMsgEnum
        {
            none,
            SignalsIsTooWeak,
            ErrorSignal,
            NoPressureInTheCuff,
            AbnormalResult,
            LowBattery,
            ManualStopMeasurement,
            Busy,
            PastTime,
        }
    }
}

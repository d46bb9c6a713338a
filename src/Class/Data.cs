/*
 * Record for one blood-pressure reading: time, systolic, diastolic, pulse, MAP, arrhythmia type
 * and the classification enums. NocturnalData groups these in a list.
 */
using System;

namespace WBP_Home.Class
{
    public class Data
    {
        public int ID { get; set; }

        public DateTypeEnum DateType { get; set; }//日期類型

        public DateTimeOffset MeasureDateTime { get; set; }//量測時間

        public int Systole { get; set; }

        public int Diastole { get; set; }

        public int Pulse { get; set; }

        public int Mam { get; set; }

        public int Comments { get; set; }

        public ArrhythmiaEnum Arr { get; set; }//心跳不整類型

        public AMPM Ampm { get; set; }

        public DayNightEnum DayNight { get; set; }

        public DataTypeEnum DataType { get; set; }//自動量、手動量、user設定量

        public ErrMsgEnum ErrMsg { get; set; }

        public int MAP { get; set; }

        /// <summary>
        /// Free-text error kept beside the ErrMsg enum; the two are separate fields and neither is
        /// derived from the other here.
        /// </summary>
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
        /// These enums repeat AvgData's by name and order, so their numeric values line up, but the
        /// types differ and a cast is needed to copy between records.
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

namespace WBP_Home.Class
{
    /// <summary>
    /// Filled by ParseBPMSetting in payload order; each int holds one raw byte, except WaitTime.
    /// </summary>
    public class BPMSetting
    {
        /// <summary>
        /// 早上开始
        /// </summary>
        public int MorAFrom { get; set; }

        /// <summary>
        /// 早上终止
        /// </summary>
        public int MorATo { get; set; }

        /// <summary>
        /// 下午开始
        /// </summary>
        public int EveAFrom { get; set; }

        /// <summary>
        /// 下午终止
        /// </summary>
        public int EveATo { get; set; }

        /// <summary>
        /// 诊断次数
        /// </summary>
        public int DiagTimes { get; set; }

        /// <summary>
        /// 等待周期
        /// </summary>
        public int WaitTime { get; set; }

        /// <summary>
        /// 放松周期
        /// </summary>
        public int RESTTime { get; set; }

        /// <summary>
        /// 工作周期
        /// </summary>
        public int WorkingDay { get; set; }

        /// <summary>
        /// These flags come from one byte; the property order runs from bit 0 (least significant)
        /// to bit 7.
        /// </summary>
        public BPMSetting1 Setting1 { get; set; } = new BPMSetting1();

        public class BPMSetting1
        {
            public bool Linear_Or_Passive_Value { get; set; }//true是線性泵浦 false是被動泵浦

            public bool MeasureOnOffLine { get; set; }//上線 true 是線上量量 false量量時離線

            public bool O12h_Or_24h { get; set; }//12小時或是24小時 true是12小時 false是24

            public bool AutoSendDataAfterMeasure { get; set; }//量量結束後自動上傳

            public bool BeepOn_Or_BeepOff { get; set; }//是否按鈕聲 true是開啟按鈕聲 false 是off

            public bool WithEliminate1DayReading { get; set; }//with eliminate the data of 1st day

            public bool Kpa { get; set; }//YES/NO KPA Measurement True 為kpA False為mmHg

            public bool With_Or_Without_LabVIEW_RS232 { get; set; }
        }

        //註: 早上時間下標從12、開始(BPM使用的時間格式)；傍晚開始從19往後算。

        /// <summary>
        /// Memory Set
        /// </summary>
        public int MemorySet { get; set; }

        /// <summary>
        /// This nested BPMSetting2 is a different type from WBP_Home.Class.BPMSetting2. Inside
        /// BPMSetting, the short name means the nested one.
        /// </summary>
        public BPMSetting2 Setting2 { get; set; } = new BPMSetting2();

        public class BPMSetting2
        {
            public bool ALL_AFIBOn_Or_AFIBOff { get; set; }//ALL mode AFIB ON or AFIB OFF TRUE是ON FALSE是off

            public bool UsualMode_PADOn_Or_PADOff { get; set; }//usual mode pad on or off True是ON

            public bool UsualMode_AFIBOn_Or_AFIBOff { get; set; }

            public bool ALL_BeepOn_Or_BeepOff { get; set; }

            public bool ALL_PADOn_Or_PADOff { get; set; }

            public bool NocturnalModePAD { get; set; }

            public bool NocturnalModeAFIB { get; set; }

            public bool NocturnalMode { get; set; }
        }
    }
}

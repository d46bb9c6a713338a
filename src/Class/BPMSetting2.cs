/*
 * Second device-setting block: baud rate, battery voltage, high inflation pressure, year offset,
 * and seven feature flags held in Setting3. DeviceInfoParser.ParseBPMSetting2 fills it from a
 * 14-byte frame.
 */
using WBP_Home.Enum;

namespace WBP_Home.Class
{
    public class BPMSetting2
    {
        public BaudRate BaudRate { get; set; }

        /// <summary>
        /// Battery voltage
        /// </summary>
        public double Batteryf { get; set; }

        /// <summary>
        /// HI infPressure
        /// </summary>
        public int HI_infPressure { get; set; }

        /// <summary>
        /// 偏移年份
        /// </summary>
        public int OffsetYear { get; set; }

        public BPMSetting3 Setting3 { get; set; } = new BPMSetting3();
        public class BPMSetting3
        {
            public bool MAPCorrection { get; set; }//ADBP

            public bool RxWakeup { get; set; }

            public bool HomeAUI { get; set; }//OLED 右邊圖形SHOW

            public bool HideDiagnosticModeResults { get; set; }

            public bool Bluetooth { get; set; }//藍芽

            public bool Bluetooth_NewUI { get; set; }//Bluetooth_NewUI

            public bool FactoryTest { get; set; }//PA生產(Test)

            /// <summary>
            /// Packs the flags into one byte, from bit 0 (MAPCorrection) up to bit 6 (FactoryTest),
            /// in the same order the parser reads them, and bit 7 stays 0. For example,
            /// MAPCorrection and Bluetooth set give 1|16 = 17.
            /// </summary>
            internal byte ToArray()
            {
                return (byte)(0 |
                    (MAPCorrection ? 1 : 0) |
                    (RxWakeup ? 2 : 0) |
                    (HomeAUI ? 4 : 0) |
                    (HideDiagnosticModeResults ? 8 : 0) |
                    (Bluetooth ? 16 : 0) |
                    (Bluetooth_NewUI ? 32 : 0) |
                    (FactoryTest ? 64 : 0));
            }
        }

    }
}

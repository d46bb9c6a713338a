/*
 * Timing codes from 0 to 7, sent as single bytes; skip is 0.
 */
namespace WBP_Home.Enum
{
    public enum Measurement_Setting_Time
    {
        skip = 0x00,
        sec_15 = 0x01,
        Sec_30,
        Sec_60,
        Sec_120,
        Sec_180,
        Sec_240,
        Sec_300
    }
}

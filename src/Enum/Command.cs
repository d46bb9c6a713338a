using System;

namespace WBP_Home.Enum
{
    /// <summary>
    /// One-byte command codes for the device link; the byte backing type lets a value be written
    /// straight into a frame. ACK and Nack use the ASCII ACK (0x06) and NAK (0x15) control codes.
    /// </summary>
    public enum Command : byte
    {
        None = 0x00,
        ID_WriteAndClearData = 0x23,
        ID_Read = 0x24,
        DeviceDateTime_Read = 0x26,
        DateTime_Write = 0x27,
        CasualData_Read = 0x28,
        DiagnosticData_Read = 0x29,
        CasualData_include_each_Read = 0x32,
        CasualData_include_each_Read_Progress = 0x9A,
        DeviceVer_Read = 0x3E,
        MemoryIndex_Read = 0x48,
        SingleMemoryDataByIndex_Read = 0x49,

        Measurement_setting_Change = 0x50,
        Measurement_setting_Read = 0x51,

        BPMSetting_Read = 0xF0,
        BPMSetting2_Read = 0xF2,
        SN_Read = 0xF8,
        Device_ID_Read = 0xFA,

        ACK = 0x06,
        Nack = 0x15,
    }
}

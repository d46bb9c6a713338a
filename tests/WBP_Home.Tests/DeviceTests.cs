using System;
using System.Linq;
using Connection.Class;
using Connection.USB;
using WBP_Home.Class;
using WBP_Home.Enum;
using WBP_Home.SendMessage;

namespace WBP_Home.Tests
{
    public class DeviceTests
    {
        [Theory]
        [InlineData("WN004", WBP_Home_Ver.WN004)]
        [InlineData("XY999", "XY999")]
        public void VersionReadGivesTheModelOrItsText(string model, object expected)
        {
            using var watchBP = Monitor.Connect(new SimulatedMonitor(model));
            // A model that has no WBP_Home_Ver value comes back as its plain text.
            Assert.Equal(expected, watchBP.Ask(ToCommand.WatchBPHomeVersion_Read()));
        }

        [Fact]
        public void ClockReadGivesTheMonitorsClock()
        {
            var clock = new DateTime(2031, 7, 4, 21, 5, 9);
            using var watchBP = Monitor.Connect(new SimulatedMonitor("BT014") { Clock = clock });
            // Only DateTime is compared because the monitor's clock carries no offset.
            Assert.Equal(clock, ((DateTimeOffset)watchBP.Ask(ToCommand.DateTime_Read())).DateTime);
        }

        [Fact]
        public void ClockWriteReadsBack()
        {
            // The time is Local, and only DateTime is compared, because the offset is not sent to
            // the monitor.
            var time = new DateTimeOffset(new DateTime(2027, 3, 9, 8, 7, 5, DateTimeKind.Local));
            using var watchBP = Monitor.Connect(new SimulatedMonitor("BT014"));
            Assert.Equal(Enum.Command.ACK, watchBP.Ask(ToCommand.DateTime_Write(time)));
            Assert.Equal(time.DateTime, ((DateTimeOffset)watchBP.Ask(ToCommand.DateTime_Read())).DateTime);
        }

        [Fact]
        public void IdReadGivesTheUserId()
        {
            using var watchBP = Monitor.Connect(new SimulatedMonitor("BT014") { UserID = "BOB42" });
            Assert.Equal("BOB42", watchBP.Ask(ToCommand.ID_Read()));
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void IdWriteStoresTheIdAndClearsOnlyTheReadingsAskedFor(bool clearCasual, bool clearDiag)
        {
            var monitor = new SimulatedMonitor("BT014");
            var reading = new SimulatedMonitor.Reading(new DateTime(2026, 5, 1, 9, 0, 0), 120, 80, 60);
            monitor.Casual.Add(reading);
            monitor.Diagnostic.Add(reading);
            using var watchBP = Monitor.Connect(monitor);
            Assert.Equal(Enum.Command.ACK, watchBP.Ask(ToCommand.ID_WriteAndClearData("CAROLINE", clearCasual, clearDiag)));
            // Only the first six characters of the ID come back.
            Assert.Equal("CAROLI", watchBP.Ask(ToCommand.ID_Read()));
            Assert.Equal((clearCasual, clearDiag), (monitor.Casual.Count == 0, monitor.Diagnostic.Count == 0));
        }

        [Fact]
        public void BpmSettingsReadAndTheYearOffsetFollows()
        {
            var monitor = new SimulatedMonitor("BT014")
            {
                BPMSetting = new byte[] { 5, 10, 18, 22, 7, 30, 1, 3, 28, 0b0001_0001, 2, 0b1000_0001 }
            };
            using var watchBP = Monitor.Connect(monitor);
            var setting = (BPMSetting)watchBP.Ask(ToCommand.BPMSetting_Read());
            Assert.Equal((5, 22, 7, 286, 28, 2), (setting.MorAFrom, setting.EveATo, setting.DiagTimes, setting.WaitTime, setting.WorkingDay, setting.MemorySet));
            Assert.Equal((true, true, false), (setting.Setting1.Linear_Or_Passive_Value, setting.Setting1.BeepOn_Or_BeepOff, setting.Setting1.Kpa));
            Assert.Equal((true, true, false), (setting.Setting2.ALL_AFIBOn_Or_AFIBOff, setting.Setting2.NocturnalMode, setting.Setting2.NocturnalModeAFIB));

            // The monitor's tenth setting byte, 23, becomes OffsetYear and then Offset_Year.
            monitor.BPMSetting2 = new byte[] { 0, 0, 0, 0, 0, 44, 4, 4, 0b0001_0001, 23, 0, 42 };
            var setting2 = (BPMSetting2)watchBP.Ask(ToCommand.BPMSetting2_Read());
            Assert.Equal((23, 300, 4.2, BaudRate.r9600), (setting2.OffsetYear, setting2.HI_infPressure, setting2.Batteryf, setting2.BaudRate));
            Assert.Equal((true, true, false), (setting2.Setting3.MAPCorrection, setting2.Setting3.Bluetooth, setting2.Setting3.RxWakeup));
            Assert.Equal(23, watchBP.Offset_Year);
        }

        [Fact]
        public void DeviceIdAndSerialNumberRead()
        {
            var monitor = new SimulatedMonitor("BT014") { DeviceID = new byte[] { 0x0A, 0x1B, 0, 0xFF, 1, 2, 3 }, SerialNumber = "SN123456" };
            using var watchBP = Monitor.Connect(monitor);
            // Each byte gives two uppercase hex digits, with leading zeros kept: 0x0A is "0A" and
            // 0 is "00".
            Assert.Equal("0A1B00FF010203", watchBP.Ask(ToCommand.Device_ID_Read()));
            // The monitor pads the serial with zero bytes to 20, and none of them show in the
            // string.
            Assert.Equal("SN123456", watchBP.Ask(ToCommand.SN_Read()));
        }

        [Fact]
        public void MeasurementSettingChangeReadsBackAndAWrongChecksumIsNack()
        {
            using var watchBP = Monitor.Connect(new SimulatedMonitor("BT014"));
            var setting = new MeasurementSetting { MeasurementTimes = 3, RestTime = Measurement_Setting_Time.Sec_30, IntervalTime = Measurement_Setting_Time.Sec_60, ExcludeAverage = true, SW_Afib = true };
            Assert.Equal(Enum.Command.ACK, watchBP.Ask(ToCommand.Measurement_setting_Change(setting)));
            var read = (MeasurementSetting)watchBP.Ask(ToCommand.Measurement_setting_Read());
            Assert.Equal((3, Measurement_Setting_Time.Sec_30, Measurement_Setting_Time.Sec_60, true, true), (read.MeasurementTimes, read.RestTime, read.IntervalTime, read.ExcludeAverage, read.SW_Afib));

            // The frame is built by hand so its checksum can be spoiled. It has four header bytes
            // and 14 setting bytes, so frame[17] is the sum of the 13 before it.
            byte[] frame = new byte[] { 0x12, 0x16, 0x18, 0x50 }.Concat(new MeasurementSetting { MeasurementTimes = 5 }.ToArray()).ToArray();
            frame[17]++;
            Assert.Equal(Enum.Command.Nack, watchBP.Ask(new Message(0x50, frame)));
            // The rejected frame leaves the earlier setting of 3 in place.
            Assert.Equal(3, ((MeasurementSetting)watchBP.Ask(ToCommand.Measurement_setting_Read())).MeasurementTimes);
        }

        [Fact]
        public void AnUnknownCommandComesBackAsNack()
        {
            using var watchBP = Monitor.Connect(new SimulatedMonitor("BT014"));
            // retry: 1 sends the request once, so the NAK is the answer seen and ACKReceived stays
            // false.
            var (acknowledged, received) = watchBP.SendMessage(new Message(0x99, new byte[] { 0x12, 0x16, 0x18, 0x99 }), retry: 1);
            Assert.False(acknowledged);
            Assert.Equal((byte)FunctionCode.NACK, received.CMD);
        }
    }
}

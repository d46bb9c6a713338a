/*
 * Runs WBP_Home end to end against SimulatedMonitor. Tests load readings into the simulated Casual
 * or Diagnostic list, connect through Monitor.Connect, send commands built by ToCommand and
 * compare the decoded results. Most results come back from SendMessage through Ask. The read that
 * includes each measurement delivers its result on OnReceived, so a helper subscribes and waits
 * for it. Raw reports and progress are caught by handlers subscribed before the command is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Connection.USB;
using WBP_Home.Class;
using WBP_Home.Decode;
using WBP_Home.SendMessage;
using Reading = Connection.USB.SimulatedMonitor.Reading;

namespace WBP_Home.Tests
{
    public class ReadingTests
    {
        /// <summary>
        /// Packs a reading into one tuple so that a single Assert.Equal compares all six fields and
        /// shows any difference at once.
        /// </summary>
        private static (int, int, int, DateTime, ArrhythmiaEnum, Data.DataTypeEnum) Fields(Data data) =>
            (data.Systole, data.Diastole, data.Pulse, data.MeasureDateTime.DateTime, data.Arr, data.DataType);

        [Theory]
        [InlineData("BT011")]
        [InlineData("BT014")]
        public void CasualReadGivesEachReadingThenTheMean(string model)
        {
            var monitor = new SimulatedMonitor(model);
            monitor.BPMSetting2[9] = 20;
            monitor.Casual.Add(new Reading(new DateTime(2027, 2, 3, 9, 41, 0), 131, 85, 72));
            monitor.Casual.Add(new Reading(new DateTime(2030, 11, 30, 18, 5, 0), 119, 77, 64, afib: true));
            using var watchBP = Monitor.Connect(monitor);
            var readings = (List<Data>)watchBP.Ask(ToCommand.CasualData_Read());
            // The two stored readings come back in order, followed by one entry holding their
            // mean.
            Assert.Equal(3, readings.Count);
            Assert.Equal((131, 85, 72, new DateTime(2027, 2, 3, 9, 41, 0), ArrhythmiaEnum.noArr, Data.DataTypeEnum.usual), Fields(readings[0]));
            Assert.Equal((119, 77, 64, new DateTime(2030, 11, 30, 18, 5, 0), ArrhythmiaEnum.AFIB, Data.DataTypeEnum.usual), Fields(readings[1]));
            // The mean is (131 + 119) / 2 = 125, (85 + 77) / 2 = 81 and (72 + 64) / 2 = 68; it has
            // no time of its own, so its date is DateTime.MinValue.
            Assert.Equal((125, 81, 68, DateTime.MinValue, ArrhythmiaEnum.noArr, Data.DataTypeEnum.usual), Fields(readings[2]));
        }

        [Fact]
        public void AFullBlockSetsItsFlagAndGives250Readings()
        {
            var monitor = new SimulatedMonitor("BT014", 1241, 46420);
            var start = new DateTime(2026, 1, 1, 0, 0, 0);
            // Ten more readings than the 250 that come back; systolic cycles through 100 to 149,
            // so neighbouring readings differ.
            for (int i = 0; i < 260; i++)
                monitor.Casual.Add(new Reading(start.AddMinutes(i), 100 + i % 50, 70, 60));
            using var watchBP = Monitor.Connect(monitor);
            var reports = new List<byte[]>();
            // Subscribed before the read so the first report of the block is captured; its byte 7
            // is the flag checked below.
            watchBP.OnReceivedRaw += reports.Add;
            var readings = (List<Data>)watchBP.Ask(ToCommand.CasualData_Read());
            Assert.Equal(1, reports[0][7]);
            // This is the 250 readings of the block plus one trailing entry.
            Assert.Equal(251, readings.Count);
            // Index 249 is the 250th reading, stamped start + 249 minutes, so the block keeps
            // stored order.
            Assert.Equal(start.AddMinutes(249), readings[249].MeasureDateTime.DateTime);
        }

        [Fact]
        public void BulkReadsWithNoReadingsEndEmpty()
        {
            // With nothing stored, each bulk read still completes, and the casual read appends no
            // mean.
            using var watchBP = Monitor.Connect(new SimulatedMonitor("BT014"));
            Assert.Empty((List<Data>)watchBP.Ask(ToCommand.CasualData_Read()));
            Assert.Empty((List<Data>)watchBP.Ask(ToCommand.DiagnosticData_Read()));
            Assert.Empty(ReadWithEachMeasurement(watchBP).Last().MData);
        }

        [Fact]
        public void CasualWithEachMeasurementArrivesThroughOnReceived()
        {
            var monitor = new SimulatedMonitor("BT014") { Mode = 2 };
            for (int i = 0; i < 4; i++)
                monitor.Casual.Add(new Reading(new DateTime(2026, 6, 1, 7, i, 0), 120 + i, 80 + i, 60 + i, afib: i == 1));
            using var watchBP = Monitor.Connect(monitor);
            var progress = new List<Progress_Data>();
            watchBP.OnReceived += command =>
            {
                if (command.CMD == 0x9A)
                    progress.Add((Progress_Data)command.Data);
            };
            UsualDataWithEachMeasurements each = ReadWithEachMeasurement(watchBP).Last();
            Assert.NotEmpty(progress);
            Assert.Equal(64, progress.Last().Total);
            // Four readings give two groups: readings 0 to 2 together and reading 3 alone.
            Assert.Equal((2, 2), (each.Mode, each.History_Data_Number));
            AvgData first = each.MData[0];
            // The first group averages readings 0 to 2, (120+121+122)/3 = 121, (80+81+82)/3 = 81
            // and (60+61+62)/3 = 61, and takes reading 0's time.
            Assert.Equal((121, 81, 61, new DateTime(2026, 6, 1, 7, 0, 0)), (first.SystoleAvg, first.DiastoleAvg, first.PulseAvg, first.MeasureDateTime.DateTime));
            // These are the group's separate values: Dia2 = 81 is reading 1's diastolic and Sys3 =
            // 122 is reading 2's systolic.
            Assert.Equal((120, 81, 62, 122), (first.Sys1, first.Dia2, first.Pulse3, first.Sys3));
            // Only reading 1 was stored with afib, so only AF2 is set.
            Assert.Equal((false, true, false), (first.AF1, first.AF2, first.AF3));
            // The second group holds reading 3 alone: its mean equals Sys1 = 123, and the unused
            // Sys2 is 0.
            Assert.Equal((123, 123, 0), (each.MData[1].SystoleAvg, each.MData[1].Sys1, each.MData[1].Sys2));
        }

        /// <summary>
        /// Sends the read with one try, as the code releases the sender early, and waits for its
        /// result on OnReceived.
        /// </summary>
        private static List<UsualDataWithEachMeasurements> ReadWithEachMeasurement(WBP_Home watchBP)
        {
            var results = new List<UsualDataWithEachMeasurements>();
            var done = new ManualResetEventSlim();
            // The handler stays subscribed for the life of watchBP; each 0x32 result with this
            // payload is added and releases the wait.
            watchBP.OnReceived += command =>
            {
                if (command.CMD == 0x32 && command.Data is UsualDataWithEachMeasurements each)
                {
                    results.Add(each);
                    done.Set();
                }
            };
            watchBP.SendMessage(ToCommand.CasualData_include_each_Read(), retry: 1);
            // The five-second bound makes a missing result fail the test instead of hanging it.
            Assert.True(done.Wait(5000));
            return results;
        }

        [Fact]
        public void DiagnosticReadGivesSlotsMarksAndTheThreeMeans()
        {
            var monitor = new SimulatedMonitor("WN002");
            monitor.BPMSetting2[9] = 10;
            monitor.Diagnostic.Add(new Reading(new DateTime(2026, 4, 2, 6, 15, 0), 140, 90, 70, afib: true));
            monitor.Diagnostic.Add(new Reading(new DateTime(2026, 4, 2, 20, 45, 0), 120, 80, 60));
            using var watchBP = Monitor.Connect(monitor);
            var data = (List<Data>)watchBP.Ask(ToCommand.DiagnosticData_Read());
            // Slots 0 to 55 plus three means (Average, Morning and Evening) make 59 entries.
            Assert.Equal(59, data.Count);
            Assert.Equal((140, 90, 70, new DateTime(2026, 4, 2, 6, 15, 0), ArrhythmiaEnum.AFIB, Data.DataTypeEnum.diagnostic), Fields(data[0]));
            Assert.Equal((Data.AMPM.am, Data.AMPM.pm), (data[0].Ampm, data[1].Ampm));
            // Slots after the two stored readings are empty and carry DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, data[55].MeasureDateTime.DateTime);
            // Average is (140+120)/2 = 130, (90+80)/2 = 85 and (70+60)/2 = 65; Morning and Evening
            // each hold the single am or pm reading.
            Assert.Equal(
                new[] { (Data.DateTypeEnum.Average, 130, 85, 65), (Data.DateTypeEnum.Morning, 140, 90, 70), (Data.DateTypeEnum.Evening, 120, 80, 60) },
                data.Skip(56).Select(mean => (mean.DateType, mean.Systole, mean.Diastole, mean.Pulse)));
        }

        [Fact]
        public void MemoryIndexGivesModeCountAndNewest()
        {
            var monitor = new SimulatedMonitor("BT014") { Mode = 1 };
            for (int i = 0; i < 300; i++)
                monitor.Casual.Add(new Reading(new DateTime(2026, 3, 1, 12, 0, 0), 120, 80, 60));
            using var watchBP = Monitor.Connect(monitor);
            var index = (MemoryIndex)watchBP.Ask(ToCommand.MemoryIndex_Read());
            // The newest reading's index is zero-based, so 300 stored readings give 299.
            Assert.Equal((1, 300, 299), (index.Mode, index.TotalMemoryIndex, index.CurrentMemoryIndex));
        }

        [Fact]
        public void SingleReadingByIndexAndPastTheEndIsNack()
        {
            var monitor = new SimulatedMonitor("BT014");
            for (int i = 0; i < 300; i++)
                monitor.Casual.Add(new Reading(new DateTime(2026, 3, 1, 12, 0, 0).AddMinutes(i), 100 + i % 100, 80, 60));
            using var watchBP = Monitor.Connect(monitor);
            var data = (Data)watchBP.Ask(ToCommand.SingleMemoryDataByIndex_Read(299));
            // Index 299 is the last reading: systolic 100 + 299 % 100 = 199, time 12:00 plus 299
            // minutes = 16:59.
            Assert.Equal((299, 199, new DateTime(2026, 3, 1, 16, 59, 0)), (data.ID, data.Systole, data.MeasureDateTime.DateTime));
            // One past the end is refused, and Ask returns the Nack code as the message data.
            Assert.Equal(Enum.Command.Nack, watchBP.Ask(ToCommand.SingleMemoryDataByIndex_Read(300)));
        }

        [Fact]
        public void RawEventsCarryEachReportsBytes()
        {
            using var watchBP = Monitor.Connect(new SimulatedMonitor("BT014") { DeviceID = new byte[] { 1, 2, 3, 4, 5, 6, 7 } });
            var reports = new List<string>();
            watchBP.OnReceivedRaw += bytes => reports.Add(DataParser.ToHexString(bytes));
            watchBP.Ask(ToCommand.Device_ID_Read());
            // The seven ID bytes span two reports: 0x06 and six bytes, then the seventh and 0x1C,
            // the sum 1 + 2 + … + 7 = 28; ToHexString puts a space after every byte.
            Assert.Equal(new[] { "06 01 02 03 04 05 06 ", "07 1C " }, reports);
        }
    }
}

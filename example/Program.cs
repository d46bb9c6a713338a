// Shows a calling program how WBP_Home is used. The monitor is the stand-in from stubs/, attached
// in place of a real one.
using System;
using System.Collections.Generic;
using System.Threading;
using Connection.USB;
using WBP_Home.Class;
using WBP_Home.SendMessage;

var monitor = new SimulatedMonitor("BT014") { UserID = "ALICE" };
monitor.Casual.Add(new SimulatedMonitor.Reading(new DateTime(2026, 12, 1, 7, 30, 0), 128, 82, 70));
monitor.Casual.Add(new SimulatedMonitor.Reading(new DateTime(2026, 12, 1, 7, 32, 0), 124, 80, 68, afib: true));
UsbHid.Attach(monitor);

using var watchBP = new WBP_Home.WBP_Home("key");
var connected = new ManualResetEventSlim();
watchBP.OnConnected += connected.Set;
if (!watchBP.Connect() || !connected.Wait(5000))
{
    Console.WriteLine("No monitor found.");
    return 1;
}

Console.WriteLine($"Model: {watchBP.WBP_Home_ver}");
Console.WriteLine($"Clock: {watchBP.SendMessage(ToCommand.DateTime_Read()).DataReceived.Data}");
watchBP.SendMessage(ToCommand.DateTime_Write(DateTimeOffset.Now));
Console.WriteLine($"Clock set: {watchBP.SendMessage(ToCommand.DateTime_Read()).DataReceived.Data}");
Console.WriteLine($"User ID: {watchBP.SendMessage(ToCommand.ID_Read()).DataReceived.Data}");

foreach (Data reading in (List<Data>)watchBP.SendMessage(ToCommand.CasualData_Read()).DataReceived.Data)
{
    string time = reading.MeasureDateTime == DateTimeOffset.MinValue ? "mean" : reading.MeasureDateTime.ToString("yyyy-MM-dd HH:mm");
    Console.WriteLine($"{time}: {reading.Systole}/{reading.Diastole} mmHg, pulse {reading.Pulse}, {reading.Arr}");
}

// This read releases the sender on its first report and delivers through OnReceived: one try.
var grouped = new ManualResetEventSlim();
watchBP.OnReceived += command =>
{
    if (command.Data is UsualDataWithEachMeasurements each)
    {
        Console.WriteLine($"Grouped records: {each.MData.Count}, first mean {each.MData[0].SystoleAvg}/{each.MData[0].DiastoleAvg}");
        grouped.Set();
    }
};
watchBP.SendMessage(ToCommand.CasualData_include_each_Read(), retry: 1);
grouped.Wait(5000);
return 0;

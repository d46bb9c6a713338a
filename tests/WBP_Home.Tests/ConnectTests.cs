using System.Reflection;
using System.Threading;
using Connection.USB;
using WBP_Home.Enum;
using WBP_Home.SendMessage;

namespace WBP_Home.Tests
{
    /// <summary>
    /// Both tests use the shared list of attached devices, so they stay in this one class.
    /// </summary>
    public class ConnectTests
    {
        [Fact]
        public void WithNoAdapterSendGivesUpAndConnectFails()
        {
            using var watchBP = new WBP_Home("key");
            // With no adapter attached the answer is a Command whose fields are all zero or null,
            // not a null Command.
            var (acknowledged, received) = watchBP.SendMessage(ToCommand.DateTime_Read());
            Assert.False(acknowledged);
            Assert.Equal((0, 0, null), (received.Device, received.CMD, received.Data));
            Assert.False(watchBP.Connect());
        }

        [Theory]
        [InlineData("BT014", 1204u, 21760u, WBP_Home_Ver.BT014, 20)]
        [InlineData("BT011", 1241u, 46420u, WBP_Home_Ver.BT011, 255)]
        public void ConnectFindsTheAdapterAndReadsTheModelFirst(string model, uint vid, uint pid, WBP_Home_Ver version, int offsetYear)
        {
            // Vid 1241 makes the monitor answer in 62-byte reports, so both report framings are
            // covered.
            var monitor = new SimulatedMonitor(model, vid, pid);
            // BT011 expects 255 although this byte is 20, so its year offset is not taken from the
            // monitor.
            monitor.BPMSetting2[9] = 20;
            UsbHid.Attach(monitor);
            try
            {
                using var watchBP = new WBP_Home("key");
                (WBP_Home_Ver, int, object) seen = default;
                var connected = new ManualResetEventSlim();
                watchBP.OnConnected += () =>
                {
                    // The device that Resolve hands to the base connect must already be set.
                    seen = (watchBP.WBP_Home_ver, watchBP.Offset_Year, typeof(WBP_Home).GetField("Hid_device", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(watchBP));
                    connected.Set();
                };
                Assert.True(watchBP.Connect());
                Assert.True(connected.Wait(5000));
                Assert.Equal((version, offsetYear, monitor), seen);
            }
            finally
            {
                // Detach in finally so that the shared device list never keeps this monitor for
                // the other test.
                UsbHid.Detach(monitor);
            }
        }
    }
}

using System.Threading;
using Connection.Class;
using Connection.USB;

// The library gives an empty bulk read 200 ms of its 1000 ms timeout to finish; tests run one at a
// time so that a loaded machine still leaves it that margin.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WBP_Home.Tests
{
    /// <summary>
    /// Connects WBP_Home to a monitor stand-in as a calling program does, and asks it one thing.
    /// </summary>
    internal static class Monitor
    {
        public static WBP_Home Connect(SimulatedMonitor monitor)
        {
            var watchBP = new WBP_Home("key", new ConnectedDevice(monitor));
            var connected = new ManualResetEventSlim();
            watchBP.OnConnected += connected.Set;
            Assert.True(watchBP.Connect());
            Assert.True(connected.Wait(5000));
            return watchBP;
        }

        public static object Ask(this WBP_Home watchBP, Message message)
        {
            var (acknowledged, received) = watchBP.SendMessage(message);
            Assert.True(acknowledged);
            return received.Data;
        }
    }
}

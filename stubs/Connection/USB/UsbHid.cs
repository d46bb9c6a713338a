// Stand-in for the outside `Connection` assembly, which this project does not have: the list of
// attached USB HID devices, kept here in place of the system's.
using System.Collections.Generic;

namespace Connection.USB
{
    public static class UsbHid
    {
        private static readonly List<UsbHidDevice> attached = new List<UsbHidDevice>();

        public static void Attach(UsbHidDevice device)
        {
            lock (attached)
                attached.Add(device);
        }

        public static void Detach(UsbHidDevice device)
        {
            lock (attached)
                attached.Remove(device);
        }

        public static List<UsbHidDevice> Devices
        {
            get
            {
                lock (attached)
                    return new List<UsbHidDevice>(attached);
            }
        }

        public abstract class UsbHidDevice
        {
            protected UsbHidDevice(uint vid, uint pid)
            {
                Vid = vid;
                Pid = pid;
            }

            public uint Vid { get; }
            public uint Pid { get; }

            /// <summary>
            /// Takes one output report.
            /// </summary>
            public abstract void Write(byte[] report);

            /// <summary>
            /// The next input report, or null when none comes within the timeout.
            /// </summary>
            public abstract byte[] Read(int timeout);
        }
    }
}

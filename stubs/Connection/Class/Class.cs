// Stand-in for the outside `Connection` assembly, which this project does not have: the types that
// WBP_Home exchanges with its base class.
using System.Linq;
using Connection.USB;

namespace Connection.Class
{
    /// <summary>
    /// One resolved answer: the device that gave it, its command byte and its decoded data.
    /// </summary>
    public class Command
    {
        public byte Device { get; set; }
        public byte CMD { get; set; }
        public object Data { get; set; }
    }

    /// <summary>
    /// A request in parts sent one at a time; Index is the part sent next.
    /// </summary>
    public class Message
    {
        public Message(byte command, params byte[][] parts)
        {
            Command = command;
            Parts = parts;
        }

        public byte Command { get; }
        public int Index { get; set; }
        internal byte[][] Parts { get; }

        public Message DeepClone()
        {
            return new Message(Command, Parts.Select(part => (byte[])part.Clone()).ToArray());
        }
    }

    /// <summary>
    /// The USB identity of a supported adapter.
    /// </summary>
    public class Variable
    {
        public Variable(Connection.BaudRate baudRate, uint vid, uint pid, string name)
        {
            BaudRate = baudRate;
            Vid = vid;
            Pid = pid;
            Name = name;
        }

        public Connection.BaudRate BaudRate { get; }
        public uint Vid { get; }
        public uint Pid { get; }
        public string Name { get; }
    }

    /// <summary>
    /// A device the caller picked itself, handed to the constructor instead of a search.
    /// </summary>
    public class ConnectedDevice
    {
        public ConnectedDevice(UsbHid.UsbHidDevice usbHidDevice)
        {
            UsbHidDevice = usbHidDevice;
        }

        public UsbHid.UsbHidDevice UsbHidDevice { get; }
    }
}

// Stand-in for the outside `Connection` assembly, which this project does not have: the base class
// and USB HID transport that WBP_Home builds on, written from WBP_Home's own calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Connection.Class;
using Connection.USB;

namespace Connection
{
    public abstract class Connection : IDisposable
    {
        public enum BaudRate
        {
            BaudRate9600
        }

        /// <summary>
        /// Most bytes of a message part that one output report carries.
        /// </summary>
        private const int ReportDataLength = 7;

        private readonly AutoResetEvent resolveEvent = new AutoResetEvent(false);
        /// <summary>
        /// Held while Resolve runs, so that a woken sender reads command once Resolve is done.
        /// </summary>
        private readonly object resolving = new object();
        private UsbHid.UsbHidDevice device;
        private Thread reader;
        private volatile bool stopping;

        protected uint VID;
        protected List<byte> messageReceiced = new List<byte>();
        protected int messageLength;
        protected Class.Command command;

        #region Constructor
        protected Connection(string key) { }
        protected Connection(string key, ConnectedDevice hidDevice) : this(key)
        {
            device = hidDevice.UsbHidDevice;
        }
        protected Connection(string key, bool KeepConnection) : this(key) { }
        #endregion Constructor

        public bool IsConnected { get; private set; }

        public event Action OnConnected;
        public event Action<Class.Command> OnReceived;
        public event Action<byte[]> OnReceivedRaw;

        public abstract Variable Variable { get; }
        public abstract Variable Variable_Second { get; }

        public abstract (bool ACKReceived, Class.Command DataReceived) SendMessage(Message message, Func<Class.Command, bool> predicate = null, int retry = 3, bool ResetCommand = true, int timeout = 0);

        protected abstract byte[] GetEffectiveByte(byte[] Bytes);

        protected abstract void Resolve(byte[] EffectiveByte, AutoResetEvent ResolveEvent);

        protected virtual void Inject_SendMessage(ref Message message, ref bool Reset, ref int Timeout) { }

        protected virtual int GetTimeout(byte Command, ref Class.Command Result)
        {
            return 1000;
        }

        /// <summary>
        /// Opens the device handed in, or else the first attached one that matches Variable or
        /// Variable_Second, starts the reader and runs Device_OnConnected. False when none matches.
        /// </summary>
        public bool Connect()
        {
            if (device == null)
            {
                device = UsbHid.Devices.FirstOrDefault(d =>
                    (d.Vid == Variable.Vid && d.Pid == Variable.Pid) ||
                    (d.Vid == Variable_Second.Vid && d.Pid == Variable_Second.Pid));
                if (device == null)
                    return false;
                VID = device.Vid;
            }
            stopping = false;
            reader = new Thread(ReadReports) { IsBackground = true };
            reader.Start();
            Device_OnConnected(device);
            return true;
        }

        protected virtual void Device_OnConnected(UsbHid.UsbHidDevice device)
        {
            IsConnected = true;
            OnConnected?.Invoke();
        }

        /// <summary>
        /// Writes the message's current part and waits until Resolve sets the event or the timeout
        /// passes. Returns the last resolved command: null when nothing came or no device is open.
        /// </summary>
        protected Class.Command SendMessageAPI(Message message, bool Reset, int timeout)
        {
            Inject_SendMessage(ref message, ref Reset, ref timeout);
            if (timeout == 0)
                timeout = GetTimeout(message.Command, ref command);
            lock (resolving)
            {
                if (Reset)
                {
                    command = null;
                    messageReceiced.Clear();
                    messageLength = 0;
                }
                if (reader == null)
                    return null;
                resolveEvent.Reset();
            }
            Write(message);
            resolveEvent.WaitOne(timeout);
            lock (resolving)
                return command;
        }

        /// <summary>
        /// Writes the message's current part without waiting for an answer.
        /// </summary>
        protected void SendMessageforExtralUsbCommand(Message message)
        {
            if (reader != null)
                Write(message);
        }

        protected void CallOnReceived(Class.Command command)
        {
            OnReceived?.Invoke(command);
        }

        protected void CallOnReceivedRaw(byte[] bytes)
        {
            OnReceivedRaw?.Invoke(bytes);
        }

        public void Dispose()
        {
            stopping = true;
            reader?.Join();
            reader = null;
            IsConnected = false;
        }

        /// <summary>
        /// Cuts the part into output reports [0x00, n, n bytes].
        /// </summary>
        private void Write(Message message)
        {
            byte[] part = message.Parts[message.Index];
            for (int start = 0; start < part.Length; start += ReportDataLength)
            {
                int length = Math.Min(ReportDataLength, part.Length - start);
                byte[] report = new byte[2 + length];
                report[1] = (byte)length;
                Array.Copy(part, start, report, 2, length);
                device.Write(report);
            }
        }

        private void ReadReports()
        {
            while (!stopping)
            {
                byte[] report = device.Read(100);
                if (report != null)
                    lock (resolving)
                        Resolve(GetEffectiveByte(report), resolveEvent);
            }
        }
    }
}

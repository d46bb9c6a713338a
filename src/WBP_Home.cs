/*
 * Device driver built on Connection.Connection. Each outgoing message is recorded in MessageBuffer
 * before it is sent, and Resolve decodes every incoming packet according to that buffered command.
 * Packets build up in messageReceiced until a parser succeeds. At that point the result is stored
 * in command, ResolveEvent is signalled and CallOnReceived is called. Connecting first runs a
 * handshake: the model is read, then for models other than BT011 and WN001 the year offset comes
 * from BPMSetting2_Read, and only then is base.Device_OnConnected invoked. The model and year
 * offset found there decide how measurement records are parsed.
 */
using Connection;
using Connection.Class;
using Connection.USB;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WBP_Home.Class;
using WBP_Home.Decode;
using WBP_Home.Enum;

namespace WBP_Home
{
    /// <summary>
    /// WatchBP Home
    /// <para>BT011,WN001,BT012,WN002,BT014,WN004</para>
    /// </summary>
    public class WBP_Home : Connection.Connection, IDisposable
    {
        /// <summary>
        /// Device number written into every Command that Resolve builds.
        /// </summary>
        private const byte Device = 39;

        /// <summary>
        /// Set by Resolve from the DeviceVer_Read reply; BT011 and WN001 get year offset 0 when
        /// records are parsed.
        /// </summary>
        private WBP_Home_Ver _WBP_Home_ver;

        /// <summary>
        /// Holds a deep clone of the last sent message and its timeout. Resolve takes the reply's
        /// command from here rather than from the received bytes, and uses its Index to track the
        /// two-round writes.
        /// </summary>
        private (Message, int) MessageBuffer;

        #region Member

        public const string BLEName = "WatchBP HomeA";

        #endregion Member

        #region Method

        protected override void Inject_SendMessage(ref Message message, ref bool Reset, ref int Timeout)
        {
            // Recorded before the base send so that Resolve, running on the reply, already sees
            // this command.
            MessageBuffer = (message.DeepClone(), Timeout);
            // Index is set on the clone explicitly; Resolve later moves it from 0 to 1 for
            // DateTime_Write and ID_WriteAndClearData.
            MessageBuffer.Item1.Index = message.Index;
            base.Inject_SendMessage(ref message, ref Reset, ref Timeout);
        }

        /// <summary>
        /// The two write commands, which go through two rounds in Resolve, get 5000 ms; every other
        /// command gets 1000 ms.
        /// </summary>
        protected override int GetTimeout(byte Command, ref Connection.Class.Command Result)
        {
            switch ((Enum.Command)Command)
            {
                case Enum.Command.DateTime_Write:
                case Enum.Command.ID_WriteAndClearData:
                    return 5000;
                default:
                    return 1000;
            }
        }

        #endregion Method

        #region USB,HID

        public override Variable Variable
        {
            get { return _Variable; }
        }

        public override Variable Variable_Second
        {
            get { return _Variable_Second; }
        }

        /// <summary>
        /// Primary USB parameters: 9600 baud plus two numeric values passed unchanged to Variable.
        /// </summary>
        private readonly Variable _Variable = new Variable(
            BaudRate.BaudRate9600,
            1204u,
            21760u,
            null
        );

        /// <summary>
        /// Second parameter set; its 1241 is the value GetEffectiveByte compares with VID to choose
        /// the length format.
        /// </summary>
        private readonly Variable _Variable_Second = new Variable(
            BaudRate.BaudRate9600,
            1241u,
            46420u,
            null
        );

        #endregion USB,HID

        #region Property

        public WBP_Home_Ver WBP_Home_ver => _WBP_Home_ver;

        /// <summary>
        /// Stays 255 until a BPMSetting2_Read reply is parsed; it goes to the record parsers for
        /// models other than BT011 and WN001.
        /// </summary>
        private int _Offset_Year = 255;
        public int Offset_Year => _Offset_Year;

        #endregion Property

        #region Constructor
        public WBP_Home(string key) : base(key) { }
        /// <summary>
        /// VID is taken from the connected device so that GetEffectiveByte can pick the length
        /// format.
        /// </summary>
        public WBP_Home(string key, ConnectedDevice hidDevice) : base(key, hidDevice)
        {
            this.VID = hidDevice.UsbHidDevice.Vid;
        }
        public WBP_Home(string key, bool KeepConnection) : base(key, KeepConnection) { }
        #endregion Constructor

        #region Interface
        private bool IsCheckFW;
        private UsbHid.UsbHidDevice Hid_device;

        /// <summary>
        /// Holds back the base connection handling: it raises the firmware-check flag, keeps the
        /// device, and sends a version read with one try, no reset and a 100 ms timeout. Resolve
        /// completes the handshake and then calls base.Device_OnConnected.
        /// </summary>
        protected override void Device_OnConnected(UsbHid.UsbHidDevice device)
        {
            IsCheckFW = true;
            Hid_device = device;
            this.SendMessage(Template(Enum.Command.DeviceVer_Read), null, 1, false, 100);
        }
        /// <summary>
        /// Bytes[1] gives the payload length, and the payload starts at Bytes[2]. With VID 1241 the
        /// whole byte is the length. Otherwise the second hex digit of the byte is used, so 0x35
        /// gives "35" and a length of 5.
        /// </summary>
        protected override byte[] GetEffectiveByte(byte[] Bytes)
        {
            int Length = 0;
            if (VID == 1241u)
                Length = (Bytes[1] & 0xff);
            else
                Length = int.Parse(Convert.ToString(Bytes[1], 16).Substring(1, 1));
            byte[] Result = new byte[Length];
            Array.Copy(Bytes, 2, Result, 0, Length);
            return Result;
        }

        /// <summary>
        /// Tries up to retry times. With no predicate, success means a reply whose CMD equals the
        /// message's command. With a predicate, the predicate alone decides, and it may receive
        /// null. If every try fails, the last reply (or an empty Command) is returned with false.
        /// With retry 0, false and an empty Command are returned at once.
        /// </summary>
        public override (bool ACKReceived, Connection.Class.Command DataReceived) SendMessage(Message message, Func<Connection.Class.Command, bool> predicate = null, int retry = 3, bool ResetCommand = true, int timeout = 0)
        {
            Connection.Class.Command receivedCommand = new Connection.Class.Command();
            for (int round = 0; round < retry; round++)
            {
                receivedCommand = SendMessageAPI(message, ResetCommand, timeout);
                if (predicate == null)
                {
                    if (receivedCommand != null && receivedCommand.CMD == message.Command)
                        return (true, receivedCommand);
                }
                else
                {
                    if (predicate(receivedCommand))
                        return (true, receivedCommand);
                }
            }
            return (false, receivedCommand == null ? new Connection.Class.Command() : receivedCommand);
        }
        #endregion Interface

        #region Asynchronous
        protected override void Resolve(byte[] EffectiveByte, AutoResetEvent ResolveEvent)
        {
            // CMD comes from the buffered request, so each packet is read as a reply to the last
            // command sent.
            Connection.Class.Command ToCommand = new Connection.Class.Command()
            {
                Device = Device,
                CMD = MessageBuffer.Item1.Command
            };
            #region Receive Event
            CallOnReceivedRaw(EffectiveByte);
            #endregion
            // Checked before appending: a packet counts as first when no bytes from earlier
            // packets are pending.
            bool isFirstPacket = false;
            if (messageReceiced.Count == 0)
            {
                isFirstPacket = true;
            }
            // Packets of one reply are joined here. Each parser below sees the whole buffer so
            // far, and the buffer is cleared only once a result, an empty set or a NACK is
            // settled.
            messageReceiced.AddRange(EffectiveByte);
            switch ((Enum.Command)ToCommand.CMD)
            {
                case Enum.Command.DateTime_Write:
                case Enum.Command.ID_WriteAndClearData:
                    // With Index 0, the first reply triggers a second send of the buffered message
                    // with Index 1, and Data stays null so nothing is reported yet. The reply to
                    // that second send sets Data to ACK and completes the command.
                    if (MessageBuffer.Item1.Index == 0)
                    {
                        MessageBuffer.Item1.Index = 1;
                        SendMessageforExtralUsbCommand(MessageBuffer.Item1);
                        ToCommand.Data = null;
                    }
                    else if (MessageBuffer.Item1.Index == 1)
                    {
                        ToCommand.Data = Enum.Command.ACK;
                    }
                    break;
                case Enum.Command.SN_Read:
                    if (DeviceInfoParser.ParseDeviceSN(messageReceiced, out string deviceSN))
                    {
                        ToCommand.Data = deviceSN;
                    }
                    break;
                case Enum.Command.Measurement_setting_Change:
                    // Only the first byte of the current packet is tested; any other value leaves
                    // Data null.
                    if (EffectiveByte[0] == (byte)Enum.FunctionCode.ACK)
                    {
                        ToCommand.Data = Enum.Command.ACK;
                    }
                    else if (EffectiveByte[0] == (byte)Enum.FunctionCode.NACK)
                    {
                        ToCommand.Data = Enum.Command.Nack;
                    }
                    break;

                case Enum.Command.DeviceVer_Read:
                    // The model is stored for later record parsing. An unknown name is returned as
                    // the raw string and leaves _WBP_Home_ver unchanged.
                    if (DeviceInfoParser.ParseDeviceName(messageReceiced, out string deviceName))
                    {
                        switch (deviceName)
                        {
                            case "BT011":
                                ToCommand.Data = Enum.WBP_Home_Ver.BT011;
                                _WBP_Home_ver = Enum.WBP_Home_Ver.BT011;
                                break;
                            case "WN001":
                                ToCommand.Data = Enum.WBP_Home_Ver.WN001;
                                _WBP_Home_ver = Enum.WBP_Home_Ver.WN001;
                                break;
                            case "BT012":
                                ToCommand.Data = Enum.WBP_Home_Ver.BT012;
                                _WBP_Home_ver = Enum.WBP_Home_Ver.BT012;
                                break;
                            case "WN002":
                                ToCommand.Data = Enum.WBP_Home_Ver.WN002;
                                _WBP_Home_ver = Enum.WBP_Home_Ver.WN002;
                                break;
                            case "BT014":
                                ToCommand.Data = Enum.WBP_Home_Ver.BT014;
                                _WBP_Home_ver = Enum.WBP_Home_Ver.BT014;
                                break;
                            case "WN004":
                                ToCommand.Data = Enum.WBP_Home_Ver.WN004;
                                _WBP_Home_ver = Enum.WBP_Home_Ver.WN004;
                                break;
                            default:
                                ToCommand.Data = deviceName;
                                break;
                        }
                    }
                    break;

                case Enum.Command.DeviceDateTime_Read:
                    if (DeviceInfoParser.ParseDeviceDateTime(messageReceiced, out DateTimeOffset deviceDateTime))
                    {
                        ToCommand.Data = deviceDateTime;
                    }
                    break;

                case Enum.Command.CasualData_Read:
                    // BT011 and WN001 records are parsed with year offset 0; other models use the
                    // offset read by BPMSetting2_Read.
                    if (_WBP_Home_ver == Enum.WBP_Home_Ver.BT011 || _WBP_Home_ver == Enum.WBP_Home_Ver.WN001)
                    {
                        if (DataParser.ParseUsuData(messageReceiced, out List<Data> usuDatasOld, 0))
                        {
                            ToCommand.Data = usuDatasOld;
                        }
                    }
                    else
                    {
                        if (DataParser.ParseUsuData(messageReceiced, out List<Data> usuDatasNew, _Offset_Year))
                        {
                            ToCommand.Data = usuDatasNew;
                        }
                    }

                    break;

                case Enum.Command.CasualData_include_each_Read:
                    // ResolveEvent is signalled as soon as the first packet of this transfer
                    // arrives, before the data is complete.
                    if (isFirstPacket)
                    {
                        ResolveEvent.Set();
                    }
                    if (messageReceiced.Count > 5)
                    {
                        // Byte 3 sets the expected total length as byte3 × 17 + 30, so byte3 = 2
                        // expects 64 bytes.
                        int targetLength = messageReceiced[3] * 17 + 30;
                        // Parsing runs only when the received count equals that target exactly.
                        if (messageReceiced.Count == targetLength)
                        {
                            if (DataParser.ParseUsuDataWithEachMeasurements(messageReceiced, out UsualDataWithEachMeasurements dataWithEach, _Offset_Year))
                            {
                                ToCommand.Data = dataWithEach;
                            }
                        }
                        else
                        {
                            // Until the full size arrives, a progress report is raised under
                            // CasualData_include_each_Read_Progress. The normal-return block skips
                            // that CMD, so the transfer is not treated as finished.
                            Class.Progress_Data data = new Class.Progress_Data();
                            data.Receive = messageReceiced.Count;
                            data.Total = targetLength;
                            ToCommand.Data = data;
                            this.command = ToCommand;
                            ToCommand.CMD = (byte)Enum.Command.CasualData_include_each_Read_Progress;
                            this.CallOnReceived(ToCommand);
                        }
                    }
                    break;

                case Enum.Command.DiagnosticData_Read:
                    // Same year-offset choice as for CasualData_Read.
                    if (_WBP_Home_ver == Enum.WBP_Home_Ver.BT011 || _WBP_Home_ver == Enum.WBP_Home_Ver.WN001)
                    {
                        if (DataParser.ParseDiagData(messageReceiced, out List<Data> diagDatasOld, 0))
                        {
                            ToCommand.Data = diagDatasOld;
                        }
                    }
                    else
                    {
                        if (DataParser.ParseDiagData(messageReceiced, out List<Data> diagDatasNew, _Offset_Year))
                        {
                            ToCommand.Data = diagDatasNew;
                        }
                    }
                    break;

                case Enum.Command.BPMSetting_Read:
                    if (DeviceInfoParser.ParseBPMSetting(messageReceiced, out BPMSetting setting))
                    {
                        ToCommand.Data = setting;
                    }
                    break;
                case Enum.Command.BPMSetting2_Read:
                    if (DeviceInfoParser.ParseBPMSetting2(messageReceiced, out BPMSetting2 setting2))
                    {
                        ToCommand.Data = setting2;
                        // Keeps the year offset for later record parsing; during the connect
                        // handshake this reply also ends the check.
                        _Offset_Year = setting2.OffsetYear;
                    }
                    break;
                case Enum.Command.MemoryIndex_Read:
                    if (DataParser.ParseMemoryIndex(messageReceiced, out MemoryIndex memory))
                    {
                        ToCommand.Data = memory;
                    }
                    break;
                case Enum.Command.SingleMemoryDataByIndex_Read:
                    // A lone NACK byte sets Data to Nack, and the parse below still runs on the
                    // same buffer afterwards.
                    if (messageReceiced.Count == 1 && messageReceiced[0] == (byte)Enum.FunctionCode.NACK)
                    {
                        ToCommand.Data = Enum.Command.Nack;
                    }
                    if (_WBP_Home_ver == Enum.WBP_Home_Ver.BT011 || _WBP_Home_ver == Enum.WBP_Home_Ver.WN001)
                    {
                        if (DataParser.ParseSingleMemoryData(messageReceiced, out Data data, 0))
                        {
                            ToCommand.Data = data;
                        }
                    }
                    else
                    {
                        if (DataParser.ParseSingleMemoryData(messageReceiced, out Data data, _Offset_Year))
                        {
                            ToCommand.Data = data;
                        }
                    }
                    break;

                case Enum.Command.Device_ID_Read:
                    if (DeviceInfoParser.ParseDeviceID(messageReceiced, out string deviceID))
                    {
                        ToCommand.Data = deviceID;
                    }
                    break;
                case Enum.Command.Measurement_setting_Read:
                    if (DeviceInfoParser.ParseMeasurementSetting(messageReceiced, out MeasurementSetting settingInfo))
                    {
                        ToCommand.Data = settingInfo;
                    }
                    break;
                case Enum.Command.ID_Read:
                    if (DeviceInfoParser.ParseID(messageReceiced, out string ID))
                    {
                        ToCommand.Data = ID;
                        Console.WriteLine(ID);
                    }
                    break;
            }

            #region Normal Return
            // Progress reports are excluded here so that a partial transfer is not taken as
            // finished. A real result signals ResolveEvent, is stored in command, and resets the
            // receive buffer and length.
            if (ToCommand.Data != null && ToCommand.CMD != (byte)Enum.Command.CasualData_include_each_Read_Progress)
            {
                ResolveEvent.Set();
                command = ToCommand;
                messageReceiced.Clear();
                messageLength = 0;

                // While the handshake runs, results are not raised. The version reply either ends
                // the check for BT011 and WN001 or leads to BPMSetting2_Read, whose reply ends it.
                if (IsCheckFW)
                {
                    if (ToCommand.CMD == (byte)Enum.Command.DeviceVer_Read)
                    {
                        if (_WBP_Home_ver == Enum.WBP_Home_Ver.BT011 || _WBP_Home_ver == Enum.WBP_Home_Ver.WN001)
                        {
                            IsCheckFW = false;
                            // Replaces the buffered request with a Message built from 0, so later
                            // packets are no longer attributed to the handshake command.
                            MessageBuffer.Item1 = new Message(0);
                            base.Device_OnConnected(Hid_device);
                        }
                        else
                        {
                            // Models other than BT011 and WN001 need their year offset before
                            // connecting can finish.
                            this.SendMessage(Template(Enum.Command.BPMSetting2_Read), null, 1, false, 100);
                        }
                    }
                    else if (ToCommand.CMD == (byte)Enum.Command.BPMSetting2_Read)
                    {
                        IsCheckFW = false;
                        MessageBuffer.Item1 = new Message(0);
                        base.Device_OnConnected(Hid_device);
                    }
                }
                else
                {
                    // Outside the handshake, every finished result is passed to CallOnReceived.
                    CallOnReceived(ToCommand);
                }
            }
            #endregion
            else
            {
                // Nothing was parsed. For the three bulk reads, a single ACK byte with no data
                // after it is checked after a short wait as a possible empty record set.
                if (messageReceiced.Count == 1 && messageReceiced[0] == (byte)Enum.FunctionCode.ACK)
                {
                    command = ToCommand;
                    if (
                          ToCommand.CMD == (byte)Enum.Command.CasualData_Read
                       || ToCommand.CMD == (byte)Enum.Command.DiagnosticData_Read
                       || ToCommand.CMD == (byte)Enum.Command.CasualData_include_each_Read
                       )
                    {
                        CheckEmptyData(ToCommand, ResolveEvent);
                    }
                }
                else if (messageReceiced.Count == 1 && messageReceiced[0] == (byte)Enum.FunctionCode.NACK)
                {
                    // A single NACK byte is confirmed after a wait before it is reported.
                    CheckNackData(ToCommand, ResolveEvent);
                }
                else
                {
                    // A partial reply keeps its bytes in messageReceiced and clears command until
                    // more packets arrive.
                    this.command = null;
                }
            }
        }

        /// <summary>
        /// Waits 200 ms. If the buffer still holds only the ACK byte, no data followed, so an empty
        /// list (or an empty MData list for the with-each read) is reported, the buffer is reset
        /// and ResolveEvent is signalled. If more bytes have arrived, Resolve deals with them
        /// instead.
        /// </summary>
        protected async void CheckEmptyData(Connection.Class.Command command, AutoResetEvent ResolveEvent)
        {
            await Delay(200);
            if (messageReceiced.Count == 1)
            {
                if (command.CMD == (byte)Enum.Command.CasualData_include_each_Read)
                {
                    command.Data = new UsualDataWithEachMeasurements()
                    {
                        MData = new List<AvgData>()
                    };
                }
                else
                {
                    command.Data = new List<Data>();
                }
                this.command = command;
                CallOnReceived(command);
                messageReceiced.Clear();
                messageLength = 0;
                ResolveEvent.Set();
            }
        }
        /// <summary>
        /// After 200 ms, a buffer still holding only NACK is reported with CMD replaced by the NACK
        /// function code; then the buffer is reset and ResolveEvent is signalled.
        /// </summary>
        protected async void CheckNackData(Connection.Class.Command command, AutoResetEvent ResolveEvent)
        {
            await Delay(200);
            if (messageReceiced.Count == 1 && messageReceiced[0] == (byte)Enum.FunctionCode.NACK)
            {
                command.CMD = (byte)Enum.FunctionCode.NACK;
                this.command = command;
                CallOnReceived(command);
                messageReceiced.Clear();
                messageLength = 0;
                ResolveEvent.Set();
            }
        }

        #endregion Asynchronous

        /// <summary>
        /// Same layout as ToCommand.Template (three prefix bytes and the command byte), used here
        /// for the handshake sends.
        /// </summary>
        private static Message Template(Enum.Command command) =>
            new Message(
                (Byte)command,
                new Byte[] {
                    0x12,
                    0x16,
                    0x18,
                    (byte)command
                });

        /// <summary>
        /// Wraps Task.Delay so that the check methods can await a fixed pause.
        /// </summary>
        private static async Task Delay(int milliseconds)
        {
            await Task.Delay(milliseconds);
        }
    }
}

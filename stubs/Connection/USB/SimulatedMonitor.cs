// Stand-in for the home blood-pressure monitor behind its USB HID serial adapter, which is not
// here. It answers every request from the state a caller sets in its public members, through the
// adapter's report framing, and changes that state on writes. It references nothing of WBP_Home.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Connection.USB
{
    public class SimulatedMonitor : UsbHid.UsbHidDevice
    {
        public class Reading
        {
            public Reading(DateTime time, int systole, int diastole, int pulse, bool afib = false)
            {
                Time = time;
                Systole = systole;
                Diastole = diastole;
                Pulse = pulse;
                AFib = afib;
            }

            public DateTime Time { get; set; }
            public int Systole { get; set; }
            public int Diastole { get; set; }
            public int Pulse { get; set; }
            public bool AFib { get; set; }
        }

        private const byte ACK = 0x06;
        private const byte NACK = 0x15;
        private const byte CasualType = 0x20;
        private const byte DiagnosticType = 0x10;
        /// <summary>
        /// Most casual readings one frame carries; a frame that carries this many is flagged full.
        /// </summary>
        private const int FullBlock = 250;
        private const int DiagnosticSlots = 56;

        private readonly BlockingCollection<byte[]> input = new BlockingCollection<byte[]>();
        private readonly List<byte> request = new List<byte>();
        /// <summary>
        /// The two-step write whose second part comes next, or 0.
        /// </summary>
        private byte awaiting;

        public SimulatedMonitor(string model, uint vid = 1204, uint pid = 21760) : base(vid, pid)
        {
            Model = model;
        }

        #region State
        public string Model { get; set; }
        public DateTime Clock { get; set; } = new DateTime(2026, 1, 1, 12, 0, 0);
        public string UserID { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public byte[] DeviceID { get; set; } = new byte[7];
        public byte[] BPMSetting { get; set; } = new byte[12];
        /// <summary>
        /// Its tenth byte is the year offset of the readings' time.
        /// </summary>
        public byte[] BPMSetting2 { get; set; } = new byte[12];
        public byte[] MeasurementSetting { get; set; } = new byte[14];
        public byte Mode { get; set; }
        public List<Reading> Casual { get; set; } = new List<Reading>();
        public List<Reading> Diagnostic { get; set; } = new List<Reading>();
        #endregion State

        public override byte[] Read(int timeout)
        {
            input.TryTake(out byte[] report, timeout);
            return report;
        }

        /// <summary>
        /// Takes an output report [0x00, n, n bytes] and answers each request it completes.
        /// </summary>
        public override void Write(byte[] report)
        {
            lock (request)
            {
                request.AddRange(report.Skip(2).Take(report[1]));
                for (int length = RequestLength(); request.Count >= length; length = RequestLength())
                {
                    byte[] frame = request.Take(length).ToArray();
                    request.RemoveRange(0, length);
                    Send(Answer(frame));
                }
            }
        }

        private int RequestLength()
        {
            if (awaiting == 0x27)
                return 16;
            if (awaiting == 0x23)
                return 34;
            if (request.Count < 4)
                return 4;
            switch (request[3])
            {
                case 0x49:
                    return 7;
                case 0x50:
                    return 18;
                default:
                    return 4;
            }
        }

        private byte[] Answer(byte[] frame)
        {
            byte secondPartOf = awaiting;
            awaiting = 0;
            if (secondPartOf == 0x27)
                return SetClock(frame);
            if (secondPartOf == 0x23)
                return WriteIDAndClear(frame);
            if (frame[0] != 0x12 || frame[1] != 0x16 || frame[2] != 0x18)
                return new[] { NACK };
            switch (frame[3])
            {
                case 0x3E:
                    return WithAsciiChecksum(AsciiHex(Encoding.ASCII.GetBytes(Model)));
                case 0x26:
                    return WithAsciiChecksum(Encoding.ASCII.GetBytes(Clock.ToString("MMddyy'20'HHmmss")));
                case 0x27:
                case 0x23:
                    awaiting = frame[3];
                    return new[] { ACK };
                case 0x24:
                    return WithAsciiChecksum(AsciiHex(Padded(UserID, 11)).Concat(new byte[8]));
                case 0x28:
                    return CasualReadings();
                case 0x29:
                    return DiagnosticReadings();
                case 0x32:
                    return CasualWithEachMeasurement();
                case 0xF0:
                    return WithChecksum(BPMSetting);
                case 0xF2:
                    return WithChecksum(BPMSetting2);
                case 0x48:
                    int newest = Math.Max(Casual.Count - 1, 0);
                    return WithChecksum(new[] { Mode, (byte)(Casual.Count >> 8), (byte)Casual.Count, (byte)(newest >> 8), (byte)newest });
                case 0x49:
                    int index = frame[5] << 8 | frame[6];
                    if (index >= Casual.Count)
                        return new[] { NACK };
                    return WithChecksum(new[] { frame[5], frame[6] }.Concat(Encode(Casual[index], CasualType)));
                case 0xFA:
                    return WithChecksum(DeviceID);
                case 0xF8:
                    return WithChecksum(Padded(SerialNumber, 20));
                case 0x51:
                    return new[] { ACK }.Concat(MeasurementSetting).ToArray();
                case 0x50:
                    byte[] setting = frame.Skip(4).ToArray();
                    if (setting[13] != (byte)setting.Take(13).Sum(b => (int)b))
                        return new[] { NACK };
                    MeasurementSetting = setting;
                    return new[] { ACK };
                default:
                    return new[] { NACK };
            }
        }

        /// <summary>
        /// MMDDYY20hhmmss in ASCII, then two ASCII hex digits of the sum of those bytes.
        /// </summary>
        private byte[] SetClock(byte[] part)
        {
            if (!WithAsciiChecksum(part.Take(14)).Skip(15).SequenceEqual(part.Skip(14)))
                return new[] { NACK };
            string text = Encoding.ASCII.GetString(part, 0, 14);
            int Field(int at) => int.Parse(text.Substring(at, 2));
            Clock = new DateTime(2000 + Field(4), Field(0), Field(2), Field(8), Field(10), Field(12));
            return new[] { ACK };
        }

        /// <summary>
        /// Eight flags, the ID as 22 ASCII hex digits, four zeros.
        /// </summary>
        private byte[] WriteIDAndClear(byte[] part)
        {
            if (part[0] == '0' && part[1] == '0')
                Casual.Clear();
            if (part[2] == '1' && part[3] == '1')
                Diagnostic.Clear();
            var id = new List<byte>();
            for (int i = 8; i < 30; i += 2)
            {
                byte character = Convert.ToByte(Encoding.ASCII.GetString(part, i, 2), 16);
                if (character == 0)
                    break;
                id.Add(character);
            }
            UserID = Encoding.ASCII.GetString(id.ToArray());
            return new[] { ACK };
        }

        private byte[] CasualReadings()
        {
            List<Reading> readings = Casual.Take(FullBlock).ToList();
            if (readings.Count == 0)
                return new[] { ACK };
            var body = new List<byte> { (byte)(readings.Count + 1), 0, 0, 0, 0, 0, (byte)(readings.Count == FullBlock ? 1 : 0) };
            readings.ForEach(reading => body.AddRange(Encode(reading, CasualType)));
            body.AddRange(MeanSlot(readings));
            return WithChecksum(body);
        }

        /// <summary>
        /// 56 slots, then the means of all, morning and evening readings, then an empty slot.
        /// </summary>
        private byte[] DiagnosticReadings()
        {
            List<Reading> readings = Diagnostic.Take(DiagnosticSlots).ToList();
            if (readings.Count == 0)
                return new[] { ACK };
            var body = new List<byte>();
            for (int i = 0; i < DiagnosticSlots; i++)
                body.AddRange(i < readings.Count ? Encode(readings[i], DiagnosticType) : new byte[7]);
            body.AddRange(MeanSlot(readings));
            body.AddRange(MeanSlot(readings.Where(reading => reading.Time.Hour < 12).ToList()));
            body.AddRange(MeanSlot(readings.Where(reading => reading.Time.Hour >= 12).ToList()));
            body.AddRange(new byte[7]);
            return WithChecksum(body);
        }

        /// <summary>
        /// One 17-byte record for each group of up to three consecutive casual readings.
        /// </summary>
        private byte[] CasualWithEachMeasurement()
        {
            List<Reading> readings = Casual.Take(FullBlock).ToList();
            if (readings.Count == 0)
                return new[] { ACK };
            int count = (readings.Count + 2) / 3;
            var body = new List<byte> { Mode, 0, (byte)count };
            body.AddRange(new byte[25]);
            for (int record = 0; record < count; record++)
            {
                List<Reading> group = readings.Skip(3 * record).Take(3).ToList();
                body.AddRange(MeanSlot(group).Take(3));
                body.AddRange(Encode(group[0], CasualType).Skip(3));
                byte afib = 0;
                for (int i = 0; i < 3; i++)
                {
                    body.AddRange(i < group.Count ? Encode(group[i], CasualType).Take(3) : new byte[3]);
                    if (i < group.Count && group[i].AFib)
                        afib |= (byte)(1 << i);
                }
                body.Add(afib);
            }
            return WithChecksum(body);
        }

        /// <summary>
        /// sys, dia, pulse, then the time packed in four bytes with the reading's type and marks.
        /// </summary>
        private byte[] Encode(Reading reading, byte type)
        {
            DateTime time = reading.Time;
            int year = time.Year - 2000 - (Model == "BT011" || Model == "WN001" ? 0 : BPMSetting2[9]);
            return new byte[]
            {
                (byte)reading.Systole,
                (byte)reading.Diastole,
                (byte)reading.Pulse,
                (byte)((year & 15) << 4 | time.Month),
                (byte)(time.Day << 3 | time.Hour >> 2),
                (byte)((time.Hour & 3) << 6 | time.Minute),
                (byte)((year >> 4) << 7 | type | (time.Hour < 12 ? 0x04 : 0x02) | (reading.AFib ? 0x01 : 0))
            };
        }

        private static byte[] MeanSlot(List<Reading> readings)
        {
            var slot = new byte[7];
            if (readings.Count > 0)
            {
                slot[0] = (byte)(readings.Sum(reading => reading.Systole) / readings.Count);
                slot[1] = (byte)(readings.Sum(reading => reading.Diastole) / readings.Count);
                slot[2] = (byte)(readings.Sum(reading => reading.Pulse) / readings.Count);
            }
            return slot;
        }

        private static byte[] Padded(string text, int length)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text ?? "");
            Array.Resize(ref bytes, length);
            return bytes;
        }

        private static byte[] AsciiHex(byte[] bytes)
        {
            return Encoding.ASCII.GetBytes(string.Concat(bytes.Select(b => b.ToString("X2"))));
        }

        /// <summary>
        /// 06, the body, then the body's sum mod 256 as one raw byte.
        /// </summary>
        private static byte[] WithChecksum(IEnumerable<byte> body)
        {
            byte[] bytes = body.ToArray();
            return new[] { ACK }.Concat(bytes).Concat(new[] { (byte)bytes.Sum(b => (int)b) }).ToArray();
        }

        /// <summary>
        /// 06, the body, then the body's sum mod 256 as two uppercase ASCII hex digits.
        /// </summary>
        private static byte[] WithAsciiChecksum(IEnumerable<byte> body)
        {
            byte[] bytes = body.ToArray();
            return new[] { ACK }.Concat(bytes).Concat(AsciiHex(new[] { (byte)bytes.Sum(b => (int)b) })).ToArray();
        }

        /// <summary>
        /// Cuts the answer into input reports: [0x00, n, n bytes] with n up to 62 on adapter 1241,
        /// else [0x00, 0xF0 + n, n bytes] with n up to 7.
        /// </summary>
        private void Send(byte[] answer)
        {
            int most = Vid == 1241 ? 62 : 7;
            for (int start = 0; start < answer.Length; start += most)
            {
                int length = Math.Min(most, answer.Length - start);
                var report = new byte[2 + most];
                report[1] = (byte)(Vid == 1241 ? length : 0xF0 + length);
                Array.Copy(answer, start, report, 2, length);
                input.Add(report);
            }
        }
    }
}

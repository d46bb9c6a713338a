/*
 * Builds the outgoing Message for each device command. Every request starts with the same three
 * prefix bytes, followed by the command byte, and the Message is tagged with that command byte so
 * a reply can be matched to it. Most methods delegate to Template. DateTime_Write and
 * ID_WriteAndClearData hand an extra byte block to the Template overload, which passes it to
 * Message as a separate argument. Measurement_setting_Change and SingleMemoryDataByIndex_Read put
 * their parameters in the same array, right after the command byte.
 */
using Connection;
using Connection.Class;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WBP_Home.Enum;

namespace WBP_Home.SendMessage
{
    public static class ToCommand
    {
        /// <summary>
        /// 讀取 BPM 設定 2
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message BPMSetting2_Read()
        {
            return Template(Enum.Command.BPMSetting2_Read);
        }
        /// <summary>
        /// 讀取 BPM 設定
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message BPMSetting_Read()
        {
            return Template(Enum.Command.BPMSetting_Read);
        }
        /// <summary>
        /// 讀取所有量測紀錄 (Usual and avg data)
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message CasualData_include_each_Read()
        {
            return Template(Enum.Command.CasualData_include_each_Read);
        }
        /// <summary>
        /// 讀取所有量測紀錄 (Usual data only)
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message CasualData_Read()
        {
            return Template(Enum.Command.CasualData_Read);
        }
        /// <summary>
        /// 讀取機器時間
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message DateTime_Read()
        {
            // The request uses the DeviceDateTime_Read code, and WBP_Home.Resolve parses the reply
            // under that same code.
            return Template(Enum.Command.DeviceDateTime_Read);
        }
        /// <summary>
        /// 改變機器時間
        /// </summary>
        /// <param name="dateTime">時間</param>
        /// <returns>發送指令</returns>
        public static Message DateTime_Write(DateTimeOffset dateTime)
        {
            // Builds a 16-byte block from the local time formatted as yyyyMMddHHmmss: month and
            // day, the two-digit year, two fixed bytes, then hour, minute and second as ASCII
            // digits, and finally a two-byte checksum.
            byte[] GetPart2Message()
            {
                var buffer = new Byte[16];
                // ToLocalTime converts the offset to this machine's time zone first, so the device
                // receives local wall-clock time rather than the time in the given offset.
                var Formatdate = dateTime.ToLocalTime().ToString("yyyyMMddHHmmss");
                // Indices 4 to 7 of the formatted string are MMdd, so buffer bytes 0 to 3 carry
                // month then day.
                buffer[0] = (Byte)Formatdate[4];
                buffer[1] = (Byte)Formatdate[5];
                buffer[2] = (Byte)Formatdate[6];
                buffer[3] = (Byte)Formatdate[7];
                // Indices 2 and 3 are the last two year digits; the first two year digits are
                // never taken from the string.
                buffer[4] = (Byte)Formatdate[2];
                buffer[5] = (Byte)Formatdate[3];
                // Bytes 6 and 7 are constant and do not depend on the given time.
                buffer[6] = 0x32;
                buffer[7] = 0x30;
                // Indices 8 to 13 are HHmmss in 24-hour form, so hour 15 becomes '1','5'.
                buffer[8] = (Byte)Formatdate[8];
                buffer[9] = (Byte)Formatdate[9];
                buffer[10] = (Byte)Formatdate[10];
                buffer[11] = (Byte)Formatdate[11];
                buffer[12] = (Byte)Formatdate[12];
                buffer[13] = (Byte)Formatdate[13];
                // The checksum is taken while bytes 14 and 15 are still zero, so it covers bytes 0
                // to 13 alone.
                var cs = PrivateFunction.GetChecksum(buffer);
                buffer[14] = cs[0];
                buffer[15] = cs[1];
                return buffer;
            }
            // The block goes in as the separate Addition argument. WBP_Home.Resolve answers the
            // first reply to this command by sending the buffered message again with Index set to
            // 1.
            return Template(Enum.Command.DateTime_Write, GetPart2Message());
        }
        /// <summary>
        /// 取得儀器 ID
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message Device_ID_Read()
        {
            return Template(Enum.Command.Device_ID_Read);
        }
        /// <summary>
        /// 讀取所有診斷紀錄 (Diag data only)
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message DiagnosticData_Read()
        {
            return Template(Enum.Command.DiagnosticData_Read);
        }
        /// <summary>
        /// 取得用戶 ID
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message ID_Read()
        {
            return Template(Enum.Command.ID_Read);
        }
        /// <summary>
        /// 改變用戶 ID，並且清理機器內所有量測紀錄
        /// </summary>
        /// <param name="ID">用戶 ID，如果超過 6 個字會被截斷</param>
        /// <param name="clearCasual">清除 Casual data</param>
        /// <param name="clearDiag">清除 Diag data</param>
        /// <returns>發送指令</returns>
        public static Message ID_WriteAndClearData(string ID, bool clearCasual, bool clearDiag)
        {
            // Payload layout: 8 flag bytes, then 22 bytes of hex-encoded ID, then 4 zero bytes, 34
            // bytes in total.
            byte[] GetPart2Message()
            {
                // The list starts with eight zero entries so that the indexer can overwrite them;
                // all eight then default to 0xFF.
                var part2 = new List<byte>(new byte[8]);
                for (int i = 0; i < 8; i++)
                {
                    part2[i] = 0xff;
                }
                // Only the first two pairs of flag bytes can change; bytes 4 to 7 stay 0xFF in
                // every case.
                if (clearCasual)
                {
                    part2[0] = 0x30;
                    part2[1] = 0x30;
                }
                if (clearDiag)
                {
                    part2[2] = 0x31;
                    part2[3] = 0x31;
                }
                // Reassigns the captured parameter, so the shortened six-character ID is the one
                // that gets encoded.
                if (ID.Length > 6)
                    ID = ID.Substring(0, 6);
                // Each ASCII byte of the ID, zero-padded to 11 bytes, becomes two uppercase hex
                // characters. For "AB", 0x41 and 0x42 plus nine zeros give '4','1','4','2'
                // followed by eighteen '0' characters. Encoding.ASCII turns non-ASCII characters
                // into '?'.
                Encoding.ASCII.GetBytes(ID).Resize(11).Select(x => string.Format("{0:X2}", x)).Select(x => new byte[] { (Byte)x[0], (Byte)x[1] }).ToList().ForEach(x =>
                {
                    part2.AddRange(x);
                });
                // Four zero bytes close the block; no checksum is added to this payload.
                part2.AddRange(new byte[4]);
                return part2.ToArray();
            }
            return Template(Enum.Command.ID_WriteAndClearData, GetPart2Message());
        }
        /// <summary>
        /// 改變量測設定
        /// </summary>
        /// <param name="measurementSetting">測量設定</param>
        /// <returns>發送指令</returns>
        public static Message Measurement_setting_Change(Class.MeasurementSetting measurementSetting)
        {
            byte[] GetPart2Message()
            {
                return measurementSetting.ToArray();
            }
            // Unlike Template, the setting bytes follow the command byte in one array, so the
            // whole request is a single block. Resolve expects a single ACK or NACK byte in reply.
            List<byte> list = new List<byte>(9);
            list.AddRange(new byte[]{
                    0x12,
                    0x16,
                    0x18,
                    (Byte)Enum.Command.Measurement_setting_Change
                });
            list.AddRange(GetPart2Message());
            return new Message((Byte)Enum.Command.Measurement_setting_Change, list.ToArray());
        }
        /// <summary>
        /// 讀取量測設定
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message Measurement_setting_Read()
        {
            return Template(Enum.Command.Measurement_setting_Read);
        }
        /// <summary>
        /// 獲取所有量測的 Index
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message MemoryIndex_Read()
        {
            return Template(Enum.Command.MemoryIndex_Read);
        }
        /// <summary>
        /// 根據 Index 獲取相對應的量測
        /// </summary>
        /// <param name="index">量測的 Index</param>
        /// <returns>發送指令</returns>
        public static Message SingleMemoryDataByIndex_Read(int index)
        {
            // After a constant 1 byte, the index is sent high byte first. For example, 300 gives
            // 1, 1, 44, since 300/256 = 1 and 300%256 = 44.
            return new Message((byte)Enum.Command.SingleMemoryDataByIndex_Read, new byte[] {
                    0x12,
                    0x16,
                    0x18,
                    (byte)Enum.Command.SingleMemoryDataByIndex_Read,
                    1,
                    (byte)(index/256),
                    (byte)(index%256),
                });
        }
        /// <summary>
        /// 取得機器序號
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message SN_Read()
        {
            return Template(Enum.Command.SN_Read);
        }
        /// <summary>
        /// 發送模板，固定格式內含 STX Byte
        /// </summary>
        /// <param name="command">發送指令</param>
        /// <returns>發送指令</returns>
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
        /// 發送模板，固定格式內含 STX Byte
        /// </summary>
        /// <param name="command">發送指令</param>
        /// <param name="Addition">其他參數</param>
        /// <returns>發送指令</returns>
        private static Message Template(Enum.Command command, params byte[] Addition) =>
            new Message(
                (Byte)command,
                new Byte[] {
                    0x12,
                    0x16,
                    0x18,
                    (byte)command
                }, Addition);
        /// <summary>
        /// 取得韌體版本號碼
        /// </summary>
        /// <returns>發送指令</returns>
        public static Message WatchBPHomeVersion_Read()
        {
            // Uses the DeviceVer_Read code; WBP_Home.Resolve maps the returned model name onto
            // WBP_Home_Ver.
            return Template(Enum.Command.DeviceVer_Read);
        }
    }
}

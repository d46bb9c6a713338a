/*
 * Converts between the device's ASCII hex text and .NET strings, bytes and dates, for the parsers
 * in DeviceInfoParser.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace WBP_Home.Decode
{
    abstract class FormatTransfer
    {
        static readonly Encoding ascii = Encoding.ASCII;

        /// <summary>
        /// Reads the bytes as hex-digit text and returns the character with that code: "41" gives
        /// "A" and a zero pair gives "\0", while non-hex text throws FormatException.
        /// </summary>
        public static string ByteToString(byte[] byteAry)
        {
            var tmp = ascii.GetString(byteAry);

            if (tmp == "\0\0")
            {
                return "\0";
            }
            return char.ConvertFromUtf32(Convert.ToInt32(tmp, 16));
        }

        /// <summary>
        /// Writes each ASCII character as two uppercase hex-digit bytes into a fixed 22-byte
        /// buffer, zero-filled after the text, so it holds up to 11 characters. For example, "AB"
        /// gives '4' '1' '4' '2' followed by 18 zeros.
        /// </summary>
        public static byte[] StringToByte(string str)
        {
            var asciiAry = ascii.GetBytes(str);
            byte[] byteAry = new byte[22];

            for (int i = 0, j = 0; i < asciiAry.Length; i++, j++)
            {
                var hex = string.Format("{0:X2}", asciiAry[i]);
                byteAry[j] = Convert.ToByte(hex[0]);
                byteAry[++j] = Convert.ToByte(hex[1]);
            }

            return byteAry;
        }

        public static DateTimeOffset DateTimeByteToAsc(byte[] yearAry, byte[] monthAry, byte[] dayAry, byte[] hourAry, byte[] minuteAry, byte[] secAry)
        {
            Debug.WriteLine("Y" + Encoding.ASCII.GetString(yearAry) + "M" + Encoding.ASCII.GetString(monthAry) + "D" + Encoding.ASCII.GetString(dayAry));

            // The two year digits get a "20" prefix, and the result takes the machine's current
            // UTC offset.
            var year = "20" + ascii.GetString(yearAry);
            var month = ascii.GetString(monthAry);
            var day = ascii.GetString(dayAry);
            var hour = ascii.GetString(hourAry);
            var minute = ascii.GetString(minuteAry);
            var sec = ascii.GetString(secAry);

            return new DateTimeOffset(
                   Int32.Parse(year),
                   Int32.Parse(month),
                   Int32.Parse(day),
                   Int32.Parse(hour),
                   Int32.Parse(minute),
                   Int32.Parse(sec),
                   DateTimeOffset.Now.Offset);
        }

        /// <summary>
        /// 防止括0的數量不固定
        /// </summary>
        /// <param name="binary"></param>
        /// <returns></returns>
        public static string To8bit(string binary)
        {
            string tmp = string.Empty;
            // Left-pads with zeros up to 8 characters, so "101" becomes "00000101"; input of 8 or
            // more characters comes back unchanged.
            if (binary.Length != 8)
            {
                for (int i = binary.Length; i < 8; i++)
                {
                    tmp += "0";
                }
                tmp += binary;
            }
            else
            {
                tmp = binary;
            }
            return tmp;
        }
        /// <summary>
        /// Gives binary, not hex, without leading zeros (5 gives "101"); pass the result to To8bit
        /// for a fixed width.
        /// </summary>
        public static string ByteToString(Byte value)
        {
            return Convert.ToString(value, 2);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace WBP_Home
{
    class PrivateFunction
    {
        /// <summary>
        /// Checksum is the byte sum mod 256 as two uppercase hex ASCII characters, high digit
        /// first. For example, a sum of 0x1AB gives "AB", which returns bytes 'A','B'.
        /// </summary>
        internal static Byte[] GetChecksum(List<Byte> list)
        {
            return GetChecksum(list.ToArray());
        }
        internal static Byte[] GetChecksum(Byte[] byteList)
        {
            var CheckSum = Convert.ToString(byteList.Sum(x => (int)x) % 256, 16).ToUpper().PadLeft(2, '0');
            return new Byte[] { (Byte)CheckSum[0], (Byte)CheckSum[1] };
        }
        internal static bool ChecksumOK(Byte[] byteList, int start, int length)
        {
            // Compares the hex digits high-first against the two bytes that follow the range. The
            // caller must make sure those two bytes exist.
            var CheckSum = Convert.ToString(byteList.Skip(start).Take(length).Sum(x => (int)x) % 256, 16).ToUpper().PadLeft(2, '0').ToCharArray();
            if (CheckSum[0] == byteList[start + length] && CheckSum[1] == byteList[start + length + 1])
                return true;
            else
                return false;

        }
        internal static bool ChecksumOK(List<Byte> byteList, int start, int length)
        {
            return ChecksumOK(byteList.ToArray(), start, length);
        }

        /// <summary>
        /// 檢查 checksum
        /// </summary>
        /// <param name="byteList">列出 Frame</param>
        /// <returns>checksum 正確 回傳True</returns>
        internal static bool ChecksumOK(List<Byte> byteList)
        {
            int Count = byteList.Count();
            if (Count < 2) return false;
            Byte[] tbyte = new Byte[Count - 2];
            byteList.CopyTo(0, tbyte, 0, Count - 2);

            // This frame form uses a 16-bit big-endian sum over everything except the last two
            // bytes.
            return tbyte.Sum(x => (int)x) % 65536 == byteList[Count - 2] * 256 + byteList[Count - 1];
        }
    }
}

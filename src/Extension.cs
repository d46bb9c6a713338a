using System;
using System.Collections.Generic;
namespace WBP_Home
{
    public static class Extension
    {
        /// <summary>
        /// Returns the resized array, truncated or zero-padded, so the call can be chained.
        /// </summary>
        public static Byte[] Resize(this Byte[] Byte, int newsize)
        {
            Array.Resize(ref Byte, newsize);
            return Byte;
        }

        public static void Add(this List<Byte> list, int item)
        {
            list.Add((Byte)item);
        }
    }
}

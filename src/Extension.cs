/*
 * Resize returns the array that Array.Resize yields, and the List<Byte> Add overload stores an int
 * cast to one byte.
 */
using System;
using System.Collections.Generic;
namespace WBP_Home
{
    public static class Extension
    {
        public static Byte[] Resize(this Byte[] bytes, int newsize)
        {
            Array.Resize(ref bytes, newsize);
            return bytes;
        }

        public static void Add(this List<Byte> list, int item)
        {
            list.Add((Byte)item);
        }
    }
}

/*
 * Partition selectors; All is 15, with all four low bits set.
 */
using System;

namespace WBP_Home.Enum
{
    public enum DataPartition
    {
        None = 0,
        Casual = 1,
        Diagnostic = 2,
        All = 15
    };
}

namespace WBP_Home.Enum
{
    /// <summary>
    /// The one-byte answers the monitor gives when a frame carries no data: ASCII ACK and NAK.
    /// </summary>
    public enum FunctionCode : byte
    {
        ACK = 0x06,
        NACK = 0x15,
    }
}

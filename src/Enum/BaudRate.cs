/*
 * Baud-rate codes stored in a settings byte; only 3, 4 and 5 are named.
 */
namespace WBP_Home.Enum
{
    public enum BaudRate
    {
        r4800 = 3,
        r9600 = 4,
        r19200 = 5
    }
}

/*
 * Nocturnal mode switch and start time; ToArray emits five bytes in field order, each value cut to
 * its low byte.
 */
namespace WBP_Home.Class
{
    public class NocturnalSetting
    {
        public bool Enable { get; set; }

        public int StartYear { get; set; }

        public int StartMonth { get; set; }

        public int StartDay { get; set; }

        public int StartHour { get; set; }


        public byte[] ToArray()
        {
            return new byte[] { (byte)(Enable ? 1 : 0), (byte)StartYear, (byte)StartMonth, (byte)StartDay, (byte)StartHour, };
        }
    }
}

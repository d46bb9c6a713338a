/*
 * Batch of nocturnal readings: a count, the start year, month, day and hour, and the Data records.
 */
using System.Collections.Generic;

namespace WBP_Home.Class
{
    public class NocturnalData
    {
        public int Times { get; set; }

        public int StartYear { get; set; }

        public int StartMonth { get; set; }

        public int StartDay { get; set; }

        public int StartHour { get; set; }

        public List<Data> data { get; set; }
    }
}

/*
 * A mode, a history record count and the list of AvgData records.
 */
using System.Collections.Generic;

namespace WBP_Home.Class
{
    public class UsualDataWithEachMeasurements
    {
        public int Mode { get; set; }

        public int History_Data_Number { get; set; }

        public List<AvgData> MData { get; set; }
    }
}

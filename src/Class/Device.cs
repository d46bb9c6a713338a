/*
 * Holds a device's ID, name and date-time, all kept as strings.
 */
namespace WBP_Home.Class
{
    public class Device
    {
        public string ID { get; set; }

        public string DeviceDateTime { get; set; }

        public string DeviceName { get; set; }
    }
}

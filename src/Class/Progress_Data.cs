/*
 * Transfer progress as a total count and a received count.
 */
namespace WBP_Home.Class
{
    public class Progress_Data
    {
        public int Total { get; set; }
        public int Receive { get; set; }
    }
}

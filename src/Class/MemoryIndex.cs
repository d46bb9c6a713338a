/*
 * Memory mode with total and current record indexes, as plain integers.
 */
namespace WBP_Home.Class
{
    public class MemoryIndex
    {
        public int Mode { get; set; }

        public int TotalMemoryIndex { get; set; }

        public int CurrentMemoryIndex { get; set; }
    }
}

// Stand-in for the maker's Peru library: SystemInformation, monitor facts.
using System.Drawing;

namespace Peru
{
    public static class SystemInformation
    {
        public static double GetMonitorDPI(int monitor)
        {
            return 96;
        }

        public class MonitorInformation
        {
            public MonitorInformation(Rectangle virtualBounds)
            {
                VirtualBounds = virtualBounds;
            }

            public Rectangle VirtualBounds { get; }
        }
    }
}

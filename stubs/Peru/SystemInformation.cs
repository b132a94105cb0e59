// Stand-in for the maker's Peru library: SystemInformation, monitor facts.
using System;
using System.Drawing;

namespace Peru
{
    public static class SystemInformation
    {
        /// <summary>
        /// The screen's DPI as the system gives it to programs that are not aware of each monitor's own: that of the
        /// primary monitor, monitor 0, the one the program asks for.
        /// </summary>
        public static double GetMonitorDPI(int monitor)
        {
            using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
            {
                return screen.DpiX;
            }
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

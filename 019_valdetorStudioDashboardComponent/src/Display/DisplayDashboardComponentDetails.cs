/*
 * Holds one registry entry: the default grid footprint, the component and options types, and a
 * starting options object.
 */
namespace valdetor.Studio.DashboardComponents.Display
{
    using System;

    public class DisplayDashboardComponentDetails
    {
        public int DefaultSizeX { get; set; }
        public int DefaultSizeY { get; set; }

        public Type ComponentType { get; set; }

        public Type ComponentOptionsType { get; set; }

        public object DefaultOptions { get; set; }
    }
}

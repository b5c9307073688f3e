using Avalonia.Controls;

namespace DorsaTia.App.Services
{
    /// <summary>
    /// One remembered window geometry, keyed by window type, persistence name and monitor layout.
    /// </summary>
    public sealed class WindowPositionEntry
    {
        public string TypeName { get; set; } = string.Empty;
        public string PersistanceName { get; set; } = string.Empty;
        public string Displays { get; set; } = string.Empty;
        public int X { get; set; }
        public int Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public WindowState WindowState { get; set; }
    }
}

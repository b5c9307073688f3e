namespace DorsaTia.Core.Gpx
{
    /// <summary>
    /// Farben der GPX-Darstellung als ARGB-Werte.
    /// </summary>
    public enum GpxColor : uint
    {
        /// <summary>
        /// Laid out as 0xAARRGGBB. The uint base is needed because alpha 0xFF puts values above
        /// int.MaxValue.
        /// </summary>
        Black = 0xFF000000,       /// argb: (255, 0, 0, 0)
        DarkRed = 0xFF8B0000,     /// argb: (255, 139, 0, 0)
        DarkGreen = 0xFF008B00,   /// argb: (255, 0, 139, 0)
        DarkYellow = 0xFF8B8B00,  /// argb: (255, 139, 139, 0)
        DarkBlue = 0xFF00008B,    /// argb: (255, 0, 0, 139)
        DarkMagenta = 0xFF8B008B, /// argb: (255, 139, 0, 139)
        DarkCyan = 0xFF008B8B,    /// argb: (255, 0, 139, 139)
        LightGray = 0xFFD3D3D3,   /// argb: (255, 211, 211, 211)
        DarkGray = 0xFFA9A9A9,    /// argb: (255, 169, 169, 169)
        Red = 0xFFFF0000,         /// argb: (255, 255, 0, 0)
        Green = 0xFF00B000,       /// argb: (255, 0, 176, 0)
        Yellow = 0xFFFFFF00,      /// argb: (255, 255, 255, 0)
        Blue = 0xFF0000FF,        /// argb: (255, 0, 0, 255)
        Magenta = 0xFFFF00FF,     /// argb: (255, 255, 0, 255)
        Cyan = 0xFF00FFFF,        /// argb: (255, 0, 255, 255)
        White = 0xFFFFFFFF,       /// argb: (255, 255, 255, 255)
        /// <summary>
        /// Alpha 0 makes this invisible although the colour bytes are white.
        /// </summary>
        Transparent = 0x00FFFFFF, /// No Color
    }
}

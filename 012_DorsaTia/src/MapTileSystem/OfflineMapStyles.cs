/*
 * Loads the map style JSON text for the light, dark and curvy modes from the
 * Assets/MapModeDefaults folder under the application base directory, and keeps each text in a
 * static field after its first successful read. All three loaders share one lock, so concurrent
 * first calls read a file only once.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DorsaTia.MapTileSystem
{
    public static class OfflineMapStyles
    {
        public const string StyleVersion = "v15";

        private const string LightStyleFile = "ProtomapsOfflineLight.json";
        private const string DarkStyleFile = "ProtomapsOfflineDark.json";

        public static string LoadLightStyle()
        {
            lock (gate)
            {
                // A missing or unreadable file yields null, which is not stored, so each later
                // call tries the file again.
                return lightStyle ?? (lightStyle = LoadStyle(LightStyleFile));
            }
        }

        private const string CurvyStyleFile = "CurvyOverlay.json";

        public static string LoadCurvyStyle()
        {
            lock (gate)
            {
                return curvyStyle ?? (curvyStyle = LoadStyle(CurvyStyleFile));
            }
        }

        public static string LoadDarkStyle()
        {
            lock (gate)
            {
                return darkStyle ?? (darkStyle = LoadStyle(DarkStyleFile));
            }
        }
        private static string lightStyle;
        private static string darkStyle;
        private static string curvyStyle;

        /// <summary>
        /// Returns the file text, or null after tracing when the file is absent or reading throws.
        /// </summary>
        private static string LoadStyle(string fileName)
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "MapModeDefaults", fileName);
                if (File.Exists(path))
                {
                    return File.ReadAllText(path);
                }

                Trace.WriteLine("OfflineMapStyles: Kartenstil nicht gefunden: " + path, "Error");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapStyles.LoadStyle failed: {ex}", "Error");
            }
            return null;
        }

        private static readonly object gate = new object();
    }
}

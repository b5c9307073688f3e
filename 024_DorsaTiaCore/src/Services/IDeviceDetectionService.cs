using DorsaTia.Core.Models;
using System.Collections.Generic;

namespace DorsaTia.Core.Services
{
    /// <summary>
    /// Plattformunabhängige Erkennung angeschlossener GPS-Geräte.
    /// </summary>
    public interface IDeviceDetectionService
    {
        /// <summary>
        /// Garmin-, TomTom- und Drive-Geräte auf dem System erkennen.
        /// Gibt eine leere Liste zurück, wenn keine Geräte gefunden werden.
        /// </summary>
        IReadOnlyList<DetectedDevice> DetectConnectedDevices();
    }
}

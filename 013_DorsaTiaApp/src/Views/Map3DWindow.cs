using Avalonia.Controls;
using DorsaTia.App.Services;
namespace DorsaTia.App.Views;

/// <summary>Startansicht der 3D-Karte.</summary>
public partial class Map3DWindow
{
    /// <summary>Mittelpunkt und Zoom der Hauptkarte festhalten, von denen die Kamera beim Laden ausgeht.</summary>
    public void SetzeStart(double breite, double laenge, double hauptkartenZoom)
    {
        // Stores the start position only; the camera reads these values once during
        // initialisation, so calls after the page has loaded do not move it.
        _startBreite = breite;
        _startLaenge = laenge;
        _startZoom = hauptkartenZoom;
    }
}

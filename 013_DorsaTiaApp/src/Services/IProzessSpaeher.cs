using System;
using System.Collections.Generic;

namespace DorsaTia.App.Services;

/// <summary>
/// Sucht, holt nach vorn und beendet Prozesse für die Einzelinstanz-Prüfung.
/// </summary>
public interface IProzessSpaeher
{
    ProzessAngabe Eigener();

    IReadOnlyList<ProzessAngabe> Suche(string prozessName);

    bool HoleNachVorn(int prozessId);

    bool Beende(int prozessId, TimeSpan wartezeit);

    /// <summary>
    /// This default returns null, so an implementation that does not override it never gets a
    /// process excluded as CalleLin.
    /// </summary>
    public string? Produktname(int prozessId) => null;
}

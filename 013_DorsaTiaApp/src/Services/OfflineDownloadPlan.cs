using System;

namespace DorsaTia.App.Services;

/// <summary>
/// Zustand eines Teils eines Offline-Downloads: vorhanden, installiert und veraltet.
/// </summary>
public readonly record struct OfflinePartState(bool Exists, bool Installed, bool Outdated);

/// <summary>
/// Entscheidet, welche Teile eines Offline-Downloads geladen werden sollen.
/// </summary>
public static class OfflineDownloadPlan
{
    /// <summary>Soll dieses Teil geladen werden? Nicht vorhandene Teile nie; installierte Teile nur, wenn sie veraltet sind (<see cref="OfflineDownloadScope.OutdatedAndMissing"/>) oder bei <see cref="OfflineDownloadScope.Everything"/>.</summary>
    public static bool ShouldLoad(OfflineDownloadScope scope, OfflinePartState part)
    {
        // Parts that are absent on the server are never loaded, whatever the scope.
        if (!part.Exists)
            return false;

        return scope switch
        {
            OfflineDownloadScope.OutdatedAndMissing => !part.Installed || part.Outdated,
            OfflineDownloadScope.Everything => true,
            _ => !part.Installed
        };
    }

    /// <summary>
    /// Baut ein <see cref="OfflinePartState"/>. Ein installiertes Teil gilt als veraltet, wenn sein
    /// Erstellungszeitpunkt nach dem Installationszeitpunkt liegt; der Installationszeitpunkt wird nur bei Bedarf gelesen.
    /// </summary>
    public static OfflinePartState Part(bool exists, bool installed, DateTime? builtAtUtc, Func<DateTime?> installedAtUtc, DateTime nowUtc)
    {
        if (!exists)
            return default;

        var outdated = false;
        // installedAtUtc is called only for installed parts with a known build time, so the
        // install timestamp is read only when it is needed.
        if (installed && builtAtUtc is not null)
        {
            try
            {
                outdated = IsNewerThanInstalled(builtAtUtc, installedAtUtc(), nowUtc);
            }
            catch
            {
                // Installationszeitpunkt nicht lesbar => nicht als veraltet werten
                outdated = false;
            }
        }
        return new OfflinePartState(true, installed, outdated);
    }

    /// <summary>True, wenn der veroeffentlichte Stand neuer als der installierte ist; Zeitstempel in der Zukunft zaehlen nicht.</summary>
    public static bool IsNewerThanInstalled(DateTime? builtAtUtc, DateTime? installedAtUtc, DateTime nowUtc)
    {
        if (builtAtUtc is null || installedAtUtc is null)
            return false;
        // A build time later than nowUtc would otherwise mark a part as outdated after every
        // installation and trigger repeated downloads.
        if (builtAtUtc.Value > nowUtc) // ungueltiger Zeitstempel in der Zukunft
            return false;
        return builtAtUtc.Value > installedAtUtc.Value;
    }
}

using System;
using System.Diagnostics;
using System.Globalization;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.Platform;

/// <summary>
/// Ermittelt die Sprache und Region des Systems. Auf dem Mac wird zuerst AppleLocale aus den
/// Systemeinstellungen gelesen; sonst gilt die aktuelle Kultur, zuletzt die installierte
/// UI-Kultur.
/// </summary>
public static class SystemLocale
{
    public static CultureInfo Ermitteln()
    {
        if (OperatingSystem.IsMacOS())
        {
            CultureInfo? apple = AppleKultur();
            if (apple != null)
                return apple;
        }
        CultureInfo sys = CultureInfo.CurrentCulture;
        // An empty name means the invariant culture, which carries no region, so the installed UI
        // culture is tried next.
        if (!string.IsNullOrEmpty(sys.Name))
            return sys;
        return CultureInfo.InstalledUICulture;
    }

    /// <summary>Liest AppleLocale (z.B. "de_DE") über "defaults" und bildet daraus eine
    /// .NET-Kultur; null, wenn das nicht gelingt.</summary>
    static CultureInfo? AppleKultur()
    {
        try
        {
            var psi = new ProcessStartInfo("/usr/bin/defaults", "read -g AppleLocale")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            using var p = Process.Start(psi);
            if (p == null)
                return null;
            // Output is read to the end before waiting, so a full pipe cannot block the process.
            string ausgabe = p.StandardOutput.ReadToEnd();
            // After 2000 ms without exit, the lookup is abandoned and the .NET culture is used.
            if (!p.WaitForExit(2000))
                return null;
            string? kultur = RegionalVorgaben.AppleLocaleAlsKulturname(ausgabe);
            return kultur == null ? null : CultureInfo.GetCultureInfo(kultur);
        }
        catch (Exception)
        {
            // Any failure, including an unknown culture name, falls back to the non-Apple lookup.
            return null;
        }
    }
}

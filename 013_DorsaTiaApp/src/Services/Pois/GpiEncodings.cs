using System.Text;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Registriert einmalig den CodePages-Provider, damit GPI-Texte in Codepage-Kodierungen gelesen werden
/// koennen - "CodePages" ist auf .NET Core nicht standardmaessig registriert.
/// </summary>
public static class GpiEncodings
{
    private static bool _registered;

    public static void Ensure()
    {
        // This flag is not synchronised; concurrent first calls may both register the provider.
        if (_registered) return;
        // The flag is set before the attempt, so a failed registration is never retried.
        _registered = true;
        try { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }
        catch (Exception ex) { DebugLog.Write("GpiEncodings.Ensure failed: " + ex.Message); }
    }
}

/*
 * Holds two const strings, a support mail address and a default portal address; because they are
 * const, callers compile them in.
 */
namespace DorsaTia.Core.Support;

/// <summary>
/// Festgelegte Vorgabewerte.
/// </summary>
public static class SupportRequestDefaults
{
    public const string SupportMailAddress = "support@routeportal.example";

    public const string DefaultPortal = "https://portal.routeportal.example/";
}

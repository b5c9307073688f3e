namespace DorsaTia.App.Helpers;

/// <summary>
/// Ob ein eingebetteter Browser (NativeWebView) Seiten darstellen kann. Dieser Build bettet keine
/// Web-Engine ein (NativeWebView ist ein Platzhalter, siehe stubs/Avalonia.Controls.WebView): die
/// Aufrufer öffnen Adressen dann im Standardbrowser oder zeigen ihren Hinweis.
/// </summary>
public static class WebViewAvailability
{
    public static bool IsAvailable => false;
}

// Stand-in for the Bing Maps WPF control (Microsoft.Maps.MapControl.WPF), which is not served on NuGet.
// Compile-only plain overlay controls: the logo and the copyright line the map shows.

using System.Windows.Controls;

namespace Microsoft.Maps.MapControl.WPF.Overlays
{
    public class Logo : ContentControl
    {
    }

    public class Copyright : Control
    {
    }
}

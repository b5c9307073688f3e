/*
 * Legend entry that pairs a name, localized through resources when possible, with a brush.
 */
using System.Windows.Media;
using DorsaTia.Controls.Properties;

public class SurfaceLegendItem
{
    public string Name { get; set; }

    public string NameLocalized =>
        Resources.ResourceManager.GetString($"SurfaceEnum_{Name}") ?? Name;

    public Brush Color { get; set; }
}

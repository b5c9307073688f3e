namespace DorsaTia.App.Controls;

/// <summary>
/// Mode of the drawing tool.
/// </summary>
public enum Zeichenmodus
{
    /// <summary>
    /// Zeichnen has value zero, so it is the default mode.
    /// </summary>
    Zeichnen,
    StrichRadierer,
    PunktRadierer,
}

using Avalonia.Media;
using DorsaTia.App.Helpers;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// Ergebnis der Font-Awesome-Icon-Auswahl: gewaehltes Symbol samt Vordergrundfarbe.
/// </summary>
public sealed record FontAwesomeAuswahl(FontAwesomeSymbol Symbol, IBrush Foreground);

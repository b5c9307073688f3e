using Avalonia.Media.Imaging;

namespace DorsaTia.App.Views;

/// <summary>Ein Eintrag der Auswahllisten im ALLANEX-Dialog: gespeicherter Wert und Anzeigetext.</summary>
public sealed record AllanexChoice(int Key, string Text)
{
    public override string ToString() => Text;
}

/// <summary>Ein POI-Typ der Datenbank in der ALLANEX-Typenliste, mit seinem Symbol.</summary>
public sealed record AllanexPoiTypeItem(string Name, Bitmap? Bitmap)
{
    public override string ToString() => Name;
}

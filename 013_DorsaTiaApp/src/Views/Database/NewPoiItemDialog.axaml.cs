using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Dialog, das den Namen (und optional das Thumbnail) einer neuen Datenbank-
/// Auflistung abfragt. Parametrisiert per Titel, damit das selbe Fenster fuer
/// POIs und weitere Typen wiederverwendet werden kann.
/// </summary>
public partial class NewPoiItemDialog : Window, INotifyPropertyChanged
{
    // Bereits vergebene Namen. Nicht für XAML-Bindings nutzbar, da kein Property.
    private readonly HashSet<string> _existing;
    private string _thumbnailName;

    public event PropertyChangedEventHandler PropertyChanged;

    public NewPoiItemDialog() : this(string.Empty, Array.Empty<string>())
    {
    }

    /// <param name="title">Frei waehlbarer Dialogtitel (z. B. <code>"Neuer POI"</code>).</param>
    /// <param name="existingNames">Bereits vergebene Namen derselben Datenbank --
    /// Klein-/Grossschreibung wird ignoriert, Leerzeichen am Rand zaehlen nicht.
    /// OK bleibt wirkungslos, bis ein brauchbarer Name vorliegt.</param>
    public NewPoiItemDialog(string title, IReadOnlyList<string> existingNames)
    {
        DialogTitle = title;
        // Names are trimmed and compared case-insensitively under the current culture, so "Cafe "
        // and "cafe" count as the same name.
        _existing = PoiLookupNameRule.Vergleichsmenge(existingNames);
        InitializeComponent();
        DataContext = this;
        // Focus and selection are set on Opened rather than in the constructor, because the text
        // box can only take focus once the window is shown.
        Opened += (_, _) =>
        {
            // Cursor ins Namensfeld & komplette Markierung, damit die erste
            // Tastatureingabe ersetzt statt anhaengt.
            NameBox.Focus();
            NameBox.SelectAll();
        };
    }

    /// <summary>Frei waehlbarer Dialogtitel, durchgereicht bei der Konstruktion.</summary>
    public string DialogTitle { get; }

    private string _itemName = string.Empty;
    public string ItemName
    {
        get => _itemName;
        set
        {
            _itemName = value;
            Notify();
            // IsNameAcceptable and NameBorderBrush are derived from the name, so every change must
            // also notify both of them or the red border and OK state go stale.
            Notify(nameof(IsNameAcceptable));
            Notify(nameof(NameBorderBrush));
        }
    }

    public string ThumbnailName
    {
        get => _thumbnailName;
        set
        {
            _thumbnailName = value;
            Notify();
            // IconPath is derived from ThumbnailName and must be refreshed with it.
            Notify(nameof(IconPath));
        }
    }

    public string IconPath => PoiIcons.ResolveIconPath(ThumbnailName);

    /// <summary>
    /// Aktueller Name ist brauchbar: nach dem Trimmen nicht leer und noch
    /// nicht vergeben.
    /// </summary>
    public bool IsNameAcceptable => PoiLookupNameRule.IstBrauchbar(ItemName, _existing);

    // Rahmenfarbe des Namensfelds: grau bei brauchbarem Namen, rot sonst.
    private static readonly IBrush RahmenNormal = Brush.Parse("#606060");
    private static readonly IBrush RahmenFehler = Brush.Parse("#C04040");

    /// <inheritdoc cref="IsNameAcceptable"/>
    public IBrush NameBorderBrush => IsNameAcceptable ? RahmenNormal : RahmenFehler;

    private async void OnSelectIconClick(object sender, RoutedEventArgs e)
    {
        var name = await DatabaseDialogs.ShowIconSelectorAsync(this);
        // An empty or null result means the selector was dismissed, so the current icon is kept.
        if (!string.IsNullOrEmpty(name)) ThumbnailName = name;
    }

    private void OnClearIconClick(object sender, RoutedEventArgs e)
        => ThumbnailName = null;

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        // OK is a no-op while the name is empty or taken; the dialog stays open.
        if (!IsNameAcceptable) return;
        // The result is a tuple of the trimmed name and the icon name, which may be null; cancel
        // returns null instead.
        Close((ItemName.Trim(), ThumbnailName));
    }

    private void OnCancelClick(object sender, RoutedEventArgs e) => Close(null);

    private void Notify([CallerMemberName] string name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

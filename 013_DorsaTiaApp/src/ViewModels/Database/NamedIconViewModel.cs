using System.IO;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.Core;
using DorsaTia.Data;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// Ein POI-Icon mit editierbarem Namen.
/// </summary>
public class NamedIconViewModel : ViewModelBase
{
  private string _name;

  /// <param name="name">Aktueller Dateiname des Icons, z.B. "tourismusAttractionCross.svg".</param>
  public NamedIconViewModel(string name)
  {
    OriginalName = name;
    _name = PoiIcons.Anzeigename(name);
  }

  public string OriginalName { get; private set; }

  /// <summary>
  /// Anzeigename des Icons. Beim Ändern wird die Datei umbenannt.
  /// </summary>
  public string Name
  {
    get => _name;
    set
    {
      if (!SetProperty(ref _name, value))
      {
        return;
      }

      Rename();
    }
  }

  public string Path => PoiIcons.ResolveIconPath(OriginalName);

  // Wird aufgerufen, falls die Datei nicht umbenannt werden kann (z.B. weil
  // das Ziel schon existiert); erhaelt die Fehlermeldung.
  public System.Action<string> RenameFailed { get; set; }

  // Erhaelt den alten Dateipfad, damit ein zwischengespeichertes Bild neu geladen wird
  public System.Action<string> InvalidateImageCache { get; set; }

  private void Rename()
  {
    var name = _name;
    var anzeige = PoiIcons.Anzeigename(OriginalName);
    // Empty input, or a name equal to the current file or display name, is not a rename; the field
    // is reset to the current display name.
    if (string.IsNullOrWhiteSpace(name) || name == OriginalName || name == anzeige)
    {
      if (name != anzeige)
      {
        SetProperty(ref _name, anzeige);
      }
      return;
    }

    var quelle = System.IO.Path.Combine(TdPaths.PoiIconsFolder, OriginalName);
    var ziel = System.IO.Path.Combine(TdPaths.PoiIconsFolder, name);

    try
    {
      // Checked before moving so an existing icon is never overwritten; the thrown message reaches
      // RenameFailed.
      if (File.Exists(ziel))
      {
        // Überschreiben einer vorhandenen Datei wird verweigert
        throw new IOException(CoreLocalization.TrOr("Suite_AlreadyExists", "'{0}' gibt es bereits.", name));
      }

      // nur verschieben, falls die Datei unter dem alten Namen existiert
      if (File.Exists(quelle))
      {
        // A missing source file is not an error; the new name is still adopted.
        File.Move(quelle, ziel);
      }

      // unter dem alten Namen gecacht: nicht mehr für die Anzeige geeignet
      InvalidateImageCache?.Invoke(quelle);

      // neuen Namen erst nach erfolgreicher Umbenennung übernehmen
      OriginalName = name;
      // The field shows the display form of the new file name, not the raw input.
      SetProperty(ref _name, PoiIcons.Anzeigename(name));
      // Path derives from OriginalName, so it must be refreshed after the rename.
      OnPropertyChanged(nameof(Path));
    }
    catch (System.Exception ex)
    {
      // OriginalName is still the old name here, because it is only changed after a successful
      // move.
      DebugLog.Write($"NamedIconViewModel.Rename('{OriginalName}' → '{name}') failed: {ex.Message}");
      // Textfeld auf den letzten gültigen Namen zurücksetzen
      SetProperty(ref _name, anzeige);
      // Nutzer über den Fehler informieren
      RenameFailed?.Invoke(ex.Message);
    }
  }
}

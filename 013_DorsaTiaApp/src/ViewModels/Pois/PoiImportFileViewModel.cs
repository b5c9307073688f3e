using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels.Pois
{
  /// <summary>
  /// Eine zu importierende POI-Datei.
  /// </summary>
  public partial class PoiImportFileViewModel : ViewModelBase
  {
    public PoiImportFileViewModel(string pathname)
    {
      Pathname = pathname;
      // GetDirectoryName yields null for a root path or a bare name without directory; the empty
      // string keeps DirectoryName non-null for binding.
      DirectoryName = Path.GetDirectoryName(pathname) ?? string.Empty;
      // Looked up once at construction, so an image added later is not found; HasThumbnail still
      // checks existence on every read.
      Thumbnail = SucheBegleitbild(pathname);
    }

    public string Pathname { get; }

    public string Filename => Path.GetFileName(Pathname);

    /// <summary>
    /// Dateiname ohne Erweiterung.
    /// </summary>
    public string NameWithoutExtension => Path.GetFileNameWithoutExtension(Pathname);

    public string DirectoryName { get; }

    /// <summary>
    /// Pfad der Begleitbilddatei neben der POI-Datei (<c>[Dateiname].(bmp/png/jpg/jpeg)</c>),
    /// sofern vorhanden.
    /// </summary>
    public string Thumbnail { get; }

    /// <summary>
    /// Ob eine Vorschau/Begleitbilddatei <see cref="Thumbnail"/> vorhanden ist.
    /// </summary>
    public bool HasThumbnail => !string.IsNullOrEmpty(Thumbnail) && File.Exists(Thumbnail);

    /// <summary>
    /// Sucht neben der POI-Datei ein Bild gleichen Namens (.bmp, .png, .jpg, .jpeg).
    /// </summary>
    private static string SucheBegleitbild(string pathname)
    {
      var verzeichnis = Path.GetDirectoryName(pathname);
      // A bare file name has no directory, so no companion image is searched and Thumbnail stays
      // null.
      if (string.IsNullOrEmpty(verzeichnis))
      {
        return null;
      }
      var name = Path.GetFileNameWithoutExtension(pathname);
      // Order sets priority: if both "a.png" and "a.jpg" exist, the .png wins, and .bmp beats all.
      foreach (var endung in new[] { ".bmp", ".png", ".jpg", ".jpeg" })
      {
        var kandidat = Path.Combine(verzeichnis, name + endung);
        if (File.Exists(kandidat))
        {
          return kandidat;
        }
      }
      return null;
    }

    /// <summary>
    /// Ob diese Datei aktuell ausgewählt ist.
    /// </summary>
    [ObservableProperty]
    private bool _isCurrent;

    /// <summary>
    /// Anzahl der importierten POIs; 0 = nicht importiert.
    /// </summary>
    [ObservableProperty]
    private int _importedCount;
  }

}

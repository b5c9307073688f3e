using System.IO;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Ein Tutorial-Video der Hilfe->JumpStart-Tabelle.
/// </summary>
public sealed partial class JumpStartVideoViewModel : ObservableObject
{
    public JumpStartVideoViewModel(TutorialFile file)
    {
        FileName = file.FileName;
        Title = JumpStartTutorials.GetTitle(file.FileName);
        SizeText = JumpStartTutorials.FormatSize(file.SizeBytes);
        // Resolution is the empty string when none is known, so bindings never receive null.
        Resolution = JumpStartTutorials.GetResolution(file.FileName) ?? string.Empty;
        Flag = JumpStartTutorials.GetFlag(file.FileName);
        // The path is fixed at construction; whether the file exists is checked on each read.
        LocalPath = Path.Combine(JumpStartTutorials.LocalFolder, file.FileName);
    }

    /// <summary>
    /// Der Dateiname des Videos.
    /// </summary>
    public string FileName { get; }

    /// <summary>
    /// Der anzuzeigende Titel.
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Die Groesse der Datei.
    /// </summary>
    public string SizeText { get; }

    /// <summary>
    /// Die Aufloesung des Videos.
    /// </summary>
    public string Resolution { get; }

    /// <summary>
    /// Die Landesfahne des Videos.
    /// </summary>
    public Avalonia.Media.Imaging.Bitmap Flag { get; }

    /// <summary>
    /// Der lokale Ablageort der Datei.
    /// </summary>
    public string LocalPath { get; }

    /// <summary>
    /// Ob die Datei schon heruntergeladen ist.
    /// </summary>
    public bool ExistsLocally => File.Exists(LocalPath);

    /// <summary>
    /// Ob die Datei noch geladen werden muss.
    /// </summary>
    public bool NotExistsLocally => !ExistsLocally;

    /// <summary>
    /// Meldet die lokalen Zustände neu, nachdem sich die lokale Datei geändert hat.
    /// </summary>
    public void RefreshLocalState()
    {
        // File.Exists is not observed, so after a download or delete this must be called or the
        // view keeps its old state.
        OnPropertyChanged(nameof(ExistsLocally));
        OnPropertyChanged(nameof(NotExistsLocally));
    }

    /// <summary>
    /// Zeigt an, ob das Video gerade jetzt heruntergeladen wird.
    /// </summary>
    [ObservableProperty]
    private bool _isDownloading;
}

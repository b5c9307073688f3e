using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Dialog-ViewModel: listet die Tutorial-Videos des Online-Speichers und lädt die lokalen
/// Kopien herunter, spielt sie ab oder löscht sie.
/// </summary>
public sealed partial class JumpStartDownloadViewModel : ObservableObject
{
    /// <summary>
    /// Die CloseAction vom Dialogfenster; vom Fenster gesetzt, damit das ViewModel es schließen kann.
    /// </summary>
    public Action? CloseAction { get; set; }

    /// <summary>Die Videos des Online-Speichers.</summary>
    public ObservableCollection<JumpStartVideoViewModel> Videos { get; } = new();

    public bool HasVideos => Videos.Count > 0;

    public bool HasNoVideos => Videos.Count == 0;

    [ObservableProperty]
    private JumpStartVideoViewModel? _selectedVideo;

    /// <summary>Wird gerade die Liste geladen.</summary>
    [ObservableProperty]
    private bool _isLoading;

    /// <summary>Das zum Ansehen gewählte Video; null, solange keines gewählt wurde.</summary>
    public JumpStartVideoViewModel? VideoToWatch { get; private set; }

    /// <summary>
    /// Die schon heruntergeladenen Videos als Einträge der JumpStart-Tabelle.
    /// </summary>
    public static IReadOnlyList<JumpStartVideoViewModel> LocalTutorials()
        => JumpStartTutorials.LocalFiles().Select(f => new JumpStartVideoViewModel(f)).ToList();

    /// <summary>Liest die Videoliste des Online-Speichers, nach Namen sortiert.</summary>
    public async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            IReadOnlyList<TutorialFile> files = await JumpStartTutorials.OnlineFilesAsync();
            Videos.Clear();
            foreach (TutorialFile file in files)
                Videos.Add(new JumpStartVideoViewModel(file));
        }
        catch (Exception ex)
        {
            DebugLog.Write("JumpStartDownloadViewModel.LoadAsync failed: " + ex);
        }
        finally
        {
            IsLoading = false;
            OnPropertyChanged(nameof(HasVideos));
            OnPropertyChanged(nameof(HasNoVideos));
        }
    }

    /// <summary>Lädt das Video in den lokalen Ordner, falls es dort noch fehlt.</summary>
    [RelayCommand]
    private async Task Download(JumpStartVideoViewModel? video)
    {
        if (video is null || video.ExistsLocally || video.IsDownloading)
            return;
        video.IsDownloading = true;
        try
        {
            await JumpStartTutorials.DownloadAsync(video.FileName);
        }
        finally
        {
            video.IsDownloading = false;
            video.RefreshLocalState();
        }
    }

    /// <summary>Nur eine lokale Kopie kann angesehen werden; der Dialog schließt sich dafür.</summary>
    [RelayCommand]
    private void Watch(JumpStartVideoViewModel? video)
    {
        if (video is null || !video.ExistsLocally)
            return;
        VideoToWatch = video;
        CloseAction?.Invoke();
    }

    /// <summary>Entfernt nur die lokale Kopie; das Video kann erneut geladen werden.</summary>
    [RelayCommand]
    private void Delete(JumpStartVideoViewModel? video)
    {
        if (video is null || !video.ExistsLocally)
            return;
        try
        {
            File.Delete(video.LocalPath);
        }
        catch (Exception ex)
        {
            DebugLog.Write("JumpStartDownloadViewModel.Delete failed: " + ex);
        }
        video.RefreshLocalState();
    }
}

/*
 * Wires a VideoOptionsViewModel's delegate properties to window-level services once it arrives as
 * DataContext, so the view model can close the window, pick images, ask, inform, show the premium
 * notice and open files or URLs without knowing about windows or the operating system. Both
 * pickers differ only in title and log text: each returns the local paths of the chosen files and
 * turns any exception into a logged empty list. Title-bar close, help and PRO-badge clicks are
 * passed back to view model commands or delegates, so the view model stays in charge of
 * cancelling.
 */
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Platform;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Video;
using DorsaTia.App.ViewModels.Video;
using DorsaTia.App.Views;

namespace DorsaTia.App.Views.Video;

public partial class VideoOptionsWindow : DockableWindow
{
    public override string PersistanceName => "VideoOptionsView";

    public VideoOptionsWindow()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        // The base call runs first, so base handling still happens when the new DataContext is not
        // a VideoOptionsViewModel.
        base.OnDataContextChanged(e);

        // With a null or foreign DataContext nothing is wired; delegates assigned to an earlier
        // view model stay on that object.
        if (DataContext is not VideoOptionsViewModel vm)
        {
            return;
        }

        vm.CloseAction = () => Close();
        vm.FotosWaehlenAsync = FotosWaehlenAsync;

        // ===============================================================
        // Bildoptionen "rechts einblenden" (Street View): ein Dialog fuer die Bilder,
        // eine Rueckfrage, eine Meldung und ein Hinweis fuer Gratisnutzer.
        // Alles reine Fenster-Sachen, daher liegt es hier - das ViewModel kennt
        // nur Funktionen, keine Fenster.
        // ===============================================================
        VerbindeBilder(vm);

        // Der Player oeffnet sich ueber die Plattform-Schicht. Das gehoert nicht ins
        // ViewModel - es kennt keine Betriebssystem-Befehle.
        DesktopPlatformService plattform = new();
        // Failures to start the player are only logged and swallowed, so the view model never
        // receives an exception from this delegate.
        vm.DateiOeffnen = pfad =>
        {
            try
            {
                plattform.OpenFile(pfad);
            }
            catch (Exception ex)
            {
                DebugLog.Write("[Video] Player liess sich nicht starten: " + ex.Message);
            }
        };
        // Same pattern as DateiOeffnen: an unreachable URL only produces a log line.
        vm.AdresseOeffnen = url =>
        {
            try
            {
                plattform.OpenUrl(url);
            }
            catch (Exception ex)
            {
                DebugLog.Write("[Video] Onlinehilfe nicht erreichbar: " + ex.Message);
            }
        };
    }

    /// <summary>
    /// Bilderauswahl für das Video. Fehler werden protokolliert, der Aufrufer
    /// erhält dann eine leere Liste.
    /// </summary>
    private async Task<IReadOnlyList<string>> FotosWaehlenAsync()
    {
        try
        {
            IReadOnlyList<IStorageFile> ausgewaehlt = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Instance["Vid_Text_SelectFilesToOpen"],
                AllowMultiple = true,
                FileTypeFilter =
                [
                    new FilePickerFileType(Loc.Instance["Vid_Text_Pictures"])
                    {
                        Patterns = BilderLader.Muster
                    }
                ]
            });

            // TryGetLocalPath yields null for files without a local path; those are dropped, so
            // three picked files with one non-local entry give two paths.
            return ausgewaehlt.Select(d => d.TryGetLocalPath()).Where(p => p is not null).Select(p => p!).ToList();
        }
        catch (Exception ex)
        {
            DebugLog.Write("[Video] Bildauswahl fehlgeschlagen: " + ex.Message);
            // Callers get an empty list on failure and must treat it like picking nothing.
            return [];
        }
    }

    private void OnChromeCloseRequested(object? sender, RoutedEventArgs e)
    {
        // Marking the event handled stops the chrome from closing on its own; with a view model,
        // CancelCommand decides what happens next, otherwise the window closes directly.
        e.Handled = true;
        if (DataContext is VideoOptionsViewModel vm)
        {
            vm.CancelCommand.Execute(null);
        }
        else
        {
            Close();
        }
    }

    private void OnHelpPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        if (DataContext is VideoOptionsViewModel vm)
        {
            vm.ShowOnlineHelpCommand.Execute(null);
        }
    }

    /// <summary>
    /// Schliesst die Dialoge fuer "rechts einblenden" an das ViewModel an: die
    /// Bilderauswahl, die Rueckfrage, die Meldung und der Premium-Hinweis.
    /// Reine Informationsmeldungen laufen ueber den OK-Dialog.
    /// </summary>
    private void VerbindeBilder(VideoOptionsViewModel vm)
    {
        vm.RechteBilderWaehlenAsync = RechteBilderWaehlenAsync;
        // Confirmations carry the Street View title and a warning icon, while plain messages below
        // use the window title and an information icon.
        vm.BestaetigenAsync = text => MessageBox.ConfirmAsync(this, text, Loc.Instance["VidB_Title_StreetView"],
            MessageBoxIcon.Warning);
        vm.MeldenAsync = text => MessageBox.ShowAsync(this, text, Loc.Instance["Vid_Title_VideoOptions"],
            MessageBoxIcon.Information);
        vm.ProHinweisAsync = () => PremiumHinweis.ZeigeAsync(this, Loc.Instance["VidB_Premium_StreetView"]);
    }

    private async Task<IReadOnlyList<string>> RechteBilderWaehlenAsync()
    {
        try
        {
            IReadOnlyList<IStorageFile> ausgewaehlt =
                await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                {
                    Title = Loc.Instance["VidB_Text_SelectImagesWithGps"],
                    AllowMultiple = true,
                    FileTypeFilter =
                    [
                        new FilePickerFileType(Loc.Instance["Vid_Text_Pictures"])
                        {
                            Patterns = BilderLader.Muster
                        }
                    ]
                });

            // Same path filtering as in FotosWaehlenAsync: entries without a local path are left
            // out.
            return ausgewaehlt.Select(d => d.TryGetLocalPath()).Where(p => p is not null).Select(p => p!).ToList();
        }
        catch (Exception ex)
        {
            DebugLog.Write("[Video] Bildauswahl (rechts) fehlgeschlagen: " + ex.Message);
            return [];
        }
    }

    /// <summary>
    /// Professional-Hinweis per Klick auf das PRO-Abzeichen.
    /// </summary>
    private void OnProBadgePressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        e.Handled = true;
        // ProHinweisAsync is only set once VerbindeBilder has run, so the null check covers clicks
        // before a view model is bound.
        if (DataContext is VideoOptionsViewModel vm && vm.ProHinweisAsync is not null)
        {
            // The returned task is discarded, so the click handler neither waits for the notice
            // nor observes its exceptions.
            _ = vm.ProHinweisAsync();
        }
    }
}

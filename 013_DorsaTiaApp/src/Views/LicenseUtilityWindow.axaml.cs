/*
 * Runs a license wizard inside a window. Seven page views are created once, stored by name, and
 * each is given callbacks so it can switch to another page or close the wizard itself. ShowPage
 * swaps the hosted page, calling deactivation on the outgoing page and activation on the incoming
 * one, then refreshes the footer buttons. On construction any interim key on the license manager
 * is discarded. On close, an interim key without a valid license triggers a prompt, and confirming
 * commits the key while keeping the window open.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Views.LicenseUtility;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Views;

public partial class LicenseUtilityWindow : Window
{
    /// <summary>
    /// Filled by RegisterPages. ShowPage ignores a name that is not a key here, so a mistyped
    /// navigation target does nothing.
    /// </summary>
    private readonly Dictionary<string, WizardPageBase> _pages = new();
    /// <summary>
    /// Null only until the constructor's first ShowPage call. After that it always names a key in
    /// _pages.
    /// </summary>
    private string? _currentPageName;

    public LicenseUtilityWindow()
    {
        InitializeComponent(true);
        RegisterPages();

        var manager = Lizenz;
        if (manager != null)
        {
            // Setup-Modus: vorhandenen Startup-Interims-Key NICHT automatisch uebernehmen.
            // Der Anwender startet explizit ueber die Wizard-Seiten.
            manager.InterimsLicenseKey = null;
        }

        ShowPage("Info");
    }

    /// <summary>
    /// Resolved from the service provider on each access. It is null when services are not built or
    /// no manager is registered, so every caller checks for null.
    /// </summary>
    private LicenseManager? Lizenz
    {
        get
        {
            var sp = App.Services;
            return sp == null ? null : sp.GetService<LicenseManager>();
        }
    }

    private void RegisterPages()
    {
        WizardPageBase[] pages =
        [
            new LicenseUtilityInfoView(),
            new LicenseUtilityRegisterView(),
            new LicenseUtilityCheckView(),
            new LicenseUtilityActivateView(),
            new LicenseUtilityCredentialsView(),
            new LicenseUtilityPasswordView(),
            new LicenseUtilityEmailCredentialsView()
        ];
        // Names pair with pages by index, so both arrays must keep the same order and length.
        string[] names = ["Info", "Register", "Check", "Activate", "Credentials", "Password", "EmailCredentials"];
        for (var i = 0; i < pages.Length; i++)
        {
            pages[i].NavigateTo = ShowPage;
            pages[i].CloseWizard = CloseWizard;
            _pages[names[i]] = pages[i];
        }
    }

    private void ShowPage(string name)
    {
        if (!_pages.TryGetValue(name, out var page)) return;
        // Showing the page that is already current skips deactivation, so that page receives a
        // second activation with no deactivation in between.
        if (_currentPageName != null && _currentPageName != name)
        {
            _pages[_currentPageName].OnPageDeactivated();
        }
        _currentPageName = name;
        PageHost.Content = page;
        page.OnPageActivated();
        UpdateFooterEnabled();
    }

    /// <summary>
    /// Im Offline-Modus sind Back/Schliessen gesperrt.
    /// </summary>
    private void UpdateFooterEnabled()
    {
        var busy = App.Services?.GetService<ViewModels.MainWindowViewModel>()?.Map.IsOfflineModeActive == true;
        // Back is disabled on Info because Info is the fallback target and has nothing before it.
        BackButton.IsEnabled = !busy && _currentPageName != "Info";
        CloseButton.IsEnabled = !busy;
    }

    private void OnBackClick(object? sender, RoutedEventArgs e)
    {
        if (_currentPageName == null) return;
        var current = _pages[_currentPageName];
        // A page that reports no previous page returns to Info.
        var target = current.PreviousPageName ?? "Info";
        ShowPage(target);
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        CloseWizard();
    }

    /// <summary>
    /// Both the Close button and each page's CloseWizard callback end up here.
    /// </summary>
    private async void CloseWizard()
    {
        if (_currentPageName != null)
        {
            _pages[_currentPageName].OnPageDeactivated();
        }

        // Setup-Modus: Interims-Key vorhanden, aber noch keine gueltige Lizenz -
        // der Anwender wird gefragt, ob die Lizenz aktiviert werden soll.
        var manager = Lizenz;
        // If there is no manager, no interim key, or a license is already valid, the prompt is
        // skipped and the window closes at once.
        if (manager != null
            && manager.HasInterimsLicenseKey
            && !manager.HasValidLicense)
        {
            var confirmed = await MessageBox.ConfirmAsync(
                this,
                Loc.Instance["Licc_ActivateLicenseOnComputer"],
                Loc.Instance["Licc_QuestionTitle"],
                MessageBoxIcon.Question);
            if (confirmed)
            {
                manager.CommitInterimsLicense();
                UpdateFooterEnabled();
                return; // Fenster bleibt offen, User kann nachsteuern.
            }
        }

        Close();
    }

    private void OnSupportClick(object? sender, RoutedEventArgs e)
    {
        OpenUrl("https://www.vendor-site.example/#kontakt");
    }

    private void OnHelpClick(object? sender, RoutedEventArgs e)
    {
        Helpers.Hilfe.Oeffne("https://www.vendor-site.example/license-utility");
    }

    private static void OpenUrl(string url)
    {
        try
        {
            // UseShellExecute passes the address to the operating system's default handler. Any
            // failure is only written to the trace output, and the user sees nothing.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"OpenUrl failed: {ex.Message}");
        }
    }
}

/*
 * Shows the licence agreement as a modal dialog over an owner window, backed by a view model that
 * receives the settings service. OK only closes the dialog; declining asks for confirmation first
 * and then ends the application with exit code -1.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

public partial class EulaWindow : Window
{
    private readonly EulaViewModel _vm;

    public EulaWindow() : this(new EulaViewModel(null))
    {
    }

    public EulaWindow(EulaViewModel vm)
    {
        _vm = vm;
        DataContext = vm;

        InitializeComponent();
    }

    public static async Task ShowAsync(Window owner, ISettingsService settings, bool onlyIfRequested = false)
    {
        // With onlyIfRequested set, the dialog is skipped when the DisplayEulaView setting is
        // false; a missing setting counts as true.
        if (onlyIfRequested && !settings.Get("DisplayEulaView", true))
        {
            return;
        }

        var vm = new EulaViewModel(settings)
        {
            IsDeclineVisible = onlyIfRequested
        };

        await new EulaWindow(vm).ShowDialog(owner);
    }

    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private async void OnDeclineClick(object? sender, RoutedEventArgs e)
    {
        var confirmed = await Helpers.MessageBox.ConfirmAsync(this,
            Loc.Instance["St_ExitApplicationQuestion"],
            Loc.Instance["St_ExitApplication"],
            Helpers.MessageBoxIcon.Warning);

        if (!confirmed) return;
        
        Close();

        // Under the classic desktop lifetime the app shuts down through Avalonia; otherwise the
        // process exits directly, both with -1.
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.Shutdown(-1); // Fehler Code -1 zeigt die Ablehnung der Lizenzvereinbarung an
        }
        else
        {
            Environment.Exit(-1);
        }
    }
}

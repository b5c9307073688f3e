using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Services;
namespace DorsaTia.App.Views;

/// <summary>Modal mini browser for one Start page tile. Remembers clicked action for owner.</summary>
public partial class StartPageLaunchWindow : Window
{
    private readonly StartPageTileViewModel _tile;
    private StartPageActionViewModel? _chosen;
    /// <summary>True while the window is in full-screen mode.</summary>
    private bool _isFullScreen;

    /// <summary>
    /// Parameterless constructor builds an empty tile, so the window can be created without a real
    /// tile.
    /// </summary>
    public StartPageLaunchWindow()
        : this(new StartPageTileViewModel { Title = "", ImageFile = "", HelpUrl = "", Actions = [] })
    {
    }

    public StartPageLaunchWindow(StartPageTileViewModel tile)
    {
        _tile = tile;
        DataContext = tile;
        InitializeComponent();
        // The page loads on Opened rather than in the constructor, after the window and its
        // Browser control are shown.
        Opened += (_, _) => LoadPage();
    }

    private void LoadPage()
    {
        // An empty or blank help URL shows the generic open-in-browser text instead of trying to
        // load it.
        if (string.IsNullOrWhiteSpace(_tile.HelpUrl))
        {
            ShowFallback(null);
            return;
        }
        try
        {
            // If the platform has no browser backend the control throws and
            // the fallback text is shown instead of an empty area.
            Browser.Source = new Uri(_tile.HelpUrl);
        }
        catch (Exception ex)
        {
            // The exception message replaces the generic text, so the user sees why the embedded
            // page is missing.
            ShowFallback(ex.Message);
        }
    }

    private void ShowFallback(string? reason)
    {
        Browser.IsVisible = false;
        BrowserFallback.IsVisible = true;
        BrowserFallbackText.Text = string.IsNullOrWhiteSpace(reason)
            ? Loc.Instance["St_OpenPageInBrowser"]
            : reason;
        DebugLog.Write("[Startseite] Eingebetteter Browser nicht verfuegbar: " + reason);
    }

    /// <summary>Button for one tile action; its data context is the action.</summary>
    private Button CreateActionButton()
    {
        var button = new Button
        {
            Margin = new Thickness(0, 2, 0, 0),
            Height = 50,
            Width = 300,
            FontSize = 18,
            Foreground = Brushes.White,
        };
        button.Classes.Add("animated");
        button.Bind(ContentControl.ContentProperty, new Binding("DisplayName"));
        button.Bind(Button.IsDefaultProperty, new Binding("IsDefault"));
        button.Bind(Button.IsCancelProperty, new Binding("IsCancel"));
        button.Click += OnActionClick;
        // The Tag carries the action itself, which OnActionClick reads back to know which button
        // was clicked.
        button.Bind(Control.TagProperty, new Binding());
        return button;
    }

    /// <summary>
    /// Shows the browser window for one tile and then runs the clicked action:
    /// - Actions that do not close the Start page, or when <paramref name="owner"/>
    ///   is <paramref name="actionOwner"/>, run against <paramref name="owner"/>.
    /// - Otherwise nothing happens unless the action can run on <paramref name="actionOwner"/>.
    /// - Actions that close after running (<see cref="StartPageActionRunner.ClosesAfterAction"/>)
    ///   run against <paramref name="owner"/>, which is closed afterwards.
    /// - All others close <paramref name="owner"/> first and then run against
    ///   <paramref name="actionOwner"/>.
    /// </summary>
    public static async Task ShowAsync(StartPageTileViewModel tile, Window owner, Window actionOwner, MainWindowViewModel main, ISettingsService settings)
    {
        var win = new StartPageLaunchWindow(tile);
        await win.ShowDialog(owner);
        var action = win._chosen;
        if (action is null)
        {
            return;
        }

        // Non-closing actions, or a Start page that is itself the action owner, run directly
        // against owner since there is no separate window to hand over to.
        if (!StartPageActionRunner.ClosesStartPage(action) || ReferenceEquals(owner, actionOwner))
        {
            await StartPageActionRunner.RunAsync(action, owner, main, settings);
            return;
        }

        // Checked before any window closes, so a refused action leaves the Start page open instead
        // of closing it for nothing.
        if (!StartPageActionRunner.CanRun(action, actionOwner, main))
        {
            return;
        }

        // These actions need owner still alive while they run, so it closes only once the action
        // has finished.
        if (StartPageActionRunner.ClosesAfterAction(action.Kind))
        {
            await StartPageActionRunner.RunAsync(action, owner, main, settings);
            owner.Close();
        }
        else
        {
            // Owner closes first so the action then works in actionOwner without the Start page
            // still on screen.
            owner.Close();
            await StartPageActionRunner.RunAsync(action, actionOwner, main, settings);
        }
    }

    private void OnOpenExternalClick(object? sender, RoutedEventArgs e)
    {
        StartPageActionRunner.OpenUrl(_tile.HelpUrl);
    }

    private void OnActionClick(object? sender, RoutedEventArgs e)
    {
        var selected = (sender as Control)?.Tag as StartPageActionViewModel;
        // A Close action is stored as null, so ShowAsync treats it like dismissing the window and
        // runs nothing.
        _chosen = selected?.Kind == StartPageActionKind.Close ? null : selected;
        Close();
    }

    private void OnTitleDoubleTapped(object? sender, RoutedEventArgs e)
    {
        ToggleFullScreen();
    }

    private void OnToggleFullScreenClick(object? sender, RoutedEventArgs e)
    {
        ToggleFullScreen();
    }

    /// <summary>
    /// Switches between full-screen and normal mode and shows the matching
    /// enter or exit button.
    /// </summary>
    private void ToggleFullScreen()
    {
        // One flag drives both the window state and which of the two buttons is visible, keeping
        // them in step.
        _isFullScreen = !_isFullScreen;
        WindowState = _isFullScreen ? WindowState.FullScreen : WindowState.Normal;
        FullScreenButton.IsVisible = !_isFullScreen;
        QuitFullScreenButton.IsVisible = _isFullScreen;
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}

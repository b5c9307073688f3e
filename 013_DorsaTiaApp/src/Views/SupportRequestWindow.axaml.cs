/*
 * Shows a modal support-request dialog over a main window. ShowAsync first captures the owner as
 * PNG, then builds a view model from the main view model, owner, screenshot, and settings and
 * platform services, and awaits the dialog. On opening, the window caps its size limits at the
 * current screen's working area twice, before and after layout, then focuses the description box.
 * The handlers close the dialog, send F1 to the help command and show the screenshot in a
 * borderless preview.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Support;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

/// <summary>ModUX_Hilfe_und_Support: View für das Support-Anfrage-Modal.</summary>
public partial class SupportRequestWindow : Window
{
    private readonly SupportRequestViewModel _viewModel;

    public SupportRequestWindow()
    {
        InitializeComponent();
    }

    /// <summary>Öffnet das Modal über dem Hauptfenster; wartet bis zum Schließen.</summary>
    public static async Task ShowAsync(Window owner, MainWindowViewModel main)
    {
        // Screenshot des Hauptfensters BEVOR das Modal öffnet.
        byte[]? png = null;
        // The capture runs before the dialog opens so the modal does not cover the main window; on
        // failure png stays null and the dialog opens without an image.
        try { png = await WindowScreenshot.CapturePngAsync(owner); } catch (Exception ex) { DebugLog.Write("SupportRequest: Screenshot: " + ex.Message); }

        var settings = SupportPackageFactory.Dienst<ISettingsService>();
        var platform = SupportPackageFactory.Dienst<IPlatformService>();
        var vm = new SupportRequestViewModel(main, owner, png, settings, platform);
        var dialog = new SupportRequestWindow(vm);
        // The caller resumes only after the dialog has closed.
        await dialog.ShowDialog(owner);
    }

    private void OnOpened(object? sender, EventArgs e)
    {
        // Sicherheitsnetz: falls das Dialogfenster trotz MaxWidth/MaxHeight-Setzung
        // größer als das Working Area eines aktuell verbundenen Bildschirms wäre.
        ClampToWorkArea();
        // Nach dem Layout erneut begrenzen und das Beschreibungsfeld fokussieren.
        Avalonia.Threading.Dispatcher.UIThread.Post(
            () =>
            {
                // This second pass runs at Loaded priority, after layout has sized the window from
                // its content.
                ClampToWorkArea();
                this.FindControl<TextBox>("DescriptionBox")?.Focus();
            }, Avalonia.Threading.DispatcherPriority.Loaded);
    }

    private void ClampToWorkArea()
    {
        try
        {
            // With no screen at all, the limits stay as they are.
            var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
            if (screen is null) return;
            // A non-positive scaling is treated as 1 so the division stays usable.
            double scaling = this.RenderScaling <= 0 ? 1 : this.RenderScaling;
            // The working area is divided by scaling to get layout units, less a 40-unit margin;
            // for example, 1920 at scaling 1.5 gives 1280 - 40 = 1240, unless MinWidth is larger.
            double maxWidth = Math.Max(MinWidth, screen.WorkingArea.Width / scaling - 40);
            double maxHeight = Math.Max(MinHeight, screen.WorkingArea.Height / scaling - 40);
            // The limit only ever tightens: an unset (infinite) or larger MaxWidth is replaced,
            // and a smaller one is kept.
            if (double.IsInfinity(MaxWidth) || MaxWidth > maxWidth) MaxWidth = maxWidth;
            if (double.IsInfinity(MaxHeight) || MaxHeight > maxHeight) MaxHeight = maxHeight;
            if (Width > MaxWidth) Width = MaxWidth;
            if (Height > MaxHeight) Height = MaxHeight;
        }
        catch (Exception ex)
        {
            // Errors are only logged, so a failed clamp never stops the dialog from opening.
            DebugLog.Write("SupportRequestWindow.ClampToWorkArea: " + ex.Message);
        }
    }

    private void OnRequestClose(object? sender, EventArgs e)
    {
        try { Close(); } catch (InvalidOperationException) { /* Fenster evtl. schon geschlossen */ }
    }

    /// <summary>F1 öffnet die Hilfe (Tastatur-Zugriff).</summary>
    private void OnKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        // Only F1 is marked handled; other keys pass on.
        if (e.Key == Avalonia.Input.Key.F1 && _viewModel is not null)
        {
            _viewModel.HelpCommand.Execute(null);
            e.Handled = true;
        }
    }

    private void OnRequestShowScreenshot(object? sender, EventArgs e)
    {
        if (_viewModel?.ScreenshotImage is null) return;
        var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
        double scaling = this.RenderScaling <= 0 ? 1 : this.RenderScaling;
        // Without a screen, 1600×1000 is assumed; at scaling 1, a 1920-wide area allows 1728.
        double maxWidth = (screen?.WorkingArea.Width ?? 1600) / scaling * 0.9;
        double maxHeight = (screen?.WorkingArea.Height ?? 1000) / scaling * 0.9;
        // The image is 20 smaller than the window, which leaves room for its 8 margin and the
        // border's 2 on both sides ((8+2)×2).
        var image = new Image
        {
            Source = _viewModel.ScreenshotImage,
            Stretch = Avalonia.Media.Stretch.Uniform,
            StretchDirection = Avalonia.Media.StretchDirection.DownOnly,
            Margin = new Avalonia.Thickness(8),
            MaxWidth = maxWidth - 20,
            MaxHeight = maxHeight - 20,
        };
        var frame = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(48, 48, 48)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(128, 128, 128)),
            BorderThickness = new Avalonia.Thickness(2),
            Child = image,
        };
        var preview = new Window
        {
            Title = Loc.Instance["SupportRequest_PreviewTitle"],
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            SystemDecorations = SystemDecorations.None,
            CanResize = false,
            ShowInTaskbar = false,
            Background = Brushes.Transparent,
            MaxWidth = maxWidth,
            MaxHeight = maxHeight,
            Content = frame,
        };
        // The preview has no title bar, so a click, Escape or Enter closes it.
        preview.PointerPressed += (_, _) => preview.Close();
        preview.KeyDown += (_, e) =>
        {
            if (e.Key == Avalonia.Input.Key.Escape || e.Key == Avalonia.Input.Key.Enter) preview.Close();
        };
        // The task is not awaited, so the handler returns at once while the preview stays modal to
        // this dialog.
        preview.ShowDialog(this);
    }
}

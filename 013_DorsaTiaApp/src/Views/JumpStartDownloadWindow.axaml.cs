/*
 * Shows a modal list of videos where each can be downloaded, watched or deleted, and hands the
 * video picked for watching back to the caller. ShowAsync opens the window over an owner and, once
 * it closes, returns the view model's VideoToWatch. The constructor sets the data context before
 * InitializeComponent, adds a close action only if the view model lacks one, and loads the videos
 * when the window opens. List rows are built in code: their text binds to each video view model,
 * while their buttons reach the window view model through the enclosing list box. A private flag
 * drives full screen, toggled by F11, a title double-tap or the buttons.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using DorsaTia.App.Converters;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Window for downloading and playing Jumpstart videos.
/// </summary>
public partial class JumpStartDownloadWindow : Window
{
    private readonly JumpStartDownloadViewModel _vm;
    private bool _isFullScreen;

    /// <summary>
    /// Item template for the entries of the video list.
    /// </summary>
    public static FuncDataTemplate<JumpStartVideoViewModel> VideoItemTemplate { get; } =
        new((_, _) => BuildVideoItem());

    public JumpStartDownloadWindow()
        : this(new JumpStartDownloadViewModel())
    {
    }

    public JumpStartDownloadWindow(JumpStartDownloadViewModel vm)
    {
        _vm = vm;
        DataContext = vm;
        InitializeComponent();
        // ??= keeps any CloseAction the view model already has. The IsVisible check stops Close
        // from running on a window that is not shown, and Close(true) sets the dialog result to
        // true.
        _vm.CloseAction ??= () =>
        {
            if (IsVisible)
            {
                Close(true);
            }
        };

        // Load videos when the window opens
        Opened += async (_, _) =>
        {
            // Loading waits for Opened, so the list fills after the window appears rather than
            // during construction.
            await _vm.LoadAsync();
        };
    }

    /// <summary>
    /// Shows the download window and returns the video selected for the main window to play.
    /// </summary>
    public static async Task<JumpStartVideoViewModel?> ShowAsync(Window owner)
    {
        var window = new JumpStartDownloadWindow();
        await window.ShowDialog(owner);
        // Read only after ShowDialog completes, so this is whatever the view model holds at close;
        // its type allows null.
        return window._vm.VideoToWatch;
    }

    private void OnTitleDoubleTapped(object? sender, RoutedEventArgs e)
    {
        ToggleFullScreen();
    }

    private void OnToggleFullScreenClick(object? sender, RoutedEventArgs e)
    {
        ToggleFullScreen();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.F11)
        {
            ToggleFullScreen();
            // Marking F11 handled keeps the key from reaching the base handler.
            e.Handled = true;
            return;
        }

        base.OnKeyDown(e);
    }

    private void ToggleFullScreen()
    {
        // The next state comes from this flag, not from the current WindowState, so it only tracks
        // changes made through this method.
        _isFullScreen = !_isFullScreen;
        WindowState = _isFullScreen ? WindowState.FullScreen : WindowState.Normal;

        // Switch button visibility
        FullScreenButton.IsVisible = !_isFullScreen;
        QuitFullScreenButton.IsVisible = _isFullScreen;

        // Hide resize grip in fullscreen mode
        ResizeGrip.IsVisible = !_isFullScreen;
    }

    private void OnResizeGripPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only handle left mouse button presses when not in fullscreen
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }

        // Resizing is allowed only in the Normal state, which excludes full screen and maximized
        // windows.
        if (WindowState != WindowState.Normal)
        {
            return;
        }

        // Start window resize from bottom-right corner
        BeginResizeDrag(WindowEdge.SouthEast, e);
        e.Handled = true;
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private static RelativeSource ListBoxAncestor()
    {
        // Rows find their ListBox ancestor to read its width and the window view model in its
        // DataContext.
        return new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox) };
    }

    private static Control BuildVideoItem()
    {
        var grid = new Grid
        {
            Background = new SolidColorBrush(Color.FromUInt32(0xFF404040)),
            Margin = new Thickness(0, 0, 0, 2),
            HorizontalAlignment = HorizontalAlignment.Left,
            ColumnDefinitions = new ColumnDefinitions("70,*"),
            RowDefinitions = new RowDefinitions("36,20"),
        };
        // Row width follows the list box's width through WidthWithMarginConverter, with "30" as
        // the converter parameter.
        grid.Bind(Layoutable.WidthProperty, new Binding("Bounds.Width")
        {
            RelativeSource = ListBoxAncestor(),
            Converter = WidthWithMarginConverter.Instance,
            ConverterParameter = "30",
        });

        // Thumbnail
        var thumbnail = new Image
        {
            Margin = new Thickness(10, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        Grid.SetRow(thumbnail, 0);
        // The thumbnail spans both rows, so it sits beside both the title and the details line.
        Grid.SetRowSpan(thumbnail, 2);
        Grid.SetColumn(thumbnail, 0);
        thumbnail.Bind(Image.SourceProperty, new Binding("Thumbnail"));
        grid.Children.Add(thumbnail);

        // Title
        var title = new TextBlock
        {
            Margin = new Thickness(10, 0, 0, 0),
            Foreground = Brushes.White,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 20,
        };
        Grid.SetRow(title, 0);
        Grid.SetColumn(title, 1);
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        grid.Children.Add(title);

        // Details line
        var details = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 4),
            Orientation = Orientation.Horizontal,
        };
        Grid.SetRow(details, 1);
        Grid.SetColumn(details, 1);
        details.Children.Add(CreateDetailText("Duration"));
        details.Children.Add(CreateDetailText("SizeText"));
        grid.Children.Add(details);

        // Action buttons
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 2, 2, 2),
        };
        Grid.SetRow(buttons, 0);
        // The buttons span both rows of column 1 and are right-aligned, so they overlay the area
        // to the right of the title and details.
        Grid.SetRowSpan(buttons, 2);
        Grid.SetColumn(buttons, 1);

        var downloadButton = CreateIconButton("\uE118", 24, "St_JsTipDownload", "DownloadCommand");
        downloadButton.Bind(Visual.IsVisibleProperty, new Binding("NotExistsLocally"));
        // The download button shows only for videos not stored locally, and the "!" negation
        // disables it while a download runs.
        downloadButton.Bind(InputElement.IsEnabledProperty, new Binding("!IsDownloading"));
        buttons.Children.Add(downloadButton);

        var watchButton = CreateIconButton("\uE25D", 26, "St_JsTipWatch", "WatchCommand");
        watchButton.Bind(Visual.IsVisibleProperty, new Binding("ExistsLocally"));
        buttons.Children.Add(watchButton);

        var deleteButton = CreateIconButton("\uE107", 26, "St_JsTipDelete", "DeleteCommand");
        // The delete button stays visible for every row but is enabled only when the video exists
        // locally.
        deleteButton.Bind(InputElement.IsEnabledProperty, new Binding("ExistsLocally"));
        buttons.Children.Add(deleteButton);

        grid.Children.Add(buttons);

        return grid;
    }

    private static TextBlock CreateDetailText(string path)
    {
        var text = new TextBlock
        {
            Margin = new Thickness(10, 0, 0, 0),
            Foreground = new SolidColorBrush(Color.FromUInt32(0xFFFFA500)),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
        };
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }

    private static Button CreateIconButton(string glyph, double fontSize, string tipKey, string commandName)
    {
        var button = new Button
        {
            Content = glyph,
            Margin = new Thickness(1),
            MinWidth = 60,
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            FontSize = fontSize,
        };
        button.Classes.Add("animated");
        // The tooltip text comes from TrExtension with the given key, called directly with a null
        // service provider.
        ToolTip.SetTip(button, new TrExtension(tipKey).ProvideValue(null!));

        // Commands live on the window's view model, reached through the list box
        button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = ListBoxAncestor(),
        });
        // An empty Binding passes the row's own data context, the video view model, as the
        // parameter, so a shared command knows which video it acts on.
        button.Bind(Button.CommandParameterProperty, new Binding());
        return button;
    }
}

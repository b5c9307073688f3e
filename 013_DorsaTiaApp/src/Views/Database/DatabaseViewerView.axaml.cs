/*
 * Shows a view model's rows in a data grid and rebuilds the grid columns whenever the view model
 * reports a column change. ShowFor reuses one instance through a static reference, activating it
 * instead of opening another, and the Closed handler clears that reference. The view model's
 * close, message and save-file callbacks are wired to this window, so the view model can ask for
 * them without knowing the view. Window position is restored on open and saved on closing.
 * IstVollbild mirrors whether the window is full screen, which F11, a title bar double tap or the
 * two button handlers toggle.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.Data;
using DorsaTia.App.Services;

namespace DorsaTia.App.Views.Database;

public partial class DatabaseViewerView : Window, IWindowPersistance
{
    /// <summary>
    /// Set only by ShowFor and cleared in Closed, where ReferenceEquals keeps a window created some
    /// other way from clearing it.
    /// </summary>
    private static DatabaseViewerView? _current;
    /// <summary>
    /// Null when the parameterless constructor is used, so BuildColumns then leaves the grid
    /// without columns.
    /// </summary>
    private readonly DatabaseViewerViewModel? _vm;

    public static readonly StyledProperty<bool> IstVollbildProperty =
        AvaloniaProperty.Register<DatabaseViewerView, bool>(nameof(IstVollbild), default);

    public bool IstVollbild
    {
        get => GetValue(IstVollbildProperty);
        set => SetValue(IstVollbildProperty, value);
    }

    public string PersistanceName => "DatabaseViewer";

    public DatabaseViewerView()
    {
        InitializeComponent();

        // Nach dem Anzeigen: Position wiederherstellen.
        Opened += (_, _) => WindowPositionManager.Current.RestoreWindowPosition(this);

        // Beim Schließen: Position sichern.
        Closing += (_, _) => WindowPositionManager.Current.UpdateAndSave(this);

        // Den statischen Verweis bei jedem Schließweg freigeben.
        Closed += (_, _) =>
        {
            if (ReferenceEquals(_current, this))
            {
                _current = null;
            }
        };

        // IstVollbild folgt dem Fenstermodus.
        PropertyChanged += (_, e) =>
        {
            if (e.Property == Window.WindowStateProperty)
            {
                // Driven by WindowStateProperty changes, so it also follows state changes made
                // outside the handlers here.
                IstVollbild = WindowState == WindowState.FullScreen;
            }
        };
    }

    private void OnFullScreen(object? sender, RoutedEventArgs e)
    {
        WindowState = WindowState.FullScreen;
    }

    private void OnQuitFullScreen(object? sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Normal;
    }

    private void OnTitleBarDoubleTapped(object? sender, RoutedEventArgs e)
    {
        Umschalten();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.F11)
        {
            Umschalten();
            e.Handled = true;
            return;
        }

        base.OnKeyDown(e);
    }

    private void Umschalten()
    {
        WindowState = WindowState == WindowState.FullScreen
            ? WindowState.Normal
            : WindowState.FullScreen;
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so InitializeComponent and the window event
    /// handlers are in place before the view model hooks are set.
    /// </summary>
    public DatabaseViewerView(DatabaseViewerViewModel vm) : this()
    {
        _vm = vm;
        DataContext = vm;

        vm.CloseRequested = Close;
        vm.ShowMessageAsync = (m, t) => MessageBox.ShowAsync(this, m, t, MessageBoxIcon.Information);
        vm.PickCsvFileAsync = async suggested =>
        {
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = DorsaTia.App.Localization.Loc.Instance["Db_Content_ExportCsv"],
                SuggestedFileName = suggested,
                DefaultExtension = "csv",
                FileTypeChoices = new[]
                {
                    new FilePickerFileType("CSV") { Patterns = new[] { "*.csv" } }
                }
            });
            // Null when the dialog is cancelled or the chosen file has no local path.
            return file?.TryGetLocalPath();
        };

        vm.ColumnsChanged += BuildColumns;
        // Builds the initial columns, because ColumnsChanged only covers later changes.
        BuildColumns();
    }

    public static void ShowFor(Window owner, TdDatabase db)
    {
        // A second call while the window is open only brings it to the front, and its db argument
        // is ignored.
        if (_current is not null)
        {
            _current.Activate();
            return;
        }

        _current = new DatabaseViewerView(new DatabaseViewerViewModel(db));
        _current.Show(owner);
    }

    private void BuildColumns()
    {
        Grid.Columns.Clear();
        if (_vm is null)
        {
            return;
        }

        for (int i = 0; i < _vm.Columns.Count; i++)
        {
            Grid.Columns.Add(new DataGridTextColumn
            {
                Header = _vm.Columns[i],
                Binding = new Binding($"[{i}]"),
                Width = DataGridLength.Auto,
                CanUserSort = true,
                CustomSortComparer = new SpaltenVergleicher(i)
            });
        }
    }

    /// <summary>
    /// Vergleicht Zeilen nach einer Spalte — numerisch, falls beide Seiten als Zahl lesbar sind.
    /// </summary>
    internal sealed class SpaltenVergleicher : System.Collections.IComparer
    {
        private readonly int _spalte;

        public SpaltenVergleicher(int spalte) => _spalte = spalte;

        public int Compare(object? x, object? y)
        {
            // Anything that is not a row, and any null cell, compares as an empty string.
            var a = (x as DatabaseViewerRow)?[_spalte] ?? string.Empty;
            var b = (y as DatabaseViewerRow)?[_spalte] ?? string.Empty;

            // Numeric order applies only when both sides parse with invariant culture, so "10"
            // sorts after "9". If either side fails, as with "9" against "abc", both are compared
            // as case-insensitive current-culture text.
            if (double.TryParse(a, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var da)
                && double.TryParse(b, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var db))
            {
                return da.CompareTo(db);
            }

            return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}

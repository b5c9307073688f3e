/*
 * Builds a modal window for choosing a POI icon, closing with the chosen icon's original name or
 * null. The constructor makes sure the bundled icons exist first. It then hands the view model
 * delegates for error boxes, opening URLs, and picking, drawing or confirming icons, each bound to
 * this window as dialog owner. Double-tapping an item goes through the view model's select
 * command, while OK and Cancel close the window directly.
 */
using System;
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.Core.Services;
using DorsaTia.Data;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Auswahldialog fuer POI-Symbole. Liefert bei Bestaetigung den Originalnamen des
/// gewaehlten Symbols, sonst <c>null</c>. Die gesamte Fachlogik steckt in
/// <see cref="IconSelectorViewModel"/>; die View uebernimmt nur das Anbinden
/// plattformabhaengiger Dialoge (Datei oeffnen, Symbol zeichnen, Fenster schliessen).
/// </summary>
public partial class IconSelectorView : Window
{
  /// <summary>
  /// Valid only once the constructor has set DataContext; it throws if DataContext is null or of
  /// another type.
  /// </summary>
  private IconSelectorViewModel Vm => (IconSelectorViewModel)DataContext!;

  public IconSelectorView()
  {
    InitializeComponent();

    PoiIcons.EnsureAllBundledIcons();

    var vm = new IconSelectorViewModel
    {
      InvalidateImageCache = PathToBitmapConverter.Invalidate,
      ReportErrorAsync = m => MessageBox.ShowAsync(this, m, Loc.Instance["Db_Text_Error"], MessageBoxIcon.Error),
      OpenUrl = OeffneAdresse,

      PickIconFilesAsync = () => DatabaseDialogs.PickFilesAsync(this, Loc.Instance["Db_Title_AddIcon"],
        TdPaths.IconsFolder, DatabaseDialogs.ParseWindowsFilter(Loc.Instance["Db_Text_FilterBitmapPngBmpAllFiles"])),

      PickFontIconAsync = () => new FontAwesomeView().ShowDialog<FontAwesomeAuswahl>(this),

      DrawIconAsync = () => new IconEditorView().ShowDialog<Avalonia.Media.Imaging.Bitmap>(this),
      ConfirmSelection = () =>
      {
        // Close is only called while the window is still shown.
        if (IsVisible)
          Close(Vm.SelectedIcon?.OriginalName);
      }
    };

    DataContext = vm;
  }

  private void OnIconDoubleTapped(object? sender, TappedEventArgs e)
  {
    if ((sender as Control)?.DataContext is NamedIconViewModel icon)
      Vm.SelectIconCommand.Execute(icon);
  }

  private void OnOkClick(object? sender, RoutedEventArgs e) => Close(Vm.SelectedIcon?.OriginalName);

  private void OnCancelClick(object? sender, RoutedEventArgs e) => Close(null);

  /// <summary>
  /// Marking the press handled stops it from bubbling to parent elements.
  /// </summary>
  private void OnIconListPointerPressed(object? sender, PointerPressedEventArgs e) => e.Handled = true;

  private void OeffneAdresse(string url)
  {
    try
    {
      // Uses the registered platform service when there is one, and otherwise falls back to a
      // shell-executed process; any failure is only logged.
      if (App.Services?.GetService(typeof(IPlatformService)) is IPlatformService plattform)
        plattform.OpenUrl(url);
      else
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
    catch (Exception ex)
    {
      DebugLog.Write($"IconSelectorView.OeffneAdresse({url}) failed: {ex.Message}");
    }
  }
}

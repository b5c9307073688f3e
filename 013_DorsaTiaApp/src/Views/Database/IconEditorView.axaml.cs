using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.ViewModels.Database;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Modaler Symboleditor. Liefert bei OK das fertige Bitmap, bei
/// Abbrechen null. Die fachliche Arbeit steckt in <see cref="IconEditorSurfaceViewModel"/>;
/// hier wird nur das ViewModel mit der Grafikflaeche verbunden.
/// </summary>
public partial class IconEditorView : Window
{
  public IconEditorView()
  {
    InitializeComponent();

    var vm = new IconEditorViewModel();
    // Close only while visible, so a confirm arriving after Cancel or a second confirm does not
    // close an already closed dialog.
    vm.ConfirmAction = () =>
      {
        if (IsVisible)
          Close(vm.SelectedIcon);
      };
    DataContext = vm;

    // The surface view model is only hooked up if the XAML gave the surface one; otherwise a drawn
    // image never reaches this view model.
    if (Flaeche.DataContext is IconEditorSurfaceViewModel surface)
      surface.BildBestaetigt += (_, bild) => vm.BildUebernehmen(bild);
  }

  private void OnCancelClick(object? sender, RoutedEventArgs e) => Close(null);
}

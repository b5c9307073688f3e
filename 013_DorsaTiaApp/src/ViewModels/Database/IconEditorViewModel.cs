using System;
using Avalonia.Media.Imaging;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// View-Model des Icon-Editors: haelt das ausgewaehlte Icon und meldet
/// dessen Uebernahme ueber <see cref="ConfirmAction"/>.
/// </summary>
public class IconEditorViewModel : ViewModelBase
{
  private Bitmap _selectedIcon;

  public Action ConfirmAction { get; set; }

  public Bitmap SelectedIcon
  {
    get => _selectedIcon;
    set => SetProperty(ref _selectedIcon, value);
  }

  /// <summary>
  /// SelectedIcon is set before ConfirmAction runs, so the handler reads the new image.
  /// </summary>
  public void BildUebernehmen(Bitmap bild)
  {
    SelectedIcon = bild;
    ConfirmAction?.Invoke();
  }
}

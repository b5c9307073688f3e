using System;
using DorsaTia.Helpers;


namespace DorsaTia.ViewModels
{
  /// <summary>
  /// View model for a single component row in the backup dialog / backup content panel.
  /// </summary>
  public class BackupComponentItemViewModel : ViewModelBase
  {
    /// <summary>
    /// Changed only through IsSelected, so SelectionChanged fires once per real change and never
    /// when the same value is set again.
    /// </summary>
    private bool isSelected = false;


    /// <summary>
    /// Backup component.
    /// </summary>
    public TdbComponent Component { get; set; }


    /// <summary>
    /// Component title.
    /// </summary>
    public string Title { get; set; }


    /// <summary>
    /// Component detail text.
    /// </summary>
    public string Detail { get; set; }


    /// <summary>
    /// Mandatory components that cannot be deselected.
    /// </summary>
    public bool IsMandatory { get; set; }


    /// <summary>
    /// True, if the user can change selection.
    /// </summary>
    public bool IsSelectable { get { return IsAvailable && !IsMandatory; } }


    /// <summary>
    /// Selected.
    /// </summary>
    public bool IsSelected { get { return isSelected; } set { if (isSelected != value) { isSelected = value; OnPropertyChanged("IsSelected"); SelectionChanged?.Invoke(this, EventArgs.Empty); } } }


    /// <summary>
    /// Selection changed.
    /// </summary>
    public event EventHandler SelectionChanged;


    /// <summary>
    /// False, if the component is not contained in the manifest.
    /// </summary>
    public bool IsAvailable { get; set; } = true;
  }
}

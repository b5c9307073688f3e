/*
 * Holds the state of an icon picker: every catalog symbol, a category filter and a name filter,
 * the chosen symbol, and a foreground and background brush for the preview. FilteredIcons is not
 * stored. It is rebuilt from Icons and the two filter fields on each read, so the filter setters
 * raise its change notification themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// View-Model der Font-Awesome-Icon-Auswahl.
/// </summary>
public partial class FontAwesomeViewModel : ViewModelBase
{
  private FontAwesomeSymbol _currentIcon;
  private string _filterCategory;
  private string _filterName;
  private IBrush _iconForeground;
  private IBrush _iconBackground;

  public FontAwesomeViewModel()
  {
    _iconForeground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
    _iconBackground = new SolidColorBrush(Color.FromRgb(64, 64, 64));
    // The collection is filled with the catalog's symbols once, at construction, and filtering
    // never removes items from it.
    Icons = new ObservableCollection<FontAwesomeSymbol>(FontAwesomeKatalog.Alle);
    Categories = FontAwesomeKatalog.Rubriken();
  }

  public ObservableCollection<FontAwesomeSymbol> Icons { get; }

  public List<string> Categories { get; }

  /// <summary>
  /// Name filter is a case-insensitive prefix match on Description, category filter an exact match.
  /// Whitespace counts as a name but not as a category; for example name "ar" with category "  "
  /// keeps every icon whose Description starts with "ar" or "Ar".
  /// </summary>
  public List<FontAwesomeSymbol> FilteredIcons
  {
    get
    {
      var name = _filterName ?? string.Empty;
      var rubrik = _filterCategory;
      var hatName = name.Length > 0;
      var hatRubrik = !string.IsNullOrWhiteSpace(rubrik);

      if (!hatName && !hatRubrik)
      {
        return Icons.ToList();
      }

      if (hatName && !hatRubrik)
      {
        return Icons.Where(i => i.Description.StartsWith(name, StringComparison.CurrentCultureIgnoreCase)).ToList();
      }

      if (!hatName)
      {
        return Icons.Where(i => i.Category == rubrik).ToList();
      }

      return Icons.Where(i => i.Category == rubrik
        && i.Description.StartsWith(name, StringComparison.CurrentCultureIgnoreCase)).ToList();
    }
  }

  public FontAwesomeSymbol CurrentIcon
  {
    get => _currentIcon;
    set => SetProperty(ref _currentIcon, value);
  }

  public string FilterCategory
  {
    get => _filterCategory;
    set
    {
      // FilteredIcons depends on this value but has no setter, so its change must be raised here.
      if (SetProperty(ref _filterCategory, value))
      {
        OnPropertyChanged(nameof(FilteredIcons));
      }
    }
  }

  public string FilterName
  {
    get => _filterName;
    set
    {
      if (SetProperty(ref _filterName, value))
      {
        OnPropertyChanged(nameof(FilteredIcons));
      }
    }
  }

  public IBrush IconForeground
  {
    get => _iconForeground;
    set => SetProperty(ref _iconForeground, value);
  }

  public IBrush IconBackground
  {
    get => _iconBackground;
    set => SetProperty(ref _iconBackground, value);
  }

  public void SetIconForeground(IBrush foreground) => IconForeground = foreground;

  public void SetIconBackground(IBrush background) => IconBackground = background;

  /// <summary>
  /// Resets only the name filter; a chosen category stays active.
  /// </summary>
  [RelayCommand]
  public void ClearFilter() => FilterName = null;
}

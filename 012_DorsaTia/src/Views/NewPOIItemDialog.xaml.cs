/*
 * Collects a name and an optional icon for a new POI item and reports the choice through
 * DialogResult, ItemName and ThumbnailName. Each change to ItemName runs PruefeNamen, which sets
 * IsNameAcceptable and NameBorderBrush against ExistingNames. Each change to ThumbnailName runs
 * AktualisiereVorschau, which looks up the matching image in POIIconManager for IconPreview. The
 * caller should assign ExistingNames and MainViewModel before showing the dialog: the first is
 * read by the name check, the second is passed to the icon selector.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
  /// <summary>
  /// Dialog for creating a new POI-Item.
  /// Inputs: POI name and a thumbnail icon, chosen via the icon selector.
  /// Output: OK / Cancel (DialogResult) plus the chosen Name and Thumbnail properties.
  /// </summary>
  public partial class NewPOIItemDialog : Window
  {
    #region Dependency properties
    public static readonly DependencyProperty DialogTitleProperty =
      DependencyProperty.Register("DialogTitle", typeof(string), typeof(NewPOIItemDialog), new PropertyMetadata(null));

    public static readonly DependencyProperty ItemNameProperty =
      DependencyProperty.Register("ItemName", typeof(string), typeof(NewPOIItemDialog), new PropertyMetadata(null, OnItemNameChanged));

    public static readonly DependencyProperty ThumbnailNameProperty =
      DependencyProperty.Register("ThumbnailName", typeof(string), typeof(NewPOIItemDialog), new PropertyMetadata(null, OnThumbnailNameChanged));

    public static readonly DependencyProperty IconPreviewProperty =
      DependencyProperty.Register("IconPreview", typeof(BitmapImage), typeof(NewPOIItemDialog), new PropertyMetadata(null));

    public static readonly DependencyProperty IsNameAcceptableProperty =
      DependencyProperty.Register("IsNameAcceptable", typeof(bool), typeof(NewPOIItemDialog), new PropertyMetadata(false));

    public static readonly DependencyProperty NameBorderBrushProperty =
      DependencyProperty.Register("NameBorderBrush", typeof(Brush), typeof(NewPOIItemDialog), new PropertyMetadata(null));

    /// <summary>
    /// Shared by all instances; RahmenFehler marks a name that is not acceptable, RahmenNormal one
    /// that is.
    /// </summary>
    static readonly Brush RahmenFehler = new SolidColorBrush(Color.FromRgb(192, 64, 64));
    static readonly Brush RahmenNormal = new SolidColorBrush(Color.FromRgb(96, 96, 96));
    #endregion

    #region Properties
    public string DialogTitle
    {
      get { return (string)GetValue(DialogTitleProperty); }
      set { SetValue(DialogTitleProperty, value); }
    }

    public string ItemName
    {
      get { return (string)GetValue(ItemNameProperty); }
      set { SetValue(ItemNameProperty, value); }
    }

    public string ThumbnailName
    {
      get { return (string)GetValue(ThumbnailNameProperty); }
      set { SetValue(ThumbnailNameProperty, value); }
    }

    public BitmapImage IconPreview
    {
      get { return (BitmapImage)GetValue(IconPreviewProperty); }
      set { SetValue(IconPreviewProperty, value); }
    }

    public bool IsNameAcceptable
    {
      get { return (bool)GetValue(IsNameAcceptableProperty); }
      set { SetValue(IsNameAcceptableProperty, value); }
    }

    public Brush NameBorderBrush
    {
      get { return (Brush)GetValue(NameBorderBrushProperty); }
      set { SetValue(NameBorderBrushProperty, value); }
    }

    /// <summary>Existing POI names (trimmed, case-insensitive comparison) that must not be reused.</summary>
    public IEnumerable<string> ExistingNames { get; set; }

    public MainViewModel MainViewModel { get; set; }
    #endregion

    #region Constructor
    public NewPOIItemDialog()
    {
      InitializeComponent();
      // Matches the starting state: ItemName is null, which PruefeNamen would also reject.
      NameBorderBrush = RahmenFehler; // no name yet -> not acceptable
    }
    #endregion

    #region Event handlers
    private static void OnItemNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as NewPOIItemDialog)?.PruefeNamen();
    }

    private static void OnThumbnailNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as NewPOIItemDialog)?.AktualisiereVorschau();
    }

    /// <summary>Acceptable = non-empty name and not contained in the existing names.</summary>
    private void PruefeNamen()
    {
      string name = (ItemName ?? string.Empty).Trim();
      // Both sides are trimmed and compared ignoring case, so an existing " Home " blocks a typed
      // "home  ". With ExistingNames null, only emptiness is checked. Null entries become empty
      // strings and can never match, because the name is non-empty by then.
      bool acceptable = name.Length > 0 && (ExistingNames == null || !ExistingNames.Any(n => string.Equals((n ?? string.Empty).Trim(), name, StringComparison.CurrentCultureIgnoreCase)));
      IsNameAcceptable = acceptable;
      NameBorderBrush = acceptable ? RahmenNormal : RahmenFehler;
    }

    private void AktualisiereVorschau()
    {
      try
      {
        // The icon Name is compared with the lower-cased ThumbnailName, so "Castle" finds an icon
        // named "castle" but not one named "Castle". No match gives a null preview.
        IconPreview = string.IsNullOrEmpty(ThumbnailName) ? null : POIIconManager.Current.Icons.FirstOrDefault(i => i.Name == ThumbnailName.ToLower())?.Image;
      }
      catch (Exception ex)
      {
        // Any failure during the lookup clears the preview and is logged instead of escaping the
        // property-changed callback.
        IconPreview = null;
        Trace.WriteLine(string.Format("NewPOIItemDialog.AktualisiereVorschau failed: {0}", ex), "Warning");
      }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.FitToScreen();

      textboxName.Focus();
      textboxName.SelectAll();
      // Validation runs again here because ExistingNames may have been assigned after ItemName. In
      // that case the callback already ran without the list, or it never ran if ItemName was not
      // set.
      PruefeNamen();
    }

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // DragMove is only called while the left button is still pressed.
      if (e.ButtonState == MouseButtonState.Pressed)
      {
        DragMove();
      }
    }

    private void buttonSelectIcon_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        IconSelectorView view = new IconSelectorView();
        // The selector's view model is built from MainViewModel, and setting Owner to this dialog
        // keeps the selector tied to it while shown modally.
        IconSelectorViewModel viewModel = new IconSelectorViewModel(MainViewModel);
        view.DataContext = viewModel;
        view.Owner = this;
        // A null result from ShowDialog counts as cancel. On OK, a null SelectedIcon clears
        // ThumbnailName.
        if (view.ShowDialog().GetValueOrDefault())
        {
          ThumbnailName = viewModel.SelectedIcon?.Name;
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine(string.Format("NewPOIItemDialog.buttonSelectIcon_Click failed: {0}", ex), "Error");
      }
    }

    private void buttonClearIcon_Click(object sender, RoutedEventArgs e)
    {
      ThumbnailName = null;
    }

    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {
      // The caller receives the trimmed form that PruefeNamen compared. Assigning it fires the
      // name check once more before the dialog closes.
      ItemName = (ItemName ?? string.Empty).Trim();
      DialogResult = true;
      Close();
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }
    #endregion
  }
}

/*
 * Modal dialog that asks how imported waypoints should be handled and returns the chosen option.
 * The constructor builds four localized options, preselects the one stored in settings and binds
 * the view to itself. OK stores the option's integer value, saves the settings and closes with
 * true; Cancel closes with false without saving.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views.Pois;

/// <summary>
/// Interaction logic for WayPointHandlingDialog.axaml
/// </summary>
public partial class WayPointHandlingDialog : Window
{
  private readonly ISettingsService _settings;

  public WayPointHandlingDialog() : this(null) { }

  /// <summary>
  /// Instantiate dialog.
  /// </summary>
  public WayPointHandlingDialog(ISettingsService settings)
  {
    _settings = settings;
    Options =
    [
        new (WayPointImportOption.Ignore, Loc.Instance["Poi_Text_IgnoreAllWaypoints"]),
        new (WayPointImportOption.TreatAsPOIs, Loc.Instance["Poi_Text_TreatWaypointsAsPOIs"]),
        new (WayPointImportOption.TreatAsTracks, Loc.Instance["Poi_Text_TreatManyWaypointsAsATrack"]),
        new (WayPointImportOption.TreatAsRoutes, Loc.Instance["Poi_Text_TreatWaypointsAsRoutes"])
      ];

    // Without a settings service, or with no stored value, the integer defaults to 0 before the
    // cast to the enum.
    var last = (WayPointImportOption)(_settings?.Get<int>("WayPointHandlingImportOption", 0) ?? 0);
    SelectedOption = Options.FirstOrDefault(o => o.Key == last);
    // FirstOrDefault yields a pair with a null Value when the stored integer matches no option, so
    // the first option, Ignore, is used instead.
    if (SelectedOption.Value == null)
      SelectedOption = Options[0];

    // The window is its own data context, so the XAML bindings read Options and SelectedOption
    // directly.
    DataContext = this;
    InitializeComponent();
  }


  /// <summary>
  /// WayPoint icon
  /// </summary>
  public string LogoPath
  {
    get { return @"avares://DorsaTia.App/Assets/map.png"; }
  }

  /// <summary>
  /// Available options
  /// </summary>
  public List<KeyValuePair<WayPointImportOption, string>> Options { get; }
  /// <summary>
  /// Selected option
  /// </summary>
  public KeyValuePair<WayPointImportOption, string> SelectedOption { get; set; }
  /// <summary>
  /// Effective option
  /// </summary>
  public WayPointImportOption WayPointImportOption
  {
    get { return SelectedOption.Key; }
  }

  private void OnOkClick(object sender, RoutedEventArgs e)
  {
    _settings?.Set<int>("WayPointHandlingImportOption", (int)WayPointImportOption);
    _settings?.Save();
    this.Close(true);
  }

  private void OnCancelClick(object sender, RoutedEventArgs e)
  {
    this.Close(false);
  }
}

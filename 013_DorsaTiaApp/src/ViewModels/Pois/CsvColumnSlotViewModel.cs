using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Pois;

namespace DorsaTia.App.ViewModels.Pois
{

  /// <summary>
  /// Auswahlwert für eine Format-Spalte: das <see cref="PoiColumnFormat"/> und
  /// der bereits lokalisierte Anzeigetext.
  /// </summary>
  public sealed class PoiColumnFormatChoice
  {

    public PoiColumnFormatChoice(PoiColumnFormat wert)
    {
      Wert = wert;
      // None gets an empty text, so the combo box shows a blank row instead of a localized label.
      Text = wert == PoiColumnFormat.None
        ? string.Empty
        : Loc.Instance["Poi_Col_" + wert.ToString()];
    }

    public PoiColumnFormat Wert { get; }

    public string Text { get; }

    public override string ToString() => Text;

  }


  /// <summary>
  /// Eine Spalte der Import-Vorschau: Spalten-Index, aktuelles Format und die
  /// Choices der Format-Auswahl (einmal gebaut, von allen Spalten geteilt).
  /// <see cref="Format"/> und <see cref="SelectedChoice"/> werden gegenseitig
  /// abgeglichen.
  /// </summary>
  public partial class CsvColumnSlotViewModel : ViewModelBase
  {

    /// <summary>
    /// Einmalig gebautes Choice-Set für die Format-ComboBox (eine Zeile pro
    /// <see cref="PoiColumnFormat"/>, dieselbe Instanz in allen Spalten).
    /// </summary>
    public static readonly IReadOnlyList<PoiColumnFormatChoice> Auswahl
      = Enum.GetValues<PoiColumnFormat>().Select(f => new PoiColumnFormatChoice(f)).ToList();

    public CsvColumnSlotViewModel(int index, PoiColumnFormat format)
    {
      Index = index;
      _format = format;
      // First throws if the format has no entry, which cannot happen here because Auswahl holds
      // every enum value.
      _selectedChoice = Auswahl.First(a => a.Wert == format);
    }

    public int Index { get; }

    /// <summary>
    /// Every slot returns the same static list, so choice instances compare by reference across
    /// columns.
    /// </summary>
    public IReadOnlyList<PoiColumnFormatChoice> Choices => Auswahl;

    [ObservableProperty]
    private PoiColumnFormat _format;

    /// <summary>
    /// Die in der ComboBox gewählte Zeile; eine Änderung wird nach
    /// <see cref="Format"/> übernommen.
    /// </summary>
    [ObservableProperty]
    private PoiColumnFormatChoice _selectedChoice;

    /// <summary>
    /// Wird nach jeder Änderung von <see cref="Format"/> ausgelöst.
    /// </summary>
    public event Action FormatChangedEvent;

    partial void OnFormatChanged(PoiColumnFormat value)
    {
      // SelectedChoice auf die Zeile des neuen Formats setzen, sofern sie noch
      // nicht darauf zeigt.
      if (_selectedChoice is null || _selectedChoice.Wert != value)
      {
        SelectedChoice = Auswahl.First(a => a.Wert == value);
      }
      // Raised for every Format change, including ones that started in the combo box via
      // OnSelectedChoiceChanged.
      FormatChangedEvent?.Invoke();
    }

    partial void OnSelectedChoiceChanged(PoiColumnFormatChoice value)
    {
      // Per ComboBox gesetzt: das Format übernehmen, sofern noch abweichend.
      if (value != null && Format != value.Wert)
      {
        Format = value.Wert;
      }
    }

  }

}

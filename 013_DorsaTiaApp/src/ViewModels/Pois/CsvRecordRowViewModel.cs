using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.App.ViewModels.Pois
{

  /// <summary>
  /// Eine Vorschau-Zeile mit genau 12 Zellen; fehlende Felder werden mit
  /// <c>string.Empty</c> ergänzt, überzählige Felder entfallen.
  /// </summary>
  public sealed class CsvRecordRowViewModel
  {

    private readonly string[] _zellen;

    public CsvRecordRowViewModel(IReadOnlyList<string> felder)
    {
      // Fixed at 12 to match Column01 to Column12; a row with 15 fields keeps the first 12, one
      // with 3 gets 9 empty cells.
      _zellen = new string[12];
      for (var i = 0; i < _zellen.Length; i++)
      {
        // A null field stays null and makes ColumnCount throw on Length.
        _zellen[i] = i < felder.Count ? felder[i] : string.Empty;
      }
    }

    /// <summary>
    /// Die Zellentexte der Zeile (Spalte 1–12).
    /// </summary>
    public IReadOnlyList<string> Cells => _zellen;

    /// <summary>
    /// Anzahl der nicht leeren Zellen dieser Zeile.
    /// </summary>
    public int ColumnCount => _zellen.Count(feld => feld.Length > 0);

    public string Column01 => _zellen[0];

    public string Column02 => _zellen[1];

    public string Column03 => _zellen[2];

    public string Column04 => _zellen[3];

    public string Column05 => _zellen[4];

    public string Column06 => _zellen[5];

    public string Column07 => _zellen[6];

    public string Column08 => _zellen[7];

    public string Column09 => _zellen[8];

    public string Column10 => _zellen[9];

    public string Column11 => _zellen[10];

    public string Column12 => _zellen[11];

  }
}

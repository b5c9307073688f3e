/*
 * Holds the pen state of a drawing surface (colour, nib width and height, highlighter flag), the
 * drawing mode, the background brush and four preview bitmaps. The pen and eraser buttons bind to
 * computed brushes and font sizes derived from Stiftfarbe, Federhoehe and Modus.
 * MeldeZeichenWechsel raises all of them whenever one of those three values changes. The confirm
 * command stays disabled until all four previews are set. When run with a non-null bitmap, it
 * passes that bitmap on through BildBestaetigt.
 */
using System;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Controls;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// View-Model der eigentlichen Icon-Editor-Leinwand: aktueller Stift (Farbe,
/// Federbreite), Zeichenmodus, Untergrund, die vier Vorschaubilder
/// (20/24/48/128) sowie das Bestaetigungs-Kommando.
/// </summary>
public partial class IconEditorSurfaceViewModel : ViewModelBase
{
  #region Konstanten fuer den aktuell gewaehlten Stift

  /// <summary>
  /// These sizes also identify the active button by comparing against Federhoehe, so each must
  /// differ from the others by more than 0.001.
  /// </summary>
  public const double FederBleistift = 15;
  public const double FederKalligrafie = 25;
  public const double FederMarker = 35;
  public const double FederLeuchtstift = 50;

  public static readonly Color FarbeWeiss = Color.FromRgb(255, 255, 255);
  public static readonly Color FarbeGrau = Color.FromRgb(100, 100, 100);
  public static readonly Color FarbeSchwarz = Color.FromRgb(0, 0, 0);
  public static readonly Color FarbeRot = Color.FromRgb(200, 0, 0);
  public static readonly Color FarbeGelb = Color.FromRgb(239, 239, 0);
  public static readonly Color FarbeGruen = Color.FromRgb(0, 200, 0);
  public static readonly Color FarbeBlau = Color.FromRgb(0, 0, 200);
  public static readonly Color FarbeDunkelgrau = Color.FromRgb(64, 64, 64);
  public static readonly Color FarbeDunkelgruen = Color.FromRgb(27, 94, 32);
  public static readonly Color FarbeOrange = Color.FromRgb(249, 168, 37);
  public static readonly Color FarbeDunkelcyan = Color.FromRgb(25, 118, 210);
  public static readonly Color FarbeMagenta = Color.FromRgb(255, 0, 255);

  #endregion

  private Color _stiftfarbe;
  private double _federbreite;
  private double _federhoehe;
  private bool _istLeuchtstift;
  private Zeichenmodus _modus;
  private IBrush _untergrund;

  /// <summary>
  /// Starts with a blue 15×15 pencil on a dark gray background; _modus keeps the enum's default
  /// value.
  /// </summary>
  public IconEditorSurfaceViewModel()
  {
    _stiftfarbe = FarbeBlau;
    _federbreite = FederBleistift;
    _federhoehe = FederBleistift;
    _untergrund = new SolidColorBrush(FarbeDunkelgrau);
  }

  public event EventHandler<Bitmap> BildBestaetigt;

  #region Aktueller Stift und Anzeige

  public Color Stiftfarbe
  {
    get => _stiftfarbe;
    private set
    {
      if (SetProperty(ref _stiftfarbe, value))
      {
        MeldeZeichenWechsel();
      }
    }
  }

  /// <summary>
  /// No MeldeZeichenWechsel here: button state depends only on Federhoehe, never on the width.
  /// </summary>
  public double Federbreite
  {
    get => _federbreite;
    private set => SetProperty(ref _federbreite, value);
  }

  public double Federhoehe
  {
    get => _federhoehe;
    private set
    {
      if (SetProperty(ref _federhoehe, value))
      {
        MeldeZeichenWechsel();
      }
    }
  }

  /// <summary>
  /// true nur fuer den Leuchtstift.
  /// </summary>
  public bool IstLeuchtstift
  {
    get => _istLeuchtstift;
    private set => SetProperty(ref _istLeuchtstift, value);
  }

  public Zeichenmodus Modus
  {
    get => _modus;
    private set
    {
      if (SetProperty(ref _modus, value))
      {
        MeldeZeichenWechsel();
      }
    }
  }

  public IBrush Untergrund
  {
    get => _untergrund;
    private set => SetProperty(ref _untergrund, value);
  }

  #endregion

  #region Federbreiten-Buttons: aktive Feder in Stiftfarbe, sonst schwarz

  /// <summary>
  /// Uses height rather than width because calligraphy has width 12.5 but height 25, and the other
  /// pens share one value for both.
  /// </summary>
  private bool IstFeder(double groesse) => Math.Abs(Federhoehe - groesse) < 0.001;

  private IBrush FederFarbe(double groesse) => IstFeder(groesse)
    ? new SolidColorBrush(Stiftfarbe)
    : Brushes.Black;

  /// <summary>
  /// Active button gets font size 40, all others 35 (the marker constant reused as a size). After
  /// FederMarkerWaehlen, Federhoehe is 35, so SchriftgroesseMarker is 40 and the other three are
  /// 35.
  /// </summary>
  private double FederGroesse(double groesse) => IstFeder(groesse) ? 40 : FederMarker;

  public IBrush ZeichenfarbeBleistift => FederFarbe(FederBleistift);
  public IBrush ZeichenfarbeKalligrafie => FederFarbe(FederKalligrafie);
  public IBrush ZeichenfarbeMarker => FederFarbe(FederMarker);
  public IBrush ZeichenfarbeLeuchtstift => FederFarbe(FederLeuchtstift);

  public double SchriftgroesseBleistift => FederGroesse(FederBleistift);
  public double SchriftgroesseKalligrafie => FederGroesse(FederKalligrafie);
  public double SchriftgroesseMarker => FederGroesse(FederMarker);
  public double SchriftgroesseLeuchtstift => FederGroesse(FederLeuchtstift);

  /// <summary>
  /// Eraser buttons turn red only while their own mode is active.
  /// </summary>
  public IBrush ZeichenfarbeStrichRadierer => Modus == Zeichenmodus.StrichRadierer
    ? new SolidColorBrush(Color.FromRgb(208, 0, 0))
    : Brushes.Black;

  public IBrush ZeichenfarbePunktRadierer => Modus == Zeichenmodus.PunktRadierer
    ? new SolidColorBrush(Color.FromRgb(208, 0, 0))
    : Brushes.Black;

  /// <summary>
  /// These properties are computed on each read, so the only way bindings learn of a change is this
  /// explicit notification list; a new derived button property must be added here.
  /// </summary>
  private void MeldeZeichenWechsel()
  {
    OnPropertyChanged(nameof(ZeichenfarbeBleistift));
    OnPropertyChanged(nameof(ZeichenfarbeKalligrafie));
    OnPropertyChanged(nameof(ZeichenfarbeMarker));
    OnPropertyChanged(nameof(ZeichenfarbeLeuchtstift));
    OnPropertyChanged(nameof(SchriftgroesseBleistift));
    OnPropertyChanged(nameof(SchriftgroesseKalligrafie));
    OnPropertyChanged(nameof(SchriftgroesseMarker));
    OnPropertyChanged(nameof(SchriftgroesseLeuchtstift));
    OnPropertyChanged(nameof(ZeichenfarbeStrichRadierer));
    OnPropertyChanged(nameof(ZeichenfarbePunktRadierer));
  }

  #endregion

  #region Vorschaubilder

  /// <summary>
  /// Each setter re-evaluates the command's CanExecute, even when SetProperty reports no change.
  /// </summary>
  public Bitmap Vorschau20 { get => field; set { SetProperty(ref field, value); BildBestaetigenCommand.NotifyCanExecuteChanged(); } }
  public Bitmap Vorschau24 { get => field; set { SetProperty(ref field, value); BildBestaetigenCommand.NotifyCanExecuteChanged(); } }
  public Bitmap Vorschau48 { get => field; set { SetProperty(ref field, value); BildBestaetigenCommand.NotifyCanExecuteChanged(); } }
  public Bitmap Vorschau128 { get => field; set { SetProperty(ref field, value); BildBestaetigenCommand.NotifyCanExecuteChanged(); } }

  #endregion

  #region Aktionen

  /// <summary>
  /// CanExecute ignores the parameter and checks only that all four previews exist.
  /// </summary>
  [RelayCommand(CanExecute = nameof(KannBildBestaetigen))]
  public void BildBestaetigen(Bitmap bild)
  {
    // A null parameter raises nothing, even while the command is enabled.
    if (bild == null)
    {
      return;
    }

    BildBestaetigt?.Invoke(this, bild);
  }

  private bool KannBildBestaetigen(Bitmap bild)
  {
    return Vorschau20 != null && Vorschau24 != null && Vorschau48 != null && Vorschau128 != null;
  }

  /// <summary>
  /// Only seven of the colour constants are reachable here. An unknown name reassigns the current
  /// colour, so SetProperty reports no change and no notifications fire.
  /// </summary>
  public void ZeichenfarbeWaehlen(string name)
  {
    Stiftfarbe = name switch
    {
      "brushWhite" => FarbeWeiss,
      "brushGray" => FarbeGrau,
      "brushBlack" => FarbeSchwarz,
      "brushRed" => FarbeRot,
      "brushYellow" => FarbeGelb,
      "brushGreen" => FarbeGruen,
      "brushBlue" => FarbeBlau,
      _ => Stiftfarbe
    };
  }

  /// <summary>
  /// An unknown name leaves the background untouched; a known one always builds a new brush.
  /// </summary>
  public void UntergrundWaehlen(string name)
  {
    Color? farbe = name switch
    {
      "backgroundBrushWhite" => FarbeWeiss,
      "backgroundBrushDarkGray" => FarbeDunkelgrau,
      "backgroundBrushBlack" => FarbeSchwarz,
      "backgroundBrushDarkGreen" => FarbeDunkelgruen,
      "backgroundBrushOrange" => FarbeOrange,
      "backgroundBrushDarkCyan" => FarbeDunkelcyan,
      "backgroundBrushMagenta" => FarbeMagenta,
      _ => null
    };

    if (farbe is not { } f)
    {
      return;
    }

    Untergrund = new SolidColorBrush(f);
  }

  /// <summary>
  /// Pressing twice returns to Zeichnen; pressing while the other eraser is active switches
  /// straight to this one.
  /// </summary>
  public void StrichRadiererUmschalten()
  {
    Modus = Modus == Zeichenmodus.StrichRadierer ? Zeichenmodus.Zeichnen : Zeichenmodus.StrichRadierer;
  }

  public void PunktRadiererUmschalten()
  {
    Modus = Modus == Zeichenmodus.PunktRadierer ? Zeichenmodus.Zeichnen : Zeichenmodus.PunktRadierer;
  }

  /// <summary>
  /// Calligraphy uses a flat nib, 12.5 wide and 25 high; only the highlighter sets IstLeuchtstift.
  /// </summary>
  public void FederBleistiftWaehlen() => FederSetzen(FederBleistift, FederBleistift, false);
  public void FederKalligrafieWaehlen() => FederSetzen(12.5, FederKalligrafie, false);
  public void FederMarkerWaehlen() => FederSetzen(FederMarker, FederMarker, false);
  public void FederLeuchtstiftWaehlen() => FederSetzen(FederLeuchtstift, FederLeuchtstift, true);

  /// <summary>
  /// Choosing any pen leaves eraser mode first, so the eraser buttons drop their highlight along
  /// with the new pen's.
  /// </summary>
  private void FederSetzen(double breite, double hoehe, bool leuchtstift)
  {
    Modus = Zeichenmodus.Zeichnen;
    Federbreite = breite;
    Federhoehe = hoehe;
    IstLeuchtstift = leuchtstift;
  }

  #endregion
}

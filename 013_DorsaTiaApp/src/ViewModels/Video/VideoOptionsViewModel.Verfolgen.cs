using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Video;

namespace DorsaTia.App.ViewModels.Video;

/// <summary>
/// Der Schalter „Fahrzeug folgen” in den Video-Optionen: Spielzeit und Hinweis rechnen mit den zusätzlichen Folgebildern.
/// </summary>
public sealed partial class VideoOptionsViewModel
{
    private double? _kurzeKanteKmNutzer;

    public bool FollowVehicle
    {
        // Not a backing field: the value is always read from the settings, so the getter needs no
        // separate state.
        get => _settings.Get(VideoFollowVehicleKey, false);
        set
        {
            // No-op when unchanged, which avoids a save and a recompute of the play time.
            if (value == FollowVehicle) return;
            Speichern(VideoFollowVehicleKey, value);
            OnPropertyChanged(nameof(FollowVehicle));
            BerechneSpielzeit();
        }
    }

    /// <summary>Vom Nutzer gesetzte kurze Kante in Kilometern; null gilt als Vorgabe.</summary>
    public double? KurzeKanteKmNutzer
    {
        get => _kurzeKanteKmNutzer;
        set { _kurzeKanteKmNutzer = value; BerechneSpielzeit(); }
    }

    /// <summary>Der wirksame Wert der kurzen Kante.</summary>
    public double VerfolgenKurzeKanteKm => VideoVerfolgung.KurzeKanteKm(_kurzeKanteKmNutzer ?? 0);

    /// <summary>
    /// Rounds up: 601 points at step 5 give 121 frames; the Math.Max guards against step 0.
    /// </summary>
    private int BilderNormal => (int)Math.Ceiling((double)_punktzahl / Math.Max(1, Geschwindigkeit?.Wert ?? 1));

    public int VerfolgenBildzahl
        => VideoFolgeplan.Bildzahl(BilderNormal, _gesamtKm, VerfolgenKurzeKanteKm);

    /// <summary>Spielzeit mit „Fahrzeug folgen”: Bildzahl samt Folgebildern durch die Bildrate.</summary>
    private TimeSpan SpielzeitVerfolgen()
        => _punktzahl <= 0 ? TimeSpan.Zero : TimeSpan.FromSeconds(VerfolgenBildzahl / Math.Max(1, Bildrate.Wert));

    /// <summary>Hinweis, wenn „Fahrzeug folgen” die Geschwindigkeit verringert.</summary>
    private string _verfolgenHinweis = string.Empty;
    public string VerfolgenHinweis { get => _verfolgenHinweis; private set => SetProperty(ref _verfolgenHinweis, value); }

    private void AktualisiereVerfolgenHinweis()
    {
        // Called from the constructor before the speed list exists, so it returns early until both
        // are set.
        if (Geschwindigkeiten == null || Geschwindigkeit == null) return;
        // The hint appears only when following adds frames beyond the normal count, with a floor
        // of 2.
        VerfolgenHinweis = FollowVehicle && _punktzahl > 0 && VerfolgenBildzahl > Math.Max(2, BilderNormal)
            ? Loc.Instance["Vab_Hint_FollowSpeedReduced"]
            : string.Empty;
    }
}

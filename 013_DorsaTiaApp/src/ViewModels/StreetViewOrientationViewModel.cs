using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels
{
    /// <summary>
    /// Orientierungs-Spur des Street-View-Tabs: die Spur unten am Viewer, der
    /// Schieberegler (-180..+180) und die Nadel-Anzeige, samt Ziehsperre und
    /// Schutz gegen Rueckkopplung bei Werten von aussen.
    /// </summary>
    public sealed partial class StreetViewOrientationViewModel : ObservableObject
    {
        /// <summary>
        /// Feste Breite der Spur in Pixeln.
        /// </summary>
        public const double SpurBreite = 400.0;

        [ObservableProperty]
        private bool _isVisible;

        /// <summary>
        /// Null means no orientation is known; the text is then empty and the needle and slider
        /// show 0.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(AngleText))]
        [NotifyPropertyChangedFor(nameof(AngleForGlyph))]
        private int? _angle;

        /// <summary>
        /// While set, outside bearings are ignored so the viewer cannot pull the slider from under
        /// the user's hand.
        /// </summary>
        private bool _isSliderDragging;
        /// <summary>
        /// Marks that Angle is being set from outside, so a drag ending in between does not echo
        /// the value back as a user commit.
        /// </summary>
        private bool _isApplyingFromOutside;

        /// <summary>Meldet den Kurs, wenn das Ziehen des Reglers endet.</summary>
        public event Action<double>? BearingCommitted;

        public string AngleText => Angle is int wert ? $"{wert}°" : string.Empty;

        public double AngleForGlyph => Angle ?? 0;

        /// <summary>Die Breite des linken Spurteils, proportional zum
        /// Reglerwert.</summary>
        public double SpurLinksBreite => Math.Clamp((SliderValue + 180.0) / 360.0, 0.0, 1.0) * SpurBreite;

        /// <summary>Der Reglerwert; gesetzt wird der auf ganze Grad gerundete
        /// Winkel.</summary>
        public double SliderValue
        {
            get => Angle ?? 0;
            set
            {
                // Rounding to whole degrees means small slider moves within one degree raise no
                // change notifications.
                int wert = (int)Math.Round(value);

                if (Angle == wert)
                {
                    return;
                }

                // SliderValue and SpurLinksBreite are computed from Angle, so their changes must
                // be raised by hand.
                Angle = (int)Math.Round(value);
                OnPropertyChanged(nameof(SliderValue));
                OnPropertyChanged(nameof(SpurLinksBreite));
            }
        }

        public void BeginDrag() => _isSliderDragging = true;

        public void EndDrag()
        {
            // EndDrag without a BeginDrag does nothing, so a stray release fires no commit.
            if (!_isSliderDragging)
            {
                return;
            }

            _isSliderDragging = false;

            if (_isApplyingFromOutside)
            {
                return;
            }

            // The slider range -180..+180 is turned back into 0..360; for example -45 commits as
            // 315.
            BearingCommitted?.Invoke(StreetViewUrlParser.FromSliderAngle(Angle ?? 0));
        }

        /// <summary>Kurs von aussen, etwa vom Viewer. Waehrend des Ziehens
        /// gesperrt.</summary>
        public void ApplyBearing(double bearing)
        {
            // A bearing arriving mid-drag is dropped, not queued; the next outside value after the
            // drag wins.
            if (_isSliderDragging)
            {
                return;
            }

            _isApplyingFromOutside = true;
            try
            {
                Angle = StreetViewUrlParser.ToSliderAngle(bearing);
                OnPropertyChanged(nameof(SliderValue));
                OnPropertyChanged(nameof(SpurLinksBreite));
            }
            finally
            {
                _isApplyingFromOutside = false;
            }
        }

        /// <summary>Keine Orientierung vorhanden: der vorige Wert wird
        /// verworfen.</summary>
        public void Clear()
        {
            _isApplyingFromOutside = true;
            try
            {
                Angle = null;
                OnPropertyChanged(nameof(SliderValue));
                OnPropertyChanged(nameof(SpurLinksBreite));
            }
            finally
            {
                _isApplyingFromOutside = false;
            }
        }
    }
}

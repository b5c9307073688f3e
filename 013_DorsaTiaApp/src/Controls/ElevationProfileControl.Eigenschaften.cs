using Avalonia;
using Avalonia.Media;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Controls
{
    // Eigenschaften, Zeichenmittel und Zustand des Hoehenprofils; gesetzt im statischen Konstruktor.
    public partial class ElevationProfileControl
    {
        public static readonly StyledProperty<ElevationProfileViewModel?> ProfileProperty;
        public static readonly StyledProperty<int> MarkerIndexProperty;
        public static readonly StyledProperty<string?> WatermarkTextProperty;

        /// <summary>
        /// Linker Rand fuer die Hoehenbeschriftung. Das Gitter teilt die Zeichenflaeche in
        /// Hundertstel dieses Werts (i = 0..100), deshalb ist er 100.
        /// </summary>
        private const double MarginLeft = 100.0;

        /// <summary>Oberer Rand; rechts und unten bleiben je 50 fuer die Beschriftung.</summary>
        private const double MarginTop = 50.0;

        private static readonly IBrush Grundflaeche;
        private static readonly IBrush Zeichenflaeche;
        private static readonly IPen GitterWaagerecht;
        private static readonly IPen GitterSenkrecht;
        private static readonly IBrush Beschriftung;
        private static readonly IPen Kurve;
        private static readonly IPen HoverLinie;
        private static readonly IPen HoverRand;
        private static readonly IBrush HoverLabelHintergrund;
        private static readonly IBrush Wasserzeichen;

        /// <summary>Das Profil, an dessen PropertyChanged das Steuerelement haengt.</summary>
        private ElevationProfileViewModel? _subscribed;

        /// <summary>Ob die Hover-Markierung gerade gezeigt wird.</summary>
        private bool _hoverSichtbar;
    }
}

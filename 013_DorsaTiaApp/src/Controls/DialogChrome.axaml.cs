/*
 * Provides a custom window frame for borderless Avalonia dialogs, with dragging, closing, a title
 * double-click event and a content-area header shown when the title bar is hidden. OnApplyTemplate
 * connects the template parts to the pointer, double-tap and close handlers. Once the control is
 * in the visual tree, ZoomAnschliessen finds the hosting window and MasseMerken records its size
 * at zoom 1. ZoomAnwenden then scales the zoom host and resizes the window whenever the
 * UiScaleProvider scale changes, limited by the monitor's working area. GrundmassNachfuehren
 * converts size changes made by the user back into that zoom-1 size, and ZoomLoesen unsubscribes
 * on detach or close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using DorsaTia.App.Services;

namespace DorsaTia.App.Controls
{
    /// <summary>
    /// Gemeinsamer Rahmen für Dialogfenster mit eigener Titelleiste. Der
    /// Dialoginhalt liegt im <see cref="ContentControl.Content"/>-Slot; für Extras im
    /// Titelbereich gibt es <see cref="TitleBarContent"/>. Das Fenster muss
    /// SystemDecorations=None gesetzt haben — der Rahmen sorgt dann für Verschieben
    /// und Schließen über das Kreuz.
    /// </summary>
    [TemplatePart("PART_Root", typeof(Border))]
    [TemplatePart("PART_Surface", typeof(Border))]
    [TemplatePart("PART_CloseButton", typeof(Button))]
    public partial class DialogChrome : ContentControl
    {
        /// <summary>
        /// Template part names looked up in OnApplyTemplate; a part that is missing from the
        /// template is simply left null, and the feature tied to it stays inactive.
        /// </summary>
        private const string PartRoot = "PART_Root";
        private const string PartTitleBar = "PART_TitleBar";
        private const string PartSurface = "PART_Surface";
        private const string PartZoomHost = "PART_ZoomHost";
        private const string PartCloseButton = "PART_CloseButton";

        /// <summary>
        /// Current template parts, kept so their handlers can be removed again when the template is
        /// applied anew.
        /// </summary>
        private Border? _root;
        private Border? _surface;
        private Button? _closeButton;

        /// <summary>
        /// Standard-Titelleiste zeigen.
        /// </summary>
        public static readonly StyledProperty<bool> ShowTitleBarProperty =
            AvaloniaProperty.Register<DialogChrome, bool>(nameof(ShowTitleBar), defaultValue: true);

        public bool ShowTitleBar
        {
            get => GetValue(ShowTitleBarProperty);
            set => SetValue(ShowTitleBarProperty, value);
        }

        /// <summary>
        /// Untertitel unter dem inneren Dialogtitel. Erscheint nur, wenn die Titelleiste
        /// ausgeblendet ist — dann wird er als Inhaltsüberschrift angezeigt.
        /// </summary>
        public static readonly StyledProperty<string?> DialogSubtitleProperty =
            AvaloniaProperty.Register<DialogChrome, string?>(nameof(DialogSubtitle));

        public string? DialogSubtitle
        {
            get => GetValue(DialogSubtitleProperty);
            set => SetValue(DialogSubtitleProperty, value);
        }

        /// <summary>
        /// Eigener Inhalt der Dialog-Überschrift (ersetzt die Zeile aus Titel und Untertitel).
        /// </summary>
        public static readonly StyledProperty<object?> HeaderContentProperty =
            AvaloniaProperty.Register<DialogChrome, object?>(nameof(HeaderContent));

        public object? HeaderContent
        {
            get => GetValue(HeaderContentProperty);
            set => SetValue(HeaderContentProperty, value);
        }

        /// <summary>
        /// Abstand der Dialog-Überschrift vom Fensterrand.
        /// </summary>
        public static readonly StyledProperty<Avalonia.Thickness> HeaderMarginProperty =
            AvaloniaProperty.Register<DialogChrome, Avalonia.Thickness>(
                nameof(HeaderMargin),
                new Avalonia.Thickness(30, 26, 30, 10));

        public Avalonia.Thickness HeaderMargin
        {
            get => GetValue(HeaderMarginProperty);
            set => SetValue(HeaderMarginProperty, value);
        }

        /// <summary>
        /// Zeigt die Überschrift im Inhaltsbereich, wenn die Titelleiste ausgeblendet ist.
        /// </summary>
        public static readonly DirectProperty<DialogChrome, bool> HasContentHeaderProperty =
            AvaloniaProperty.RegisterDirect<DialogChrome, bool>(
                nameof(HasContentHeader),
                o => o.HasContentHeader);

        /// <summary>
        /// Backing field of the read-only direct property, so the template can bind to it while
        /// only OnPropertyChanged sets it.
        /// </summary>
        private bool _hasContentHeader;

        public bool HasContentHeader
        {
            get => _hasContentHeader;
            private set => SetAndRaise(HasContentHeaderProperty, ref _hasContentHeader, value);
        }

        /// <summary>
        /// Recomputes HasContentHeader when any of its three inputs changes; any other property
        /// change leaves it untouched, so it keeps its default false until one of them is set.
        /// </summary>
        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ShowTitleBarProperty
                || change.Property == DialogTitleProperty
                || change.Property == DialogSubtitleProperty)
            {
                // True only when the title bar is hidden and a title or subtitle is present:
                // ShowTitleBar=false with DialogTitle "X" gives true, while ShowTitleBar=true
                // gives false whatever the texts are.
                HasContentHeader = !ShowTitleBar
                    && (!string.IsNullOrEmpty(DialogTitle) || !string.IsNullOrEmpty(DialogSubtitle));
            }
        }

        /// <summary>
        /// Überschrift des Dialogs. Ist die Standard-Titelleiste ausgeblendet, erscheint
        /// der Titel im Inhaltsbereich.
        /// </summary>
        public static readonly StyledProperty<string?> DialogTitleProperty =
            AvaloniaProperty.Register<DialogChrome, string?>(nameof(DialogTitle));

        public string? DialogTitle
        {
            get => GetValue(DialogTitleProperty);
            set => SetValue(DialogTitleProperty, value);
        }

        /// <summary>
        /// Glyph vor dem Titel (z. B. "⚙" in den Einstellungen); leer = kein Symbol.
        /// </summary>
        public static readonly StyledProperty<string?> TitleGlyphProperty =
            AvaloniaProperty.Register<DialogChrome, string?>(nameof(TitleGlyph));

        public string? TitleGlyph
        {
            get => GetValue(TitleGlyphProperty);
            set => SetValue(TitleGlyphProperty, value);
        }

        /// <summary>
        /// Schriftgröße des Titelbereich-Glyphs vor dem Titel.
        /// </summary>
        public static readonly StyledProperty<double> TitleGlyphFontSizeProperty =
            AvaloniaProperty.Register<DialogChrome, double>(nameof(TitleGlyphFontSize), defaultValue: 16.0);

        public double TitleGlyphFontSize
        {
            get => GetValue(TitleGlyphFontSizeProperty);
            set => SetValue(TitleGlyphFontSizeProperty, value);
        }

        /// <summary>
        /// Abstand des Glyphs im Titelbereich.
        /// </summary>
        public static readonly StyledProperty<Thickness> TitleGlyphMarginProperty =
            AvaloniaProperty.Register<DialogChrome, Thickness>(nameof(TitleGlyphMargin),
                defaultValue: new Thickness(14, 0, 0, 0));

        public Thickness TitleGlyphMargin
        {
            get => GetValue(TitleGlyphMarginProperty);
            set => SetValue(TitleGlyphMarginProperty, value);
        }

        /// <summary>
        /// Breite des Glyph-Slots; NaN (Standard) = automatische Breite.
        /// </summary>
        public static readonly StyledProperty<double> TitleGlyphWidthProperty =
            AvaloniaProperty.Register<DialogChrome, double>(nameof(TitleGlyphWidth), defaultValue: double.NaN);

        public double TitleGlyphWidth
        {
            get => GetValue(TitleGlyphWidthProperty);
            set => SetValue(TitleGlyphWidthProperty, value);
        }

        /// <summary>
        /// Alternative zum Glyph: jedes Avalonia-Steuerelement (z. B. ein Icons.xaml-
        /// PathIcon in Titelfarbe). Hat Vorrang vor <see cref="TitleGlyph"/>.
        /// </summary>
        public static readonly StyledProperty<object?> TitleIconProperty =
            AvaloniaProperty.Register<DialogChrome, object?>(nameof(TitleIcon));

        public object? TitleIcon
        {
            get => GetValue(TitleIconProperty);
            set => SetValue(TitleIconProperty, value);
        }

        /// <summary>
        /// Rechts neben dem Titel, vor dem Schließen-Kreuz:
        /// z. B. ein Statustext in den Einstellungen.
        /// </summary>
        public static readonly StyledProperty<object?> TitleBarContentProperty =
            AvaloniaProperty.Register<DialogChrome, object?>(nameof(TitleBarContent));

        public object? TitleBarContent
        {
            get => GetValue(TitleBarContentProperty);
            set => SetValue(TitleBarContentProperty, value);
        }

        /// <summary>
        /// Höhe der Titelleiste.
        /// </summary>
        public static readonly StyledProperty<double> TitleBarHeightProperty =
            AvaloniaProperty.Register<DialogChrome, double>(nameof(TitleBarHeight), defaultValue: 42.0);

        public double TitleBarHeight
        {
            get => GetValue(TitleBarHeightProperty);
            set => SetValue(TitleBarHeightProperty, value);
        }

        /// <summary>
        /// Farbe des Titels — überstimmbar je Dialog.
        /// </summary>
        public static readonly StyledProperty<IBrush?> TitleForegroundProperty =
            AvaloniaProperty.Register<DialogChrome, IBrush?>(nameof(TitleForeground),
                defaultValue: Brushes.WhiteSmoke);

        public IBrush? TitleForeground
        {
            get => GetValue(TitleForegroundProperty);
            set => SetValue(TitleForegroundProperty, value);
        }

        /// <summary>
        /// Farbe des Titelbereich-Glyphs vor dem Titel.
        /// </summary>
        public static readonly StyledProperty<IBrush?> GlyphForegroundProperty =
            AvaloniaProperty.Register<DialogChrome, IBrush?>(nameof(GlyphForeground),
                defaultValue: Brushes.Orange);

        public IBrush? GlyphForeground
        {
            get => GetValue(GlyphForegroundProperty);
            set => SetValue(GlyphForegroundProperty, value);
        }

        /// <summary>
        /// Schriftgröße des Titels in der Titelleiste.
        /// </summary>
        public static readonly StyledProperty<double> TitleFontSizeProperty =
            AvaloniaProperty.Register<DialogChrome, double>(nameof(TitleFontSize), defaultValue: 16.0);

        public double TitleFontSize
        {
            get => GetValue(TitleFontSizeProperty);
            set => SetValue(TitleFontSizeProperty, value);
        }

        /// <summary>
        /// Schriftstärke des Titels.
        /// </summary>
        public static readonly StyledProperty<FontWeight> TitleFontWeightProperty =
            AvaloniaProperty.Register<DialogChrome, FontWeight>(nameof(TitleFontWeight),
                defaultValue: FontWeight.Normal);

        public FontWeight TitleFontWeight
        {
            get => GetValue(TitleFontWeightProperty);
            set => SetValue(TitleFontWeightProperty, value);
        }

        /// <summary>
        /// Schließen-Kreuz anzeigen (Standard: ja) — für Hauptfenster ohne Schließweg auf false schalten.
        /// </summary>
        public static readonly StyledProperty<bool> ShowCloseButtonProperty =
            AvaloniaProperty.Register<DialogChrome, bool>(nameof(ShowCloseButton), defaultValue: true);

        public bool ShowCloseButton
        {
            get => GetValue(ShowCloseButtonProperty);
            set => SetValue(ShowCloseButtonProperty, value);
        }

        /// <summary>
        /// Tooltip des Schließen-Kreuzes; leer = kein Tooltip.
        /// </summary>
        public static readonly StyledProperty<string?> CloseToolTipProperty =
            AvaloniaProperty.Register<DialogChrome, string?>(nameof(CloseToolTip));

        public string? CloseToolTip
        {
            get => GetValue(CloseToolTipProperty);
            set => SetValue(CloseToolTipProperty, value);
        }

        /// <summary>
        /// Abfangbares Routed-Event: wird das Event als Handled markiert, bleibt das
        /// Fenster offen (z. B. weil der Task läuft); sonst schließt der Rahmen das Fenster.
        /// </summary>
        public static readonly RoutedEvent<RoutedEventArgs> CloseRequestedEvent =
            RoutedEvent.Register<DialogChrome, RoutedEventArgs>(nameof(CloseRequested), RoutingStrategies.Bubble);

        public event EventHandler<RoutedEventArgs>? CloseRequested
        {
            add => AddHandler(CloseRequestedEvent, value);
            remove => RemoveHandler(CloseRequestedEvent, value);
        }

        /// <summary>
        /// Doppelklick auf die Titelleiste (außerhalb von Knöpfen).
        /// </summary>
        public static readonly RoutedEvent<RoutedEventArgs> TitleBarDoubleTappedEvent =
            RoutedEvent.Register<DialogChrome, RoutedEventArgs>(nameof(TitleBarDoubleTapped), RoutingStrategies.Bubble);

        public event EventHandler<RoutedEventArgs>? TitleBarDoubleTapped
        {
            add => AddHandler(TitleBarDoubleTappedEvent, value);
            remove => RemoveHandler(TitleBarDoubleTappedEvent, value);
        }

        /// <summary>
        /// Effektiver Zoom des Dialogs: die eingestellte UI-Skalierung, verkleinert,
        /// wenn der Monitor für den Dialog zu klein ist.
        /// </summary>
        public static readonly StyledProperty<double> EffektiverZoomProperty =
            AvaloniaProperty.Register<DialogChrome, double>(nameof(EffektiverZoom), defaultValue: 1.0);

        /// <summary>
        /// Written by ZoomAnwenden with the factor actually applied, which may be lower than the UI
        /// scale; GrundmassNachfuehren reads it back to undo the zoom.
        /// </summary>
        public double EffektiverZoom
        {
            get => GetValue(EffektiverZoomProperty);
            set => SetValue(EffektiverZoomProperty, value);
        }

        /// <summary>
        /// Window whose size follows the zoom; null while the control is detached or when no window
        /// was found.
        /// </summary>
        private Window? _zoomFenster;
        /// <summary>
        /// Window size at zoom 1, title bar included; it stays null for SizeToContent windows,
        /// which turns zooming off for them entirely.
        /// </summary>
        private Size? _groesseBeiHundert;
        /// <summary>
        /// Window minimum size at zoom 1, with NaN stored as 0, scaled together with the size in
        /// ZoomAnwenden.
        /// </summary>
        private Size? _mindestmassBeiHundert;

        /// <summary>
        /// Rein anzeigende Elemente und Panels, durch die hindurch ein Klick das Fenster verschiebt.
        /// </summary>
        private static readonly HashSet<Type> DurchlaessigeHuellen = new HashSet<Type>
        {
            typeof(Panel),
            typeof(Grid),
            typeof(StackPanel),
            typeof(DockPanel),
            typeof(Canvas),
            typeof(WrapPanel),
            typeof(RelativePanel),
            typeof(Border),
            typeof(Decorator),
            typeof(ContentPresenter),
            typeof(Viewbox),
            typeof(TextBlock),
            typeof(Image),
            typeof(Avalonia.Controls.Shapes.Path),
            typeof(Rectangle),
            typeof(Ellipse),
            typeof(Line),
            typeof(Polygon),
            typeof(Polyline),
        };

        /// <summary>
        /// Returns early if a window is already attached, so repeated attach calls do not add the
        /// event handlers a second time.
        /// </summary>
        private void ZoomAnschliessen()
        {
            if (_zoomFenster != null) return;
            // Searches the visual ancestors first and falls back to the top level, which covers
            // the case where the chrome is the window's direct content.
            _zoomFenster = this.FindAncestorOfType<Window>() ?? TopLevel.GetTopLevel(this) as Window;
            if (_zoomFenster == null) return;

            UiScaleProvider.Instance.PropertyChanged += OnUiScaleChanged;
            // Closing the window detaches zoom handling so the singleton UiScaleProvider no longer
            // calls into this control.
            _zoomFenster.Closed += (_, _) => ZoomLoesen();
            _zoomFenster.SizeChanged += (_, _) => GrundmassNachfuehren();
            MasseMerken();
            // A window that is not loaded yet may report no usable Bounds, so the measuring is
            // tried again on Opened before the zoom is applied.
            if (_zoomFenster.IsLoaded)
                ZoomAnwenden();
            else
                _zoomFenster.Opened += (_, _) =>
                {
                    // Does nothing if the first attempt already stored a size, because MasseMerken
                    // only records once.
                    MasseMerken();
                    ZoomAnwenden();
                };
        }

        /// <summary>
        /// Records the zoom-1 size a single time; later calls return at once while
        /// _groesseBeiHundert is set, which includes reattaching after ZoomLoesen, since that does
        /// not reset it.
        /// </summary>
        private void MasseMerken()
        {
            if (_zoomFenster is null || _groesseBeiHundert is not null)
                return;

            // SizeToContent-Fenster (Hinweisdialog, MessageBox) passen ihre Größe
            // selbst an den Inhalt an — für sie wird kein Grundmaß gemerkt.
            if (_zoomFenster.SizeToContent != SizeToContent.Manual)
                return;

            // An explicit Width or Height wins; if unset (NaN) the current layout size is used,
            // and a zero or negative result means nothing is recorded yet.
            var breite = !double.IsNaN(_zoomFenster.Width) ? _zoomFenster.Width : _zoomFenster.Bounds.Width;
            var hoehe = !double.IsNaN(_zoomFenster.Height) ? _zoomFenster.Height : _zoomFenster.Bounds.Height;
            if (breite <= 0 || hoehe <= 0)
                return;

            // Assumes the current size corresponds to zoom 1, which holds because this runs before
            // ZoomAnwenden has resized the window.
            _groesseBeiHundert = new Size(breite, hoehe);
            _mindestmassBeiHundert = new Size(
                double.IsNaN(_zoomFenster.MinWidth) ? 0 : _zoomFenster.MinWidth,
                double.IsNaN(_zoomFenster.MinHeight) ? 0 : _zoomFenster.MinHeight);
            DebugLog.Write($"[DialogZoom] {_zoomFenster.GetType().Name}: Grundmass {breite:F0}x{hoehe:F0}, " +
                           $"Mindestmass {_mindestmassBeiHundert.Value.Width:F0}x{_mindestmassBeiHundert.Value.Height:F0}");
        }

        /// <summary>
        /// Only the scale subscription and the window reference are dropped; the recorded zoom-1
        /// sizes are kept.
        /// </summary>
        private void ZoomLoesen()
        {
            UiScaleProvider.Instance.PropertyChanged -= OnUiScaleChanged;
            _zoomFenster = null;
        }

        /// <summary>
        /// Hat der Benutzer das Fenster gezogen, wird das aktuelle Maß auf den Zoom 1 zurückgerechnet und behalten.
        /// </summary>
        private void GrundmassNachfuehren()
        {
            // Without a recorded zoom-1 size there is nothing to update, so SizeToContent windows
            // are ignored here.
            if (_zoomFenster is null || _groesseBeiHundert is not { } basis)
                return;

            try
            {
                // A zoom of 0 or below is treated as 1 so the division further down cannot divide
                // by zero.
                var zoom = EffektiverZoom <= 0 ? 1 : EffektiverZoom;
                var titelhoehe = ShowTitleBar ? TitleBarHeight : 0;
                // Ungültige Höhe als 0 behandeln
                if (double.IsNaN(titelhoehe) || titelhoehe < 0)
                    titelhoehe = 0;

                var anzeigebreite = basis.Width * zoom;
                // The title bar height is not scaled: basis 600x442, title bar 42, zoom 1.5 gives
                // an expected size of 900 x (42 + 400·1.5) = 900x642.
                var anzeigehoehe = titelhoehe + Math.Max(1, basis.Height - titelhoehe) * zoom;
                var breite = _zoomFenster.Bounds.Width;
                var hoehe = _zoomFenster.Bounds.Height;
                if (breite <= 0 || hoehe <= 0)
                    return;

                // Sizes within 2 pixels of the expected zoomed size count as the window's own echo
                // of ZoomAnwenden and are not stored.
                if (Math.Abs(breite - anzeigebreite) < 2 && Math.Abs(hoehe - anzeigehoehe) < 2)
                    return;

                // A user resize to 1050x792 at zoom 1.5 (title bar 42) becomes a zoom-1 size of
                // 700 x (42 + 750/1.5) = 700x542, so the next scale change keeps the user's size.
                _groesseBeiHundert = new Size(breite / zoom, titelhoehe + (hoehe - titelhoehe) / zoom);
            }
            catch (Exception ex)
            {
                DebugLog.Write("DialogChrome.GrundmassNachfuehren failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Reacts only to changes of Scale; the provider may raise the event off the UI thread, so
        /// the work is posted to the dispatcher because window properties may only be set there.
        /// </summary>
        private void OnUiScaleChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(UiScaleProvider.Scale))
                return;
            if (!Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(ZoomAnwenden);
                return;
            }
            ZoomAnwenden();
        }

        /// <summary>
        /// Computes the factor, stores it in EffektiverZoom, scales the zoom host, then sets the
        /// minimum size before the size, so the new size is not held back by an old minimum.
        /// </summary>
        private void ZoomAnwenden()
        {
            if (_zoomFenster is null || _groesseBeiHundert is not { } basis)
                return;

            try
            {
                var ziel = UiScaleProvider.Instance.Scale;
                if (ziel <= 0)
                    return;

                // RenderScaling converts the monitor's physical working area into the window's
                // logical units; a value of 0 or below is treated as 1.
                var faktor = _zoomFenster.RenderScaling <= 0 ? 1 : _zoomFenster.RenderScaling;
                var monitor = _zoomFenster.Screens?.ScreenFromWindow(_zoomFenster)?.WorkingArea;
                var titelhoehe = ShowTitleBar ? TitleBarHeight : 0;
                // Ungültige Höhe als 0 behandeln
                if (double.IsNaN(titelhoehe) || titelhoehe < 0)
                    titelhoehe = 0;
                var inhaltshoehe = Math.Max(1, basis.Height - titelhoehe);
                var wert = ziel;
                // Without screen information the requested scale is used unchanged.
                if (monitor is { } arbeitsflaeche && basis.Width > 0 && inhaltshoehe > 0)
                {
                    // Leaves a 20-unit margin on both axes, and also room for the unscaled title
                    // bar on the vertical axis.
                    var maxBreite = arbeitsflaeche.Width / faktor - 20;
                    var maxHoehe = arbeitsflaeche.Height / faktor - 20 - titelhoehe;
                    var passender = Math.Min(maxBreite / basis.Width, maxHoehe / inhaltshoehe);
                    // The result never exceeds the requested scale and never drops below
                    // min(scale, 1). Example with basis 600x442, title bar 42, scale 1.5 on a
                    // 1024x600 work area: maxHeight 538 / 400 = 1.345 and maxWidth 1004 / 600 =
                    // 1.673, so the factor is 1.345. If the fit were only 0.8, the factor would be
                    // max(0.8, 1) = 1 and the window could exceed the screen.
                    wert = Math.Min(ziel, Math.Max(passender, Math.Min(ziel, 1)));
                }

                EffektiverZoom = wert;
                // The content is scaled through a layout transform only when the zoom host is a
                // LayoutTransformControl; any other host type leaves the content unscaled while
                // the window is still resized.
                if (_zoomHost is LayoutTransformControl controlZoom)
                    controlZoom.LayoutTransform = new ScaleTransform(wert, wert);

                if (_mindestmassBeiHundert is { } mindestmass)
                {
                    // The minimum size is scaled like the size: the width by the factor, and for
                    // the height only the part below the title bar.
                    _zoomFenster.MinWidth = mindestmass.Width * wert;
                    _zoomFenster.MinHeight = titelhoehe + Math.Max(0, mindestmass.Height - titelhoehe) * wert;
                }

                // With a factor of 1.345, basis 600x442 and title bar 42, the window becomes 807
                // wide and 42 + 400·1.345 = 580 high.
                _zoomFenster.Width = basis.Width * wert;
                _zoomFenster.Height = titelhoehe + inhaltshoehe * wert;
            }
            catch (Exception ex)
            {
                DebugLog.Write($"DialogChrome.ZoomAnwenden failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Zoom handling starts on attach because the hosting window can only be found once the
        /// control is in a visual tree.
        /// </summary>
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            ZoomAnschliessen();
        }

        /// <summary>
        /// Detaching from the tree unsubscribes from the scale provider.
        /// </summary>
        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            ZoomLoesen();
        }

        /// <summary>
        /// Removing each handler from the previous part before looking up the new one ensures that
        /// re-templating never leaves two subscriptions or a handler on a discarded element.
        /// </summary>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            if (_titleBar is not null)
                _titleBar.DoubleTapped -= OnTitleBarDoubleTapped;
            _titleBar = e.NameScope.Find<Panel>(PartTitleBar);
            if (_titleBar is not null)
                _titleBar.DoubleTapped += OnTitleBarDoubleTapped;

            // The surface and the zoom host are not given their own handlers; they are only
            // compared against in the drag walk and used by ZoomAnwenden.
            _surface = e.NameScope.Find<Border>(PartSurface);
            _zoomHost = e.NameScope.Find<Control>(PartZoomHost);

            if (_root is not null)
                _root.PointerPressed -= OnChromePointerPressed;
            // The pointer handler sits only on the root border; presses on the title bar and the
            // surface reach it by bubbling up, and the drag walk tells the three apart.
            _root = e.NameScope.Find<Border>(PartRoot);
            if (_root is not null)
                _root.PointerPressed += OnChromePointerPressed;

            if (_closeButton is not null)
                _closeButton.Click -= OnCloseButtonClick;
            _closeButton = e.NameScope.Find<Button>(PartCloseButton);
            if (_closeButton is not null)
                _closeButton.Click += OnCloseButtonClick;
        }

        /// <summary>
        /// Verschieben-Drag für die Drag-Flächen im Rahmen (Titelleiste, Inhaltszone,
        /// Außenring). Verschoben wird nur, wenn zwischen dem getroffenen Element und der
        /// Drag-Fläche ausschließlich durchlässige Hüllen liegen (Panels, Rahmen, Texte,
        /// Bilder, Formen); Knöpfe, Eingabefelder, Listen usw. bleiben normal bedienbar.
        /// </summary>
        private void OnChromePointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only a left-button press starts a move; any other button falls through to normal
            // handling.
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                return;
            if (e.Source is not Visual quelle)
                return;

            // Walks from the element that was hit up toward the root: reaching a drag surface
            // starts the move, and the first element that is not a permeable wrapper ends the walk
            // without moving.
            for (Visual? v = quelle; v != null; v = v.GetVisualParent())
            {
                if (v == _titleBar || v == _surface || v == _root)
                {
                    // BeginMoveDrag is called only when the visual root is a Window; in any other
                    // host the press is consumed by the walk but does nothing.
                    if (VisualRoot is Window win)
                        win.BeginMoveDrag(e);
                    return;
                }

                if (!DurchlaessigeHuellen.Contains(v.GetType()))
                    return;
            }
        }

        /// <summary>
        /// Doppelklick auf die Titelleiste löst <see cref="TitleBarDoubleTapped"/> aus — außer
        /// die Quelle sitzt auf einem Knopf; dann wird der Doppelklick nur verschluckt.
        /// </summary>
        private void OnTitleBarDoubleTapped(object? sender, TappedEventArgs e)
        {
            // A double-click on a button inside the title bar is marked handled, so it neither
            // raises TitleBarDoubleTapped nor bubbles further.
            if (e.Source is Control quelle && SitztAufKnopf(quelle))
            {
                e.Handled = true;
                return;
            }

            RaiseEvent(new RoutedEventArgs(TitleBarDoubleTappedEvent, this));
        }

        private bool SitztAufKnopf(Control quelle)
        {
            // Stops at the title bar itself, so a Button that contains the whole title bar does
            // not count.
            for (Visual? v = quelle; v is not null && v != _titleBar; v = v.GetVisualParent())
                if (v is Button)
                    return true;
            return false;
        }

        /// <summary>
        /// CloseRequested is raised first; the window is closed only if no handler set Handled and
        /// the visual root is a Window.
        /// </summary>
        private void OnCloseButtonClick(object? sender, RoutedEventArgs e)
        {
            var zusatz = new RoutedEventArgs(CloseRequestedEvent, this);
            RaiseEvent(zusatz);
            // Handled is read from the same args instance that was raised, so a handler that sets
            // it keeps the window open.
            if (!zusatz.Handled && VisualRoot is Window win)
                win.Close();
        }

    }
}

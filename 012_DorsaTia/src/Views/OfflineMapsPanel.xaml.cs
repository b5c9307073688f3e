namespace DorsaTia.Views
{
  using System;
  using System.Windows;
  using DorsaTia.ViewModels;

  /// <summary>
  /// Reusable panel that binds to a <see cref="OfflineMapsViewModel"/>.
  /// Intended to be embedded in containers like a window, expander,
  /// dockable tool pane or side panel.
  /// </summary>
  public partial class OfflineMapsPanel
  {
    /// <summary>
    /// Backing store for the <see cref="Maps"/> property.
    /// </summary>
    public static readonly DependencyProperty MapsProperty = DependencyProperty.Register(
      "Maps",
      typeof(OfflineMapsViewModel),
      typeof(OfflineMapsPanel),
      new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the view-model backing the panel. The caller is
    /// responsible for preloading the data before assigning it here.
    /// </summary>
    public OfflineMapsViewModel Maps
    {
      // Returns null until a caller assigns a view-model; the default metadata is null and nothing
      // here creates one.
      get { return (OfflineMapsViewModel)GetValue(MapsProperty); }
      set { SetValue(MapsProperty, value); }
    }

    /// <summary>
    /// Backing store for the <see cref="ListMaxHeight"/> property.
    /// </summary>
    public static readonly DependencyProperty ListMaxHeightProperty = DependencyProperty.Register(
      "ListMaxHeight",
      typeof(double),
      typeof(OfflineMapsPanel),
      new PropertyMetadata(OfflineMapsSection.DefaultListMaxHeight));

    /// <summary>
    /// Backing store for the <see cref="ListMinHeight"/> property.
    /// </summary>
    public static readonly DependencyProperty ListMinHeightProperty = DependencyProperty.Register(
      "ListMinHeight",
      typeof(double),
      typeof(OfflineMapsPanel),
      new PropertyMetadata(OfflineMapsSection.DefaultListMinHeight));

    /// <summary>
    /// Gets or sets the maximum height for the listing regions.
    /// Pass <see cref="Double.PositiveInfinity"/> to remove the cap and
    /// let those regions stretch to fill their host.
    /// Defaults to <c>420</c> device-independent pixels.
    /// </summary>
    public double ListMaxHeight
    {
      // The value is read back as a double, so a binding must supply a double;
      // Double.PositiveInfinity is a valid value and lifts the cap.
      get { return (double)GetValue(ListMaxHeightProperty); }
      set { SetValue(ListMaxHeightProperty, value); }
    }

    /// <summary>
    /// Gets or sets the minimum height for the listing regions, so
    /// they stay usable when the maximum is large or effectively
    /// unlocked. Defaults to <c>120</c> device-independent pixels.
    /// </summary>
    public double ListMinHeight
    {
      // Nothing here keeps the minimum at or below the maximum; a host setting both must keep that
      // order itself.
      get { return (double)GetValue(ListMinHeightProperty); }
      set { SetValue(ListMinHeightProperty, value); }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OfflineMapsPanel"/> class.
    /// </summary>
    public OfflineMapsPanel()
    {
      // Maps is not assigned here, so the panel has no data until its host sets it.
      InitializeComponent();
    }
  }
}

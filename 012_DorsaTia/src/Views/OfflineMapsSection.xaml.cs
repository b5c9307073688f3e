/*
 * Shows the filterable offline file list and keeps the list area from shrinking while a filter
 * narrows it. When the list content resizes with an empty filter, RememberUnfilteredListHeight
 * records the list's natural height, capped at ListMaxHeight, and ApplyListMinHeight turns it into
 * listHost's MinHeight, so filtered results keep the same footprint. The constructor and changes
 * to any of the three bounds properties reapply that floor, and ShowLabels forwards to the shared
 * column switch.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// The filterable file list of the offline resources, bound to the shared
    /// <see cref="OfflineMapsViewModel"/>.
    /// </summary>
    public partial class OfflineMapsSection : UserControl
    {
        public const double DefaultListMaxHeight = 420;
        public const double DefaultListMinHeight = 120;

        public static readonly DependencyProperty MapsProperty =
            DependencyProperty.Register(nameof(Maps), typeof(OfflineMapsViewModel), typeof(OfflineMapsSection),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ShowLabelsProperty =
            DependencyProperty.Register(nameof(ShowLabels), typeof(bool), typeof(OfflineMapsSection),
                new PropertyMetadata(true, OnShowLabelsChanged));

        public static readonly DependencyProperty ListMaxHeightProperty =
            DependencyProperty.Register(nameof(ListMaxHeight), typeof(double), typeof(OfflineMapsSection),
                new PropertyMetadata(DefaultListMaxHeight, OnListHeightBoundsChanged));

        public static readonly DependencyProperty ListMinHeightProperty =
            DependencyProperty.Register(nameof(ListMinHeight), typeof(double), typeof(OfflineMapsSection),
                new PropertyMetadata(DefaultListMinHeight, OnListHeightBoundsChanged));

        /// <summary>
        /// All three height properties share one callback, so a change to any of them recomputes
        /// listHost.MinHeight at once.
        /// </summary>
        public static readonly DependencyProperty KeepUnfilteredHeightProperty =
            DependencyProperty.Register(nameof(KeepUnfilteredHeight), typeof(bool), typeof(OfflineMapsSection),
                new PropertyMetadata(true, OnListHeightBoundsChanged));

        public OfflineMapsViewModel Maps
        {
            get { return (OfflineMapsViewModel)GetValue(MapsProperty); }
            set { SetValue(MapsProperty, value); }
        }

        public bool ShowLabels
        {
            get { return (bool)GetValue(ShowLabelsProperty); }
            set { SetValue(ShowLabelsProperty, value); }
        }

        /// <summary>Maximum list-area height (pixels) before it scrolls.</summary>
        public double ListMaxHeight
        {
            get { return (double)GetValue(ListMaxHeightProperty); }
            set { SetValue(ListMaxHeightProperty, value); }
        }

        /// <summary>Minimum list-area height (pixels). While the filter is
        /// empty, the unfiltered list height may raise it.</summary>
        public double ListMinHeight
        {
            get { return (double)GetValue(ListMinHeightProperty); }
            set { SetValue(ListMinHeightProperty, value); }
        }

        public bool KeepUnfilteredHeight
        {
            get { return (bool)GetValue(KeepUnfilteredHeightProperty); }
            set { SetValue(KeepUnfilteredHeightProperty, value); }
        }

        /// <summary>
        /// Zero means nothing is remembered; while a filter is active it keeps the last value
        /// measured with an empty filter.
        /// </summary>
        public double UnfilteredListHeight { get; private set; }

        public OfflineMapsSection()
        {
            InitializeComponent();
            // Applies the ListMinHeight floor right away, since property callbacks do not fire for
            // default values and listHost only exists after InitializeComponent.
            ApplyListMinHeight();
        }

        private static void OnShowLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var section = d as OfflineMapsSection;
            if (section != null)
                OfflineSectionLayout.ApplyShowLabels(section.sectionGrid, (bool)e.NewValue);
        }

        private static void OnListHeightBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var section = d as OfflineMapsSection;
            if (section != null)
                section.ApplyListMinHeight();
        }

        private void OnListContentSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RememberUnfilteredListHeight();
        }

        private void RememberUnfilteredListHeight()
        {
            // Turning KeepUnfilteredHeight off or leaving ListMaxHeight unbounded discards the
            // remembered height, so only ListMinHeight applies.
            if (!KeepUnfilteredHeight || !IsFiniteHeight(ListMaxHeight))
            {
                UnfilteredListHeight = 0;
                ApplyListMinHeight();
                return;
            }

            OfflineMapsViewModel maps = Maps;
            // With filter text present the old measurement is kept, so a shorter filtered list
            // cannot lower the remembered height.
            if (maps == null || !string.IsNullOrWhiteSpace(maps.FilterText))
                return;

            double contentHeight = offlineMapsList.ActualHeight;
            // Zero heights, as before the first layout pass, are skipped rather than remembered.
            if (contentHeight <= 0)
                return;

            // Chrome is whatever listHost adds around the scroller. Example: host 330, scroller
            // 300 and list 300 give 330; a 500-pixel list with the same chrome gives min(420, 530)
            // = 420.
            double chromeHeight = Math.Max(0, listHost.ActualHeight - listScroller.ActualHeight);
            UnfilteredListHeight = Math.Min(ListMaxHeight, contentHeight + chromeHeight);
            ApplyListMinHeight();
        }

        private void ApplyListMinHeight()
        {
            // Guards against calls made before the named element is connected.
            if (listHost == null)
                return;

            // The floor is the larger of ListMinHeight and the remembered height, then capped by a
            // finite ListMaxHeight: 120 and 330 with a maximum of 420 give 330, while a
            // ListMinHeight of 500 is cut to 420.
            double minHeight = ListMinHeight;
            if (KeepUnfilteredHeight && UnfilteredListHeight > 0)
                minHeight = Math.Max(minHeight, UnfilteredListHeight);

            if (IsFiniteHeight(ListMaxHeight))
                minHeight = Math.Min(minHeight, ListMaxHeight);

            listHost.MinHeight = minHeight;
        }

        private static bool IsFiniteHeight(double value)
        {
            // NaN, infinities and non-positive values all count as having no usable maximum.
            return !double.IsNaN(value) && !double.IsInfinity(value) && value > 0;
        }
    }
}

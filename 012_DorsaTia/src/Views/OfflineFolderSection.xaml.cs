/*
 * Hosts one folder part of the offline resources, taking the shared OfflineMapsViewModel through
 * Maps. Its ShowLabels switch works like the other offline sections: each change is passed to
 * OfflineSectionLayout.ApplyShowLabels, which widens or zeroes the first and third columns of
 * sectionGrid.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// One folder section of the offline resources, bound to the shared
    /// <see cref="OfflineMapsViewModel"/>.
    /// </summary>
    public partial class OfflineFolderSection : UserControl
    {
        public static readonly DependencyProperty MapsProperty =
            DependencyProperty.Register(nameof(Maps), typeof(OfflineMapsViewModel), typeof(OfflineFolderSection),
                new PropertyMetadata(null));

        /// <summary>
        /// No callback runs for the default true, so the initial columns come from the XAML until
        /// ShowLabels changes.
        /// </summary>
        public static readonly DependencyProperty ShowLabelsProperty =
            DependencyProperty.Register(nameof(ShowLabels), typeof(bool), typeof(OfflineFolderSection),
                new PropertyMetadata(true, OnShowLabelsChanged));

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

        public OfflineFolderSection()
        {
            InitializeComponent();
        }

        private static void OnShowLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var section = d as OfflineFolderSection;
            // The same helper serves every offline section, which keeps their column widths
            // aligned.
            if (section != null)
                OfflineSectionLayout.ApplyShowLabels(section.sectionGrid, (bool)e.NewValue);
        }
    }
}

/*
 * Hosts the extras part of the offline resources as a user control that takes the shared
 * OfflineMapsViewModel through Maps and lets its parent hide the side columns with ShowLabels. A
 * change of ShowLabels reaches OfflineSectionLayout.ApplyShowLabels, which sets the first and
 * third columns of sectionGrid to fixed widths or to zero.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// The extras section of the offline resources, bound to the shared
    /// <see cref="OfflineMapsViewModel"/>.
    /// </summary>
    public partial class OfflineExtrasSection : UserControl
    {
        public static readonly DependencyProperty MapsProperty =
            DependencyProperty.Register(nameof(Maps), typeof(OfflineMapsViewModel), typeof(OfflineExtrasSection),
                new PropertyMetadata(null));

        /// <summary>
        /// The callback runs only when the value changes away from its default true, so until then
        /// the column widths are whatever the XAML layout declares.
        /// </summary>
        public static readonly DependencyProperty ShowLabelsProperty =
            DependencyProperty.Register(nameof(ShowLabels), typeof(bool), typeof(OfflineExtrasSection),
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

        public OfflineExtrasSection()
        {
            InitializeComponent();
        }

        private static void OnShowLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var section = d as OfflineExtrasSection;
            if (section != null)
                OfflineSectionLayout.ApplyShowLabels(section.sectionGrid, (bool)e.NewValue);
        }
    }
}

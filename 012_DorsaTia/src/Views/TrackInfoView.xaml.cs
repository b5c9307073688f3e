/*
 * Switches the track info panel between a wide layout and a narrow layout by width, and exposes
 * IsReadOnly for the XAML to bind. OnSizeChanged writes four of the five dependency properties;
 * the defaults of those four equal the wide layout, which is used until the first size change.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
	/// <summary>
	/// Interaction logic for TrackInfoView.xaml
	/// </summary>
	public partial class TrackInfoView : UserControl
    {
		/// <summary>
		/// Reading this casts, so a non-null DataContext of another type throws.
		/// </summary>
		public TrackInfoViewModel DataContext
		{
			get => (TrackInfoViewModel)base.DataContext;
			set => base.DataContext = value;
		}

		/// <summary>
		/// The size handler never changes this property; it stays false unless it is set from
		/// outside this class.
		/// </summary>
		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
			nameof(IsReadOnly), typeof(bool), typeof(TrackInfoView),
			new PropertyMetadata(false));

		public static readonly DependencyProperty TopPanelOrientationProperty = DependencyProperty.Register(
			nameof(TopPanelOrientation), typeof(Orientation), typeof(TrackInfoView),
			new PropertyMetadata(Orientation.Horizontal));

		public static readonly DependencyProperty TitleMaxHeightProperty = DependencyProperty.Register(
			nameof(TitleMaxHeight), typeof(double), typeof(TrackInfoView), new PropertyMetadata(35.0));

		public static readonly DependencyProperty SubTitleMaxHeightProperty = DependencyProperty.Register(
			nameof(SubTitleMaxHeight), typeof(double), typeof(TrackInfoView), new PropertyMetadata(35.0));

		public static readonly DependencyProperty IsFullInfoVisibleProperty = DependencyProperty.Register(
			nameof(IsFullInfoVisible), typeof(bool), typeof(TrackInfoView), new PropertyMetadata(true));

		public bool IsReadOnly
		{
			get => (bool)GetValue(IsReadOnlyProperty);
			set => SetValue(IsReadOnlyProperty, value);
		}

		public Orientation TopPanelOrientation
		{
			get => (Orientation)GetValue(TopPanelOrientationProperty);
			set => SetValue(TopPanelOrientationProperty, value);
		}

		public double TitleMaxHeight
		{
			get => (double)GetValue(TitleMaxHeightProperty);
			set => SetValue(TitleMaxHeightProperty, value);
		}

		public double SubTitleMaxHeight
		{
			get => (double)GetValue(SubTitleMaxHeightProperty);
			set => SetValue(SubTitleMaxHeightProperty, value);
		}

		public bool IsFullInfoVisible
		{
			get => (bool)GetValue(IsFullInfoVisibleProperty);
			set => SetValue(IsFullInfoVisibleProperty, value);
		}

		public TrackInfoView()
		{
			InitializeComponent();
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The boundary is inclusive: at a width of 1400 the panel is horizontal, both heights
			// are 35 and the full info is shown; at 1200 it is vertical, with a title height of
			// 45, a subtitle height of 25 and the full info hidden.
			if (e.NewSize.Width >= 1400)
			{
				TopPanelOrientation = Orientation.Horizontal;
				TitleMaxHeight = 35;
				SubTitleMaxHeight = 35;
				IsFullInfoVisible = true;
			}
			else
			{
				TopPanelOrientation = Orientation.Vertical;
				TitleMaxHeight = 45;
				SubTitleMaxHeight = 25;
				IsFullInfoVisible = false;
			}
		}
	}
}

/*
 * Switches the route info panel between a wide layout and a narrow layout as its width changes.
 * OnSizeChanged sets four dependency properties for the XAML to bind; their registered defaults
 * equal the wide layout, so that layout applies until the first size change.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
	/// <summary>
	/// Interaction logic for RouteInfoView.xaml
	/// </summary>
	public partial class RouteInfoView : UserControl
    {
		/// <summary>
		/// The getter casts, so a non-null DataContext of another type throws when read.
		/// </summary>
		public RouteInfoViewModel DataContext
		{
			get => (RouteInfoViewModel)base.DataContext;
			set => base.DataContext = value;
		}

		public static readonly DependencyProperty TopPanelOrientationProperty = DependencyProperty.Register(
			nameof(TopPanelOrientation), typeof(Orientation), typeof(RouteInfoView),
			new PropertyMetadata(Orientation.Horizontal));

		public static readonly DependencyProperty TitleMaxHeightProperty = DependencyProperty.Register(
			nameof(TitleMaxHeight), typeof(double), typeof(RouteInfoView), new PropertyMetadata(35.0));

		public static readonly DependencyProperty SubTitleMaxHeightProperty = DependencyProperty.Register(
			nameof(SubTitleMaxHeight), typeof(double), typeof(RouteInfoView), new PropertyMetadata(35.0));

		public static readonly DependencyProperty IsFullInfoVisibleProperty = DependencyProperty.Register(
			nameof(IsFullInfoVisible), typeof(bool), typeof(RouteInfoView), new PropertyMetadata(true));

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

		public RouteInfoView()
		{
			InitializeComponent();
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The boundary is inclusive: a width of 1400 gets the horizontal layout with both
			// heights at 35 and the full info shown, while 1399.5 gets the vertical layout with a
			// title height of 45, a subtitle height of 25 and the full info hidden.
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

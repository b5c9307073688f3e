/*
 * Code-behind for a gallery control that exposes its settings as WPF dependency properties:
 * whether items may be deleted, the maximum image height and width, and the vertical and
 * horizontal scroll bar visibility. Because these values live in the dependency property system,
 * they can be targets of bindings, styles and XAML attributes on the host. The DataContext
 * property retypes the inherited data context as an ImageGalleryViewModel, so callers read and
 * assign the view model without casting.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class ImageGalleryView : UserControl
    {
        /// <summary>
        /// Defaults to false when no value is set or bound.
        /// </summary>
        public static readonly DependencyProperty IsDeleteItemSupportedProperty = DependencyProperty.Register(nameof(IsDeleteItemSupported), typeof(bool), typeof(ImageGalleryView), new PropertyMetadata(false));

        /// <summary>
        /// The getter is a hard cast: a data context holding any other non-null type throws
        /// InvalidCastException, while a null data context reads back as null.
        /// </summary>
        public ImageGalleryViewModel DataContext
        {
            get => (ImageGalleryViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public bool IsDeleteItemSupported
        {
            get => (bool)GetValue(IsDeleteItemSupportedProperty);
            set => SetValue(IsDeleteItemSupportedProperty, value);
        }

        /// <summary>
        /// The defaults are 50 for height and 100 for width; the literals need the d suffix because
        /// a metadata default must match the registered double type, and an int there would make
        /// Register throw.
        /// </summary>
        public static readonly DependencyProperty ImageMaxHeightProperty = DependencyProperty.Register(nameof(ImageMaxHeight), typeof(double), typeof(ImageGalleryView), new PropertyMetadata(50d));

        public static readonly DependencyProperty ImageMaxWidthProperty = DependencyProperty.Register(nameof(ImageMaxWidth), typeof(double), typeof(ImageGalleryView), new PropertyMetadata(100d));

        /// <summary>
        /// Both scroll bar properties take the ScrollBarVisibility enum rather than a bool, and
        /// both default to Hidden.
        /// </summary>
        public static readonly DependencyProperty IsVerticalScrollBarVisibleProperty = DependencyProperty.Register(nameof(IsVerticalScrollBarVisible), typeof(ScrollBarVisibility), typeof(ImageGalleryView), new PropertyMetadata(ScrollBarVisibility.Hidden));

        public static readonly DependencyProperty IsHorizontalScrollBarVisibleProperty = DependencyProperty.Register(nameof(IsHorizontalScrollBarVisible), typeof(ScrollBarVisibility), typeof(ImageGalleryView), new PropertyMetadata(ScrollBarVisibility.Hidden));

        public double ImageMaxHeight
        {
            get => (double)GetValue(ImageMaxHeightProperty);
            set => SetValue(ImageMaxHeightProperty, value);
        }

        public double ImageMaxWidth
        {
            get => (double)GetValue(ImageMaxWidthProperty);
            set => SetValue(ImageMaxWidthProperty, value);
        }

        public ScrollBarVisibility IsVerticalScrollBarVisible
        {
            get => (ScrollBarVisibility)GetValue(IsVerticalScrollBarVisibleProperty);
            set => SetValue(IsVerticalScrollBarVisibleProperty, value);
        }

        public ScrollBarVisibility IsHorizontalScrollBarVisible
        {
            get => (ScrollBarVisibility)GetValue(IsHorizontalScrollBarVisibleProperty);
            set => SetValue(IsHorizontalScrollBarVisibleProperty, value);
        }

        public ImageGalleryView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}

/*
 * Code-behind for a user control shown over a RoutingAvoidsViewModel. It loads its markup and
 * exposes a typed DataContext plus two bindable properties for hosts to set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class RoutingAvoidsView : UserControl
    {
        /// <summary>
        /// Defaults to true, so the control starts read-only unless a host sets it to false.
        /// </summary>
        public static readonly DependencyProperty IsReadonlyProperty = DependencyProperty.Register("IsReadonly", typeof(bool), typeof(RoutingAvoidsView), new PropertyMetadata(true));
        /// <summary>
        /// Defaults to null, so no brush is applied until a host supplies one.
        /// </summary>
        public static readonly DependencyProperty BackGroundColorProperty = DependencyProperty.Register("BackGroundColor", typeof(SolidColorBrush), typeof(RoutingAvoidsView), new PropertyMetadata(null));

        /// <summary>
        /// A null value passes through, but reading a non-null object of another type throws
        /// InvalidCastException.
        /// </summary>
        public new RoutingAvoidsViewModel DataContext
        {
            get
            {
                return (RoutingAvoidsViewModel)base.DataContext;
            }
            set
            {
                base.DataContext = value;
            }
        }

        public bool IsReadonly
        {
            get
            {
                return (bool)GetValue(IsReadonlyProperty);
            }
            set
            {
                SetValue(IsReadonlyProperty, value);
            }
        }

        public SolidColorBrush BackGroundColor
        {
            get
            {
                return (SolidColorBrush)GetValue(BackGroundColorProperty);
            }
            set
            {
                SetValue(BackGroundColorProperty, value);
            }
        }

        public RoutingAvoidsView()
        {
            InitializeComponent();
        }
    }
}

/*
 * User control exposing one bindable integer level for its markup to display; the code-behind only
 * loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for KakimeterView.xaml
    /// </summary>
    public partial class KakimeterView : UserControl
    {
        /// <summary>
        /// Registered as a dependency property so the level can be bound. The default is 0, and
        /// there is no coercion or range check, so any int is accepted.
        /// </summary>
        public static readonly DependencyProperty KakimeterLevelProperty = DependencyProperty.Register("KakimeterLevel", typeof(int), typeof(KakimeterView), new PropertyMetadata(0));
        public int KakimeterLevel
        {
            get { return (int)GetValue(KakimeterLevelProperty); }
            set { SetValue(KakimeterLevelProperty, value); }
        }
        public KakimeterView()
        {
            InitializeComponent();
        }
    }
}

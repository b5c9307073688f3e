/*
 * Collapsible warnings filter panel whose expanded state lives in the IsExpanded dependency
 * property, so the XAML can bind to it or trigger on it. The state starts as false and is switched
 * only by the expand and collapse handlers, which set it directly instead of toggling.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for WarningsFilterView.xaml
    /// </summary>
    public partial class WarningsFilterView : UserControl
    {
        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }
        /// <summary>
        /// Registered with a default of false, so the panel starts collapsed until OnExpandView
        /// runs.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(WarningsFilterView), new PropertyMetadata(false));

        public WarningsFilterViewModel DataContext
        {
            get => (WarningsFilterViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public WarningsFilterView()
        {
            InitializeComponent();
        }

        private void OnExpandView(object sender, RoutedEventArgs e)
        {
            IsExpanded = true;
        }

        private void OnCollapseView(object sender, RoutedEventArgs e)
        {
            IsExpanded = false;
        }
    }
}

/*
 * Code-behind for a user control that exposes two bindable flags, IsExpandEnabled and IsExpanded,
 * both false by default, and a typed wrapper over its data context. The expand and collapse
 * handlers only set IsExpanded to true or false, so the expansion state lives in that dependency
 * property, where the markup and any bindings read it.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for POICategoriesView.xaml
    /// </summary>
    public partial class POICategoriesView : UserControl
    {
        /// <summary>
        /// OnExpandView does not consult this flag, so it must be honoured through bindings in the
        /// markup.
        /// </summary>
        public static readonly DependencyProperty IsExpandEnabledProperty =
            DependencyProperty.Register("IsExpandEnabled", typeof(bool), typeof(POICategoriesView), new PropertyMetadata(false));
        public bool IsExpandEnabled 
        {
            get { return (bool)GetValue(IsExpandEnabledProperty); } 
            set { SetValue(IsExpandEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(POICategoriesView), new PropertyMetadata(false));
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// The getter casts directly, so a data context of another type throws
        /// InvalidCastException, while null comes back as null.
        /// </summary>
        public POICategoriesViewModel DataContext
        {
            get { return (POICategoriesViewModel)base.DataContext; }
            set { base.DataContext = value; }
        }

        public POICategoriesView()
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

/*
 * Attached property that collapses any FrameworkElement whenever its value changes, whatever the
 * new value is.
 */
using System.Windows;

namespace DorsaTia.Helpers
{
    public static class ProEditionHelper
    {
        /// <summary>
        /// The callback runs only on an actual change. Setting null, the default, on an untouched
        /// element does nothing, while setting true or false collapses the element.
        /// </summary>
        private static void IsVisibleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element))
                return;

            element.Visibility = Visibility.Collapsed;
        }
            
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("PRO_EDITION", typeof(bool?), typeof(ProEditionHelper),
                new PropertyMetadata(null, IsVisibleChangedCallback));
            
        public static void SetIsVisible(DependencyObject element, bool? value)
            => element.SetValue(IsVisibleProperty, value);
        public static bool? GetIsVisible(DependencyObject element)
            => (bool?)element.GetValue(IsVisibleProperty);
    }
}

/*
 * Gives any element a bindable "Center" attached property; whenever its value changes, the
 * callback copies the new Location onto a CustomMap's Center, so binding this property moves the
 * map.
 */
using Microsoft.Maps.MapControl.WPF;
using System.Windows;
using DorsaTia.CustomControls;

namespace DorsaTia.Helpers
{
    public static class MapHelper
    {
        public static readonly DependencyProperty CenterProperty =

DependencyProperty.RegisterAttached("Center",

typeof(Location), typeof(MapHelper), 

new PropertyMetadata(null, CenterChanged));

        public static void SetCenter(DependencyObject obj, Location value)
        {
            obj.SetValue(CenterProperty, value);
        }


        public static Location GetCenter(DependencyObject obj)
        {
            return (Location)obj.GetValue(CenterProperty);
        }


        private static void CenterChanged(DependencyObject obj,

 DependencyPropertyChangedEventArgs args)
        {
            // The direct cast throws for any target that is not a CustomMap, so this property only
            // works on that control.
            var map = (CustomMap)obj;
            if (map != null)
            {
                map.Center = (Location)args.NewValue;
            }
        }
    }
}

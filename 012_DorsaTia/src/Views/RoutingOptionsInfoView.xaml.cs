/*
 * Code-behind for a routing-options panel that adapts to the size of a map. The constructor
 * subscribes to MapSizeChangedMessage on the default messenger. Each message is filtered by
 * ParentName, so only the panel whose name matches the sender reacts. The panel then collapses
 * itself when the map is shorter than 270 units, and turns on IsTinyModeEnabled for a compact
 * layout when the map is narrower than 800.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.CustomControls;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for RoutingOptionsInfoView.xaml
    /// </summary>
    public partial class RoutingOptionsInfoView : UserControl
    {
        /// <summary>
        /// Must match the ParentName carried by map size messages; with string != two nulls count
        /// as equal, so an unset name matches messages whose name is also unset.
        /// </summary>
        public static readonly DependencyProperty ParentNameProperty =
            DependencyProperty.Register("ParentName", typeof(string), typeof(RoutingOptionsInfoView));
        public string ParentName
        {
            get { return (string)GetValue(ParentNameProperty); }
            set { SetValue(ParentNameProperty, value); }
        }


        public static readonly DependencyProperty IsTinyModeEnabledProperty =
            DependencyProperty.Register("IsTinyModeEnabled", typeof(bool), typeof(RoutingOptionsInfoView), new PropertyMetadata(false));
        public bool IsTinyModeEnabled
        {
            get { return (bool)GetValue(IsTinyModeEnabledProperty); }
            set { SetValue(IsTinyModeEnabledProperty, value); }
        }

        public RoutingOptionsInfoView()
        {
            InitializeComponent();
            Messenger.Default.Register<MapSizeChangedMessage>(this, OnMapSizeChanged);
        }

        private void OnMapSizeChanged(MapSizeChangedMessage message)
        {
            if (message.ParentName != ParentName)
            {
                return;
            }

            var args = message.Args;
            // If the event source is not a Map, the message is ignored and visibility and tiny
            // mode keep their previous values.
            var map = args.Source as Map;

            if (map != null)
            {
                // Example: a map 250 high and 1024 wide collapses the panel with tiny mode off; a
                // map 300 high and 600 wide shows it with tiny mode on.
                if (map.ActualHeight < 270)
                {
                    Visibility = Visibility.Collapsed;
                }
                else
                {
                    Visibility = Visibility.Visible;
                }

                IsTinyModeEnabled = map.ActualWidth < 800;
            }
        }
    }
}

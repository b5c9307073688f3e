/*
 * Hides this control when a map reports a height under 1080 and shows it otherwise, driven by
 * map-size messages it subscribes to through the default messenger when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Messages;

namespace DorsaTia.Views
{
    public partial class MultiTrackInfo : UserControl
    {
        public MultiTrackInfo()
        {
            this.InitializeComponent();
            Messenger.Default.Register<MapSizeChangedMessage>(this, this.OnMapSizeChanged);
        }

        private void OnMapSizeChanged(MapSizeChangedMessage message)
        {
            // Messages whose source is not a Map leave visibility unchanged; for example, a height
            // of 900 collapses the control and 1080 shows it.
            if (message.Args.Source is Map map)
            {
                if (map.ActualHeight < 1080)
                {
                    this.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.Visibility = Visibility.Visible;
                }
            }
        }
    }
}

using System;
using Avalonia.Controls;

namespace DorsaTia.App.Views;

public partial class TrackRouteInfoView : UserControl
{
    public TrackRouteInfoView()
    {
        InitializeComponent();
        // The button row margin depends on the item shown, so it is set again whenever the item
        // changes.
        DataContextChanged += (_, _) => PasseKnopfzeileAn();
        PasseBreiteAn(Bounds.Width);
    }
}

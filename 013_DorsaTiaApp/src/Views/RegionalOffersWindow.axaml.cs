/*
 * Lists regional offers. When the view model asks to edit one, it opens RegionalOfferEditWindow
 * modally over this window, passes the URL callback along and returns the dialog's bool result.
 */
using Avalonia;
using Avalonia.Controls;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Services.RegionalOffers;
using DorsaTia.App.Services;

namespace DorsaTia.App.Views;

public partial class RegionalOffersWindow : Window
{
    public RegionalOffersWindow()
    {
        InitializeComponent();
    }

    public RegionalOffersWindow(RegionalOffersViewModel vm) : this()
    {
        DataContext = vm;
        vm.CloseRequested = Close;
        vm.EditOfferRequested = async offer =>
        {
            var view = new RegionalOfferEditWindow(new RegionalOfferEditViewModel(offer)
            {
                OpenUrlRequested = vm.OpenUrlRequested,
            });
            return await view.ShowDialog<bool>(this);
        };
    }
}

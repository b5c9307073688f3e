/*
 * Holds the single regional offer shown in its view and the commands acting on it. The current
 * offer arrives by messenger subscription and is exposed along with a derived HasOffer flag.
 * Opening an offer either hands short-link URLs to the operating system or shows them in a browser
 * window owned by the main window. In the browser case the click is then reported for non-custom
 * offers when a license key exists. Refreshing delegates to the regional offers manager, and
 * managing opens a dialog behind the edition check, with each command's failures written to the
 * trace.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class RegionalOfferViewModel : ViewModelBase
    {
        #region Members

        private RegionalOffer offer;
        private ICommand openOfferCommand;
        private ICommand refreshRegionalOffersCommand;
        private ICommand manageRegionalOffersCommand;

        #endregion


        #region Properties

        public MainViewModel MainViewModel { get; }

        #endregion


        #region Constructors

        /// <summary>
        /// Keeps the main view model for its progress flag and window ownership, then subscribes so
        /// later offer changes update Offer.
        /// </summary>
        public RegionalOfferViewModel(MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;
            Messenger.Default.Register<MatchingRegionalOfferChangedMessage>(this, OnMatchingRegionalOfferChanged);
        }

        #endregion

        #region Methods

        private void OnMatchingRegionalOfferChanged(MatchingRegionalOfferChangedMessage message)
        {
            // While progress info is visible the incoming offer is dropped rather than queued, so
            // Offer keeps its earlier value until the next message.
            if (!this.MainViewModel.IsProgressInfoVisible)
            {
                this.Offer = message.Offer;
            }
        }

        #endregion


        #region Offer

        public RegionalOffer Offer
        {
            get => this.offer;
            set
            {
                SetProperty(ref this.offer, value);
                // HasOffer has no backing field of its own, so its change must be announced by
                // hand whenever Offer is assigned.
                OnPropertyChanged(nameof(HasOffer));
            }
        }

        #endregion

        #region HasOffer

        /// <summary>
        /// True for any non-null offer, so a null from a message hides the offer in the view.
        /// </summary>
        public bool HasOffer => this.offer != null;

        #endregion


        #region Command

        public ICommand OpenOfferCommand
        {
            get
            {
                // The command is built on first access and the same instance is returned
                // afterwards; its can-execute check is always true.
                if (this.openOfferCommand == null)
                {
                    this.openOfferCommand = new CommandHandler(
                        () => ExecuteOpenOfferCommand(),
                        () => true
                    );
                }
                return this.openOfferCommand;
            }
        }

        private void ExecuteOpenOfferCommand()
        {
            try
            {
                // Create web browser
                if (this.Offer.Url.ToLower().StartsWith("https://amzn.to/"))
                {
                    Process.Start(this.Offer.Url);
                    return;
                }
                else
                {
                    ModalBrowserView2 webView = new ModalBrowserView2("RegionalOfferView")
                    {
                        Owner = MainViewModel.GetMainWindow(),
                        Title = this.Offer.Description,
                        Url = this.Offer.Url,
                        IsCopyUrlAndExitEnabled = false,
                        IsCreatePOIEnabled = false,
                    };
                    // The window binds to itself, so its Url and Title properties feed its own
                    // bindings.
                    webView.DataContext = webView;
                    // Show does not block, so click reporting below runs while the window is still
                    // open.
                    webView.Show();
                }
                // Any failure while reporting the click is discarded here and so never reaches the
                // outer trace handler.
                try
                {
                    if (this.Offer != null && !this.Offer.IsCustom)
                    {
                        string licenseKey = LicenseManager.Current.GetLicenseKey();
                        // Clicks are reported only when a non-empty license key exists, and the
                        // key is sent as its SHA1 form rather than as plain text.
                        if (!string.IsNullOrEmpty(licenseKey))
                        {
                            AdManager.Current.ProcessAdClick(this.Offer.Url, licenseKey?.GetSHA1());
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RegionalOfferViewModel.OpenOfferCommand failed: {ex}", "Error");
            }
        }

        public ICommand RefreshRegionalOffersCommand
        {
            get
            {
                if (this.refreshRegionalOffersCommand == null)
                {
                    this.refreshRegionalOffersCommand = new CommandHandler(
                        () => ExecuteRefreshRegionalOffersCommand(),
                        () => true
                    );
                }
                return this.refreshRegionalOffersCommand;
            }
        }

        private void ExecuteRefreshRegionalOffersCommand()
        {
            try
            {
                // Only starts the manager's refresh; any change of offer reaches this view model
                // through the messenger.
                RegionalOffersManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RegionalOfferViewModel.ExecuteRefreshRegionalOffersCommand failed: {ex}", "Error");
            }
        }

        public ICommand ManageRegionalOffersCommand
        {
            get
            {
                if (this.manageRegionalOffersCommand == null)
                {
                    this.manageRegionalOffersCommand = new CommandHandler(
                        () => ExecuteManageRegionalOffersCommand(),
                        () => true
                    );
                }
                return this.manageRegionalOffersCommand;
            }
        }

        private void ExecuteManageRegionalOffersCommand()
        {
            try
            {
                // Check for free edition
                if (LicenseManager.Current.IsFreeEdition && !EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
                {
                    // For the free edition the dialog opens only when ShowGoPro returns true.
                    return;
                }

                // Set up regional offers view
                RegionalOffersView regionalOffersView = new RegionalOffersView()
                {
                    Owner = MainViewModel.GetMainWindow()
                };
                // Each dialog gets a fresh view model that shares the same main view model.
                RegionalOffersViewModel regionalOffersViewModel = new RegionalOffersViewModel(this.MainViewModel);
                regionalOffersView.DataContext = regionalOffersViewModel;

                // Show regional offers window
                regionalOffersView.ShowDialog();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RegionalOfferViewModel.ExecuteManageRegionalOffersCommand failed: {ex}", "Error");
            }
        }

        #endregion
    }
}

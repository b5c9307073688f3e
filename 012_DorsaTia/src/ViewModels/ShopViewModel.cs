/*
 * Presents a fixed catalogue of external web shops, with one selected at a time, and exposes the
 * selected shop's name, address and icon for binding. The constructor fills ShopList and then
 * selects its first entry. The SelectedShop notification, handled in the OnPropertyChanged
 * override, derives Title, Url and Icon from the selection. OpenInExternalBrowserCommand starts a
 * process for the current Url, and the window persistence name is taken from the View's title.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class ShopViewModel : ViewModelBase, IWindowPersistance
    {
        #region Private Variables

        private string title;
        private Uri url;
        private BitmapSource icon;
        private ObservableCollection<Shop> shopList;
        private Shop selectedShop;
        private ICommand openInExternalBrowserCommand;

        #endregion

        #region IWindowPersistance
        string IWindowPersistance.PersistanceName
        {
            get
            {
                // Yields null when no View is attached, because of the null-conditional access.
                return this.View?.Title;
            }
        }
        #endregion

        #region Public Properties

        public MainViewModel MainViewModel { get; }

        public ShopViewModel(MainViewModel mainViewModel, string title, string url)
        {
            this.MainViewModel = mainViewModel;

            // ShopList must be filled before First is called, because First throws
            // InvalidOperationException on an empty sequence. Selecting the first shop is what
            // gives Title, Url and Icon their initial values.
            InitializeShopList();

            this.SelectedShop = this.ShopList.First();
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(this.SelectedShop))
            {
                // A null selection falls back to the first shop's values, so Title, Url and Icon
                // always describe a shop in the list.
                if (this.SelectedShop == null)
                {
                    this.Title = this.ShopList.First().Name;
                    // Uri(string) accepts only absolute URIs and throws UriFormatException
                    // otherwise, so each Shop's Url and IconPath must yield an absolute URI
                    // string.
                    this.Url = new Uri(this.ShopList.First().Url);
                    this.Icon = new BitmapImage(new Uri(this.ShopList.First().IconPath));
                }
                else
                {
                    this.Title = this.SelectedShop.Name;
                    this.Url = new Uri(this.SelectedShop.Url);
                    // A new BitmapImage is created from the icon URI on every selection change; no
                    // image is kept between selections.
                    this.Icon = new BitmapImage(new Uri(this.SelectedShop.IconPath));
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        private void InitializeShopList()
        {
            // Post-increment hands out consecutive ids from 0 in the order shops are added, so the
            // 19 entries get ids 0 through 18. The first entry added becomes the default
            // selection.
            int id = 0;

            this.ShopList.Add(new Shop(id++, "Dorsatia - Online Shop", "https://www.shop-vendor.example/shop", "Logo-DorsaTia.png"));
            this.ShopList.Add(new Shop(id++, "ADAC - Motorrad, Moped & Roller", "https://www.adac.de/rund-ums-fahrzeug/zweirad/motorrad-roller/", "Logo-ADAC.png"));
            this.ShopList.Add(new Shop(id++, "Bücher für Biker - Jon Doe - Kindle eBooks und Paperbacks", "https://amzn.to/3PDoPyH", "Logo-Amazon.png"));
            this.ShopList.Add(new Shop(id++, "Bike-and-Smile - Erik Sample - Motorrad und Wandertouren", "https://www.bike-tours.example", "Logo-DorsaTia.png"));
            this.ShopList.Add(new Shop(id++, "Bär Enduro - Kurs Kalender", "https://baer-enduro.com/kurs-daten", "Logo-BaerEnduro.png"));
            this.ShopList.Add(new Shop(id++, "Enduropark Andalusia - Beyond offroad boundaries", "https://www.enduroparkandalusia.com", "Logo-EnduroparkAndalusia.png"));
            this.ShopList.Add(new Shop(id++, "Enduropark Isabena - Enduro trainging & Offroad training", "https://www.enduropark-isabena.com", "Logo-EnduroparkIsabena.png"));
            this.ShopList.Add(new Shop(id++, "Enduropark Hechlingen - Endurotraining und Reisen", "https://www.enduro-reise-training.de/", "Logo-EnduroparkHechlingen.png"));
            this.ShopList.Add(new Shop(id++, "LOUIS - Motorradbekleidung und Technik", "https://www.louis.de", "Logo-Louis.png"));
            this.ShopList.Add(new Shop(id++, "OK-Travel-School - Schulungen für Motorradfahrer", "https://www.ok-travel-school.com", "Kurviger.png"));
            this.ShopList.Add(new Shop(id++, "Motorradurlaub mit Motoguides", "https://motoguides.de", "Logo-DorsaTia.png"));
            this.ShopList.Add(new Shop(id++, "Riders's Projekt - Motorradreisen - Transporte - Trainings", "https://www.ridersprojekt.de", "Logo-RidersProjekt.png"));
            this.ShopList.Add(new Shop(id++, "SW-MOTECH - Qualittiv hochwertiges Motorradzubehör", "https://sw-motech.com", "Logo-SW-Motech.png"));
            this.ShopList.Add(new Shop(id++, "Thunderbikes Harley-Davidson - Custom Motorcycles & Online Shop", "https://www.thunderbike.com", "Logo-Thunderbike.png"));
            this.ShopList.Add(new Shop(id++, "FC-MOTO - Motorrad Online Shop - Riesige Auswahl", "https://www.fc-moto.de/", "Logo-FC-MOTO.png"));
            this.ShopList.Add(new Shop(id++, "VELMIA - Deine Marke rund ums Fahrrad", "https://www.velmia.de", "Logo-Velmia.png"));
            this.ShopList.Add(new Shop(id++, "Wilbers - Performance Suspension", "https://www.wilbers.de", "Logo-Wilbers.png"));
            this.ShopList.Add(new Shop(id++, "Wunderlich - Complete your BMW", "https://www.wunderlich.de/produkte/", "Logo-Wunderlich.png"));
            this.ShopList.Add(new Shop(id++, "Wüdo - Zubehör und Service für Ihre BMW", "http://www.wuedo.de", "Logo-Wuedo.png"));
        }

        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.SetProperty(ref this.title, value, nameof(this.Title));
            }
        }

        public Uri Url
        {
            get
            {
                return this.url;
            }
            set
            {
                this.SetProperty(ref this.url, value, nameof(this.Url));
            }
        }

        public BitmapSource Icon
        {
            get
            {
                return this.icon;
            }
            set
            {
                this.SetProperty(ref this.icon, value, nameof(this.Icon));
            }
        }

        public ObservableCollection<Shop> ShopList
        {
            get
            {
                // Created on first access and never replaced, since there is no setter, so
                // ShopList is never null.
                if (this.shopList == null)
                    this.shopList = new ObservableCollection<Shop>();

                return this.shopList;
            }
        }

        public Shop SelectedShop
        {
            get
            {
                return this.selectedShop;
            }
            set
            {
                this.SetProperty(ref this.selectedShop, value, nameof(this.SelectedShop));
            }
        }
        #endregion

        #region Commands

        public ICommand OpenInExternalBrowserCommand
        {
            get
            {
                if (this.openInExternalBrowserCommand == null)
                {
                    // Created once on first access; its can-execute check always returns true.
                    this.openInExternalBrowserCommand = new CommandHandler(() => this.ExecuteOpenInExternalBrowserCommand(), () => { return true; });
                }

                return this.openInExternalBrowserCommand;
            }
        }

        private void ExecuteOpenInExternalBrowserCommand()
        {
            // Passes the escaped absolute form of Url as the file name of the new process.
            Process.Start(new ProcessStartInfo(this.Url.AbsoluteUri));
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;

using Newtonsoft.Json;

using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
	/// <summary>
	/// Represents the view model for the list of regional offers.
	/// </summary>
	public class RegionalOffersViewModel : ViewModelBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="mainViewModel">The main view model</param>
		public RegionalOffersViewModel(MainViewModel mainViewModel)
		{
			MainViewModel = mainViewModel;
			// The list is filled once here so the dialog opens populated.
			RefreshOffers();
		}

		/// <summary>
		/// The action to close the dialog
		/// </summary>
		public Action CloseAction { get; set; }

		/// <summary>
		/// Gets the main window view model.
		/// </summary>
		/// <value>The main view model.</value>
		public MainViewModel MainViewModel { get; }

		/// <summary>
		/// Raises the property changed notification and refreshes the offers when the custom offers flag changes.
		/// </summary>
		public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			switch (propertyName)
			{
				case "IsShowCustomOffersOnlyEnabled":
					// Changing the filter rebuilds the visible list; the settings setter raises
					// this only when the value actually changes.
					RefreshOffers();
					break;
			}

			base.OnPropertyChanged(propertyName);
		}

		ObservableCollection<RegionalOffer> regionalOffers;

		/// <summary>
		/// The list of RegionalOffer
		/// </summary>
		public ObservableCollection<RegionalOffer> RegionalOffers
		{
			get
			{
				if (regionalOffers == null)
				{
					regionalOffers = new ObservableCollection<RegionalOffer>();
				}

				return regionalOffers;
			}
		}

		ObservableCollection<RegionalOffer> customRegionOffers;

        readonly List<RegionalOffer> deletedCustomOffers = new List<RegionalOffer>();
        
        /// <summary>
        /// The list of custom RegionalOffer
        /// </summary>
        public ObservableCollection<RegionalOffer> CustomRegionalOffers
        {
            get
            {
                if (customRegionOffers == null)
                {
                    customRegionOffers = new ObservableCollection<RegionalOffer>();
                }

                return customRegionOffers;
            }
        }

        /// <summary>
        /// Refreshes the RegionalOffers collection depending on the IsShowCustomOffersOnlyEnabled flag.
        /// </summary>
        void RefreshOffers()
        {
            // Only the visible list is cleared. CustomRegionalOffers keeps pending additions and
            // deletions until the dialog is closed.
            RegionalOffers.Clear();

            if (Properties.Settings.Default.IsShowCustomOffersOnlyEnabled)
            {
                foreach(var o in RegionalOffersManager.Current.RegionalOffers.Where(o => o.IsCustom && !deletedCustomOffers.Contains(o)).ToList())
                    {
                    // The Contains checks stop duplicates when an offer appears in both the
                    // manager list and the pending custom list.
                    if (!RegionalOffers.Contains(o))
                    {
                        RegionalOffers.Add(o);
                    }

                    if (!CustomRegionalOffers.Contains(o))
                    {
                        CustomRegionalOffers.Add(o);
                    }                    
                }
                
                // Custom offers added in this dialog are not yet in the manager, so they are
                // appended from the pending list.
                foreach (var o in CustomRegionalOffers)
                {
                    if (!RegionalOffers.Contains(o))
                    {
                        RegionalOffers.Add(o);
                    }
                }
            }
            else
            {
                // In this branch every manager offer is shown, and custom ones are also tracked as
                // pending.
                foreach (var o in RegionalOffersManager.Current.RegionalOffers)
                {
                    if (o.IsCustom && deletedCustomOffers.Contains(o))
                    {
                        continue;
                    }

                    if (!RegionalOffers.Contains(o))
                    {
                        RegionalOffers.Add(o);
                    }

                    if (o.IsCustom && !CustomRegionalOffers.Contains(o))
                    {
                        CustomRegionalOffers.Add(o);
                    }
                }

                foreach (var o in CustomRegionalOffers)
                {
                    if (!RegionalOffers.Contains(o))
                    {
                        RegionalOffers.Add(o);
                    }
                }
            }
        }

        RegionalOffer selectedOffer;

        /// <summary>
        /// The selected regional offer.
        /// </summary>
        public RegionalOffer SelectedOffer
		{
			get => selectedOffer;
			set => SetProperty(ref selectedOffer, value);
		}

        /// <summary>
        /// The flag to show custom offers only
        /// </summary>
        public bool IsShowCustomOffersOnlyEnabled
        {
            get => Settings.Default.IsShowCustomOffersOnlyEnabled;
            set
            {
                if (Settings.Default.IsShowCustomOffersOnlyEnabled != value)
                {
                    Settings.Default.IsShowCustomOffersOnlyEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        ICommand showOnlineHelpCommand;

        /// <summary>
        /// Returns the command to show the online help.
        /// </summary>
        public ICommand ShowOnlineHelpCommand
        {
            get => showOnlineHelpCommand ?? (showOnlineHelpCommand = new CommandHandler(() => ExecuteShowOnlineHelpCommand(), () => true));
        }

        /// <summary>
        /// Method to invoke when the ShowOnlineHelpCommand command is executed.
        /// </summary>
        void ExecuteShowOnlineHelpCommand()
        {
            if (UiCulture.CurrentCulture.ISOCode == "de-DE")
            {
                HelpManager.DisplayHelpTopic("https://www.product-site.example/regionen");
            }
            else
            {
                HelpManager.DisplayHelpTopic("https://www.product-site.example/regions");
            }
        }

        ICommand editOfferCommand;

        /// <summary>
		/// Returns the command used to execute EditOfferCommand.
		/// </summary>
		public ICommand EditOfferCommand
        {
            // Editing works on the passed offer directly. A confirmed edit changes an offer that
            // is already listed, so no refresh is needed.
            get => editOfferCommand ?? (editOfferCommand = new CommandHandler(offer => ExecuteEditOfferCommand((RegionalOffer)offer), () => true));
        }

        /// <summary>
        /// Method to invoke when the EditOfferCommand command is executed.
        /// </summary>
        void ExecuteEditOfferCommand(RegionalOffer offer)
        {
            try
            {
                var regionalOfferEditView = new RegionalOfferEditView();
                regionalOfferEditView.Owner = View;
                var regionalOfferEditViewModel = new RegionalOfferEditViewModel(MainViewModel, regionalOfferEditView.customMap, offer);
				regionalOfferEditView.DataContext = regionalOfferEditViewModel;
                
				// Show the dialog.
                regionalOfferEditView.ShowDialog();
            }
            catch(Exception ex)
            {
                Trace.WriteLine(string.Format("RegionalOfferViewModel.ExecuteEditOfferCommand failed: {0}", ex), "Error");
            }
        }

        ICommand displayOfferCommand;

		/// <summary>
		/// Returns the command used to execute DisplayOfferCommand.
		/// </summary>
		public ICommand DisplayOfferCommand
		{
			get => displayOfferCommand ?? (displayOfferCommand = new CommandHandler(offer => ExecuteDisplayOfferCommand((RegionalOffer)offer), () => true));
		}

		/// <summary>
		/// Method to invoke when the DisplayOfferCommand command is executed.
		/// </summary>
		void ExecuteDisplayOfferCommand(RegionalOffer offer)
		{
			try
			{
                // Opening the link comes first, so a failure while logging the click can never
                // stop the link from opening.
                Process.Start(offer?.Url);

                // Log offer usage
                try
                {
                    // Only provider offers are reported; the user's own offers are not counted as
                    // ad clicks.
                    if (offer != null && !offer.IsCustom)
                    {
                        var licenseKey = LicenseManager.Current.GetLicenseKey();
                        // Only a SHA-1 hash of the license key is passed, never the key itself; a
                        // null key passes null.
                        AdManager.Current.ProcessAdClick(offer.Url, licenseKey?.GetSHA1());
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
			{
				Trace.WriteLine(string.Format("RegionalOfferViewModel.DisplayOfferCommand failed: {0}", ex), "Error");
			}
		}
        
        ICommand deleteOfferCommand;

		/// <summary>
		/// Returns the command used to execute DeleteOfferCommand.
		/// </summary>
		public ICommand DeleteOfferCommand
		{
			get => deleteOfferCommand ?? (deleteOfferCommand = new CommandHandler(offer => ExecuteDeleteOfferCommand((RegionalOffer)offer), () => true));
		}

        /// <summary>
        /// Method to invoke when the DeleteOfferCommand command is executed.
        /// </summary>
        void ExecuteDeleteOfferCommand(RegionalOffer offer)
        {
            try
            {
                if (offer != null)
                {
                    if (RegionalOffers.Contains(offer))
                    {
                        // Deletion only affects this dialog's lists. It reaches the manager and
                        // the file only when the dialog is closed with CloseDialogCommand.
                        RegionalOffers.Remove(offer);
                    }

                    if (CustomRegionalOffers.Contains(offer))
                    {
                        deletedCustomOffers.Add(offer);
                        CustomRegionalOffers.Remove(offer);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("RegionalOffersViewModel.ExecuteDeleteOfferCommand failed: {0}", ex), "Error");
            }
        }

        ICommand cancelDialogCommand;

		/// <summary>
		/// Returns the command used to execute CancelDialogCommand.
		/// </summary>
		public ICommand CancelDialogCommand
		{
			get => cancelDialogCommand ?? (cancelDialogCommand = new CommandHandler(() => ExecuteCancelDialogCommand(), () => true));
		}

		/// <summary>
		/// Method to invoke when the CancelDialogCommand command is executed.
		/// </summary>
		void ExecuteCancelDialogCommand()
		{
			try
			{
				// Cancelling discards pending deletions and the file is not rewritten, but
				// confirmed edits to existing offers are already applied to the shared objects.
				CloseAction();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("RegionalOffersViewModel.ExecuteCancelDialogCommand failed: {0}", ex), "Error");
			}
		}

		ICommand closeDialogCommand;

		/// <summary>
		/// Returns the command used to execute CloseDialogCommand.
		/// </summary>
		public ICommand CloseDialogCommand
		{
			get => closeDialogCommand ?? (closeDialogCommand = new CommandHandler(() => ExecuteCloseDialogCommand(), () => true));
		}

		/// <summary>
		/// Method to invoke when the CloseDialogCommand command is executed.
		/// </summary>
		void ExecuteCloseDialogCommand()
		{
			try
			{
                // The file is deleted first and rewritten only when custom offers remain, so
                // removing the last one leaves no file behind.
                var path = Path.Combine(PathHelper.GetRegionsFolder(), "CustomRegions.json");

                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                // Delete all offers in the manager list
                foreach (var o in RegionalOffersManager.Current.RegionalOffers.Where(o => o.IsCustom).ToList())
                {
                    if (!CustomRegionalOffers.Contains(o))
                    {
                        RegionalOffersManager.Current.TryRemove(o);
                    }
                }

                if (CustomRegionalOffers.Any())
                {
                    var content = JsonConvert.SerializeObject(CustomRegionalOffers, Formatting.Indented);
                    File.WriteAllText(path, content, Encoding.UTF8);

                    // The manager is only updated when custom offers remain. Removals of the last
                    // offers are handled by the loop above.
                    RegionalOffersManager.Current.SetCustomOffers(CustomRegionalOffers);
                }

                CloseAction();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("RegionalOffersViewModel.ExecuteCloseDialogCommand failed: {0}", ex), "Error");
			}
		}

        ICommand cloneSelectedOfferCommand;

		/// <summary>
		/// Returns the command used to execute CloneSelectedOfferCommand.
		/// </summary>
		public ICommand CloneSelectedOfferCommand
		{
			get => cloneSelectedOfferCommand ?? (cloneSelectedOfferCommand = new CommandHandler(() => ExecuteCloneSelectedOfferCommand(), () => SelectedOffer != null));
		}

		/// <summary>
		/// Method to invoke when the CloneSelectedOfferCommand command is executed.
		/// </summary>
		void ExecuteCloneSelectedOfferCommand()
		{
			try
			{
                if (SelectedOffer != null)
                {
                    // The selected offer is cloned, so even a provider offer becomes a new custom
                    // copy and the original stays unchanged.
                    var cloneOffer = SelectedOffer.Clone();

                    var regionalOfferEditView = new RegionalOfferEditView();
                    regionalOfferEditView.Owner = View;
                    var regionalOfferEditViewModel = new RegionalOfferEditViewModel(MainViewModel, regionalOfferEditView.customMap, cloneOffer);
                    regionalOfferEditView.DataContext = regionalOfferEditViewModel;

                    // Show the dialog.
                    if (regionalOfferEditView.ShowDialog() == true)
                    {
                        // The clone is flagged as custom only after confirmation; a cancelled
                        // clone is discarded.
                        cloneOffer.IsCustom = true;
                        CustomRegionalOffers.Add(cloneOffer);
                    }

                    RefreshOffers();
                }
            }
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("RegionalOffersViewModel.CloneSelectedOfferCommand failed: {0}", ex), "Error");
			}
		}

		ICommand createNewOfferCommand;

		/// <summary>
		/// Returns the command used to execute CreateNewOfferCommand.
		/// </summary>
		public ICommand CreateNewOfferCommand
		{
			get => createNewOfferCommand ?? (createNewOfferCommand = new CommandHandler(() => ExecuteCreateNewOfferCommand(), () => true));
		}

		/// <summary>
		/// Method to invoke when the CreateNewOfferCommand command is executed.
		/// </summary>
		void ExecuteCreateNewOfferCommand()
		{
			try
			{
                // For creation action we use the current culture as template
                var cloneOffer = new RegionalOffer(UiCulture.CurrentCulture.ISOCode, "", MainViewModel.Map.BoundingRectangle.Northwest, MainViewModel.Map.BoundingRectangle.Southeast, "https://", "");
                
                var regionalOfferEditView = new RegionalOfferEditView();
                regionalOfferEditView.Owner = View;
                var regionalOfferEditViewModel = new RegionalOfferEditViewModel(MainViewModel, regionalOfferEditView.customMap, cloneOffer);
                regionalOfferEditView.DataContext = regionalOfferEditViewModel;

                // Show the dialog.
                if (regionalOfferEditView.ShowDialog() == true)
                {
                    cloneOffer.IsCustom = true;
                    CustomRegionalOffers.Add(cloneOffer);
                }

                RefreshOffers();
            }
            catch (Exception ex)
			{
				Trace.WriteLine(string.Format("RegionalOffersViewModel.ExecuteCreateNewOfferCommand failed: {0}", ex), "Error");
			}
		}
	}
}

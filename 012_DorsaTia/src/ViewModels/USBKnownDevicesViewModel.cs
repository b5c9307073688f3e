/*
 * Shows and edits the known device descriptions held by DeviceManager.Current. It exposes that
 * collection object itself, so any removal made here is seen by everything else that holds or
 * binds to it. One command clears the whole list, and another removes the entry whose DeviceId
 * matches the description it is given. Both log any exception through Trace instead of letting it
 * reach the caller.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public class USBKnownDevicesViewModel : ViewModelBase
    {
        private USBDeviceDescription knownDeviceDescription;
        private ICommand deleteAllKownDevicesCommand;
        private ICommand deleteKnownDeviceCommand;

        private MainViewModel MainViewModel { get; }

        public USBKnownDevicesViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        public ObservableCollection<USBDeviceDescription> KnownDeviceDescriptions { get { return DeviceManager.Current.KnownDeviceDescriptions; } }
        public USBDeviceDescription KnownDeviceDescription 
        {
            get 
            { 
                return knownDeviceDescription; 
            }
            set 
            { 
                SetProperty(ref knownDeviceDescription, value, "KnownDeviceDescription"); 
            }
        }
        /// <summary>
        /// Enabled only while the shared list has at least one entry.
        /// </summary>
        public ICommand DeleteAllKownDevicesCommand
        {
            get
            {
                return deleteAllKownDevicesCommand
                   ?? (deleteAllKownDevicesCommand = new CommandHandler(() => ExecuteDeleteAllKownDevicesCommand(), () => { return KnownDeviceDescriptions.Any(); }));
            }
        }

        private void ExecuteDeleteAllKownDevicesCommand()
        {
            try
            {
                DeviceManager.Current.KnownDeviceDescriptions.Clear();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("USBKnownDevicesViewModel.ExecuteDeleteAllKownDevicesCommand failed: {0}", e), "Error");
            }
        }

        public ICommand DeleteKnownDeviceCommand
        {
            get
            {
                // The command parameter must be a USBDeviceDescription; the cast in this lambda
                // runs before the method's try block.
                return deleteKnownDeviceCommand
                   ?? (deleteKnownDeviceCommand = new CommandHandler((description) => ExecuteDeleteKnownDeviceCommand((USBDeviceDescription)description), () => true));
            }
        }

        /// <summary>
        /// Matches by DeviceId rather than by reference, so a different object carrying the same
        /// DeviceId still removes the stored entry. Only the first match is removed, and an id that
        /// is not in the list changes nothing.
        /// </summary>
        private void ExecuteDeleteKnownDeviceCommand(USBDeviceDescription description)
        {
            try
            {
                var desc = DeviceManager.Current.KnownDeviceDescriptions.FirstOrDefault(d=>d.DeviceId==description.DeviceId);
                if(desc!= null)
                {
                    DeviceManager.Current.KnownDeviceDescriptions.Remove(desc);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("USBKnownDevicesViewModel.ExecuteDeleteFileCommand failed: {0}", e), "Error");
            }
        }
   }
}

/*
 * Gives a POI photo textbox three commands, search, view and delete. Each one broadcasts an
 * EditPOIPhotoMessage that carries the bound POI and the matching action through the MVVM Light
 * default messenger. The view model does no photo work itself, and any registered recipient acts
 * on the message. The commands are created on first read and can always execute.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class SearchPhotoTextboxViewModel : ViewModelBase
    {       
        /// <summary>
        /// The POI that every message refers to; it is read when a command runs, so a later
        /// assignment changes which POI the next message targets.
        /// </summary>
        private PoiViewModel poi;
        private ICommand searchPhotoCommand, viewPhotoCommand, deletePhotoCommand;

        public SearchPhotoTextboxViewModel(PoiViewModel poi)
        {
            POI = poi;
        }

        public PoiViewModel POI
        {
            get
            {
                return poi;
            }
            set
            {
                SetProperty(ref poi, value);
            }
        }

        public ICommand SearchPhotoCommand
        {
            get
            {
                if (searchPhotoCommand == null)
                {
                    searchPhotoCommand = new CommandHandler(() => this.ExecuteSearchPhotoCommand(), (() => true));
                }
                return searchPhotoCommand;
            }
        }

        private void ExecuteSearchPhotoCommand()
        {
            // The POI is sent as it is, even when it is null.
            Messenger.Default.Send(new EditPOIPhotoMessage(POI, EditPOIPhotoAction.SearchPhoto));
        }

        public ICommand ViewPhotoCommand
        {
            get
            {
                if (viewPhotoCommand == null)
                {
                    viewPhotoCommand = new CommandHandler(() => this.ExecuteViewPhotoCommand(), (() => true));
                }
                return viewPhotoCommand;
            }
        }

        private void ExecuteViewPhotoCommand()
        {
            // Asks a recipient to display the POI's photo.
            Messenger.Default.Send(new EditPOIPhotoMessage(POI, EditPOIPhotoAction.ViewPhoto));
        }

        public ICommand DeletePhotoCommand
        {
            get
            {
                if (deletePhotoCommand == null)
                {
                    deletePhotoCommand = new CommandHandler(() => this.ExecuteDeletePhotoCommand(), (() => true));
                }
                return deletePhotoCommand;
            }
        }

        private void ExecuteDeletePhotoCommand()
        {
            // The deletion itself is left to whichever recipient handles DeletePhoto.
            Messenger.Default.Send(new EditPOIPhotoMessage(POI, EditPOIPhotoAction.DeletePhoto));
        }
    }  
}

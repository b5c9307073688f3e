/*
 * Wraps one POI as an entry in a power-search result list and routes its details command back to
 * the parent search view model, which shows the details for that POI. Parent and POI are both
 * fixed at construction.
 */
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class POIPowerSearchResultItemViewModel : ViewModelBase
    {
        public POIPowerSearchViewModel Parent { get; }
        public PoiViewModel POI { get; }

        public POIPowerSearchResultItemViewModel(POIPowerSearchViewModel parent, PoiViewModel poi)
        {
            Parent = parent;
            POI = poi;
        }

        #region ShowDetailsCommand

        private ICommand showDetailsCommand;
        public ICommand ShowDetailsCommand => showDetailsCommand ?? (showDetailsCommand = new CommandHandler(() => ExecuteShowDetailsCommand(), () => true));
        private void ExecuteShowDetailsCommand()
        {
            // The item holds no popup state of its own; showing the details is left entirely to
            // the parent.
            Parent.ShowPOIDetailsPopup(this.POI);
        }

        #endregion
    }
}

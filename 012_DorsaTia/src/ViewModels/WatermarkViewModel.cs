/*
 * Shows a watermark only while a video render is active under the free edition. Visibility starts
 * false and is recomputed only when MainViewModel announces IsRenderVideoActive, so the license
 * check is read at that moment and not tracked afterwards.
 */
using System.ComponentModel;
using DorsaTia.Managers;
using LicenseManager = DorsaTia.Managers.LicenseManager;

namespace DorsaTia.ViewModels
{
    public class WatermarkViewModel : ViewModelBase
    {
        #region IsVisible
        private bool isVisible;

        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }
        #endregion


        MainViewModel MainViewModel { get; }

        public WatermarkViewModel(MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;
            IsVisible = false;
            this.MainViewModel.PropertyChanged += MainViewModel_PropertyChanged;
        }

        private void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(MainViewModel.IsRenderVideoActive))
            {
                // A render under a full license gives false and a render under the free edition
                // gives true. When rendering stops, the value is false under either license.
                IsVisible = MainViewModel.IsRenderVideoActive && LicenseManager.Current.IsFreeEdition;
            }
        }
    }
}

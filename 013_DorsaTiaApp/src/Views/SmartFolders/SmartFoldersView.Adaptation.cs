using Avalonia.Controls;
using DorsaTia.App.ViewModels.SmartFolders;

namespace DorsaTia.App.Views.SmartFolders
{
    /// <summary>
    /// Breiten zabhengige Reaktionen des SmartFoldersView:
    /// Kartenleiste nur bei ausreichendem Platz, Hinweis gross oder klein.
    /// </summary>
    public partial class SmartFoldersView
    {
        /// <summary>
        /// Falls back to scale 1.0 while no view model or main view model is attached, so the width
        /// rules still work before binding.
        /// </summary>
        private double Zoom => _vm?.Main?.UiScale ?? 1.0;

        private void ApplyWidthRules(double width)
        {
            // The search area shows only from 1000 units of width, scaled by the UI zoom.
            SearchArea.IsVisible = PanelBreiten.IstBreitGenug(
                width, 1000d, Zoom);
        }

        private void ApplyHintWidthRule(double width)
        {
            // Exactly one of the two hints is visible at any time; the switch point is 350 units,
            // scaled by the zoom.
            bool gross = PanelBreiten.IstBreitGenug(
                width, 350d, Zoom);
            HintBig.IsVisible = gross;
            HintSmall.IsVisible = !gross;
        }
    }
}

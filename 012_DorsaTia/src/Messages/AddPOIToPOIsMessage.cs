/*
 * Carries a POI view model and an add action, with an optional owner window, image and flag for
 * trying a Street View image. The four constructors fill fewer of these in turn, and any left out
 * stay null or false.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class AddPOIToPOIsMessage
    {
        #region Public Constructors

        public AddPOIToPOIsMessage(Window owner, PoiViewModel poi, BitmapSource image, AddPOIAction action,
            bool tryFindStreetviewImage)
        {
            Owner = owner;
            POI = poi;
            Action = action;
            Image = image;
            TryFindStreetviewImage = tryFindStreetviewImage;
        }

        /// <summary>
        /// Leaves TryFindStreetviewImage false.
        /// </summary>
        public AddPOIToPOIsMessage(Window owner, PoiViewModel poi, BitmapSource image, AddPOIAction action)
        {
            Owner = owner;
            POI = poi;
            Action = action;
            Image = image;
        }

        /// <summary>
        /// Leaves Image null.
        /// </summary>
        public AddPOIToPOIsMessage(Window owner, PoiViewModel poi, AddPOIAction action)
        {
            Owner = owner;
            POI = poi;
            Action = action;
        }

        /// <summary>
        /// Leaves Owner and Image null.
        /// </summary>
        public AddPOIToPOIsMessage(PoiViewModel poi, AddPOIAction action)
        {
            POI = poi;
            Action = action;
        }

        #endregion Public Constructors

        #region Public Properties

        public AddPOIAction Action { get; }

        public Window Owner { get; }

        public PoiViewModel POI { get; }

        public BitmapSource Image { get; }

        /// <summary>
        /// This is the only settable property, so a receiver can change the flag after
        /// construction.
        /// </summary>
        public bool TryFindStreetviewImage { get; set; }
        #endregion Public Properties
    }
}

/*
 * Immutable notice that a hotel location was found, carrying its name, page URL, postal address,
 * map location and the object that sent it.
 */
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.Messages
{
    public class BookingComHotelLocationFoundMessage
    {
        #region Public Constructors

        public BookingComHotelLocationFoundMessage(object sender, string name, string url, string address,
            Microsoft.Maps.MapControl.WPF.Location location)
        {
            Sender = sender;
            Name = name;
            Url = url;
            Address = address;
            Location = location;
        }

        #endregion Public Constructors

        #region Public Properties

        public string Name { get; }

        public string Url { get; }

        public string Address { get; }

        public Location Location { get; }

        /// <summary>
        /// Typed as object, so a receiver has to cast it to use it as anything more specific.
        /// </summary>
        public object Sender { get; }

        #endregion Public Properties
    }
}

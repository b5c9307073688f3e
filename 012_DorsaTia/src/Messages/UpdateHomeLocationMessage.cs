/*
 * Notice of a home location update, with an address string, a location string and a map location;
 * the empty constructor leaves all three null.
 */
namespace DorsaTia.Messages
{
    public class UpdateHomeLocationMessage
    {
        #region Public Constructors

        public UpdateHomeLocationMessage()
        {
        }

        public UpdateHomeLocationMessage(string homeAddress, string homeLocation,
            Microsoft.Maps.MapControl.WPF.Location location)
        {
            HomeAddress = homeAddress;
            HomeLocation = homeLocation;
            Location = location;
        }

        #endregion Public Constructors

        #region Public Properties

        public string HomeAddress { get; }

        public string HomeLocation { get; }

        public Microsoft.Maps.MapControl.WPF.Location Location { get; }

        #endregion Public Properties
    }
}

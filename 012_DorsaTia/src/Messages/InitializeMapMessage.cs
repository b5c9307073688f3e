/*
 * Request to initialize the map, with a flag saying whether the map should also be centred.
 */
namespace DorsaTia.Messages
{
    public class InitializeMapMessage
    {
        #region Public Constructors

        public InitializeMapMessage(bool centerMap)
        {
            CenterMap = centerMap;
        }

        #endregion Public Constructors

        #region Public Properties

        public bool CenterMap { get; }

        #endregion Public Properties
    }
}

/*
 * Progress report from a video renderer, made of a status and a percentage.
 */
namespace DorsaTia.Messages
{
    public class VideoRendererMessage
    {
        #region Public Constructors

        public VideoRendererMessage(StatusEnum status)
        {
            Status = status;
            // Only Success implies 100; Started, Active and Error all report 0 here.
            Percentage = status == StatusEnum.Success ? 100 : 0;
        }

        public VideoRendererMessage(StatusEnum activity, int percentage)
        {
            Status = activity;
            Percentage = percentage;
        }

        /// <summary>
        /// Shorthand for an Active report; for example, 40 gives Active at 40 percent.
        /// </summary>
        public VideoRendererMessage(int percentage)
        {
            Status = StatusEnum.Active;
            Percentage = percentage;
        }

        #endregion Public Constructors

        #region Public Properties

        public StatusEnum Status { get; }

        public int Percentage { get; }

        #endregion Public Properties

        #region Public Enums

        /// <summary>
        /// Started, Active, Success and Error are the four states a report can carry.
        /// </summary>
        public enum StatusEnum
        {
            Started,
            Active,
            Success,
            Error,
        }

        #endregion Public Enums
    }
}

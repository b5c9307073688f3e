/*
 * Notice that a browser frame finished loading a URL, naming the browser either by enum value or
 * by string.
 */
namespace DorsaTia.Messages
{
    public class BrowserFrameLoadEndMessage
    {
        #region Public Constructors

        public BrowserFrameLoadEndMessage(BrowserInstanceEnum instanceNameEnum, string url)
        {
            InstanceNameEnum = instanceNameEnum;
            Url = url;
        }

        public BrowserFrameLoadEndMessage(string instanceName, string url)
        {
            InstanceName = instanceName;
            Url = url;
        }

        #endregion Public Constructors

        #region Public Properties

        public string Url { get; }

        /// <summary>
        /// Null when the string constructor is used; InstanceName is null when the enum constructor
        /// is used, so each message sets at most one of the two.
        /// </summary>
        public BrowserInstanceEnum? InstanceNameEnum { get; }

        public string InstanceName { get; }

        #endregion Public Properties
    }
}

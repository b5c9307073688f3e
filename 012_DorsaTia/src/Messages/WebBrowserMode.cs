namespace DorsaTia.Messages
{
    /// <summary>
    /// Where a web page is shown.
    /// </summary>
    public enum WebBrowserMode
    {
        EmbeddedBrowser,
        BrowserViewControl,
        ModalWindow
    }
}

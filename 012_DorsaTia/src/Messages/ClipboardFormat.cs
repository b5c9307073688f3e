namespace DorsaTia.Messages
{
    /// <summary>
    /// Kind of content a clipboard change carries (ClipboardChangedMessage.Format).
    /// </summary>
    public enum ClipboardFormat
    {
        Text,
        FileDrop,
        Image
    }
}

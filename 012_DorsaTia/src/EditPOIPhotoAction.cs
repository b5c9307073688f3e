namespace DorsaTia
{
    /// <summary>
    /// The actions on a POI photo.
    /// </summary>
    public enum EditPOIPhotoAction
    {
        ViewPhoto,
        SearchPhoto,
        DeletePhoto
    }
}

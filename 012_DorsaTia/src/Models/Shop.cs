/*
 * Describes a shop by id, name, URL and icon file name, and resolves the icon against the assets
 * folder supplied by PathHelper.
 */
namespace DorsaTia.Models
{
    using System;
    using System.IO;
    using DorsaTia.Helpers;

    public class Shop
    {
        #region Properties
        public int Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string Icon { get; set; }
        #endregion

        #region Calculated Properties
        /// <summary>
        /// Path.Combine joins the assets folder and Icon; if Icon is itself a rooted path, that
        /// path is returned unchanged.
        /// </summary>
        public string? IconPath => Path.Combine(PathHelper.GetAssetsFolder(), this.Icon);
        #endregion

        #region Construction

        public Shop(int id, string name, string url, string icon)
        {
            this.Id = id;
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Url = url ?? throw new ArgumentNullException(nameof(url));
            this.Icon = icon ?? throw new ArgumentNullException(nameof(icon));
        }
        #endregion
    }
}

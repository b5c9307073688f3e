/*
 * Wraps one tutorial file on the share with its local path and reads language and resolution tags
 * from the file name. ExistsLocally checks the disk on every read and never notifies by itself, so
 * code that adds or removes the file must raise its change.
 */
using Azure.Storage.Files.Shares.Models;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using DorsaTia.Models;
using System;

namespace DorsaTia.ViewModels
{
    public class ShareFileItemViewModel : ViewModelBase
    {
        #region Properties
        private ShareFileItem shareFileItem;
        private string localFilename;
        private UiCulture culture;
        private string resolution;

        public ShareFileItem ShareFileItem
        {
            get => shareFileItem;
            set => SetProperty(ref shareFileItem, value);
        }

        public string LocalFilename
        {
            get => localFilename;
            set => SetProperty(ref localFilename, value);
        }
        #endregion

        #region Constructor
        public ShareFileItemViewModel(ShareFileItem shareFileItem, string localFilename)
        {
            this.ShareFileItem = shareFileItem;
            this.LocalFilename = localFilename;

            // For example, the name "Intro [de] [720p].mp4" yields the tags "[de]" and "[720p]".
            // "[de]" sets Culture to the supported culture whose ISOCode equals "de" ignoring
            // case, or null if there is none. "[720p]" also has a letter run, "p", but the
            // resolution check keeps it out of the culture branch, and it sets Resolution to
            // "720p". A later tag overwrites an earlier one, and untagged names leave both
            // properties null.
            var matches = RegexParams.Matches(Path.GetFileNameWithoutExtension(shareFileItem.Name));
            if (matches.Count > 0)
            {
                foreach (var match in matches)
                {
                    Match m = (Match)match;
                    if (RegexCulture.IsMatch(m.Value) && !RegexResolution.IsMatch(m.Value))
                    {//-- get culture
                        string culture = RegexCulture.Match(m.Value).Value;
                        Culture = UiCulture.SupportedCultures.FirstOrDefault(c => c.ISOCode.Equals(culture, StringComparison.InvariantCultureIgnoreCase));
                    }
                    if (RegexResolution.IsMatch(m.Value))
                    {//-- get resolution
                        Resolution = RegexResolution.Match(m.Value).Value;
                    }
                }
            }
        }
        #endregion

        #region Internal
        /// <summary>
        /// Matches bracketed text with no bracket inside it.
        /// </summary>
        private static readonly Regex RegexParams = new Regex(@"\[[^[\]]*\]");
        /// <summary>
        /// Matches a run of letters and hyphens, such as "en-US".
        /// </summary>
        private static readonly Regex RegexCulture = new Regex(@"[a-z\-A-Z]+");
        private static readonly Regex RegexResolution = new Regex(@"[0-9]+?p");
        #endregion

        #region Computed properties
        /// <summary>
        /// Video file exists in local cache.
        /// </summary>
        public bool ExistsLocally => File.Exists(LocalFilename);
        #endregion

        #region Culture
        public UiCulture Culture
        {
            get => culture;
            set => SetProperty(ref culture, value);
        }
        #endregion

        #region Resolution
        public string Resolution
        {
            get => resolution;
            set => SetProperty(ref resolution, value);
        }
        #endregion
    }
}

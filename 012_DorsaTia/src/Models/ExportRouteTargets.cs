/*
 * Turns an export target into its localized label and its icon glyph. The two methods do not cover
 * the same values: Undefined has an icon but no label, and asking for an unhandled label throws.
 */
using System;
using DorsaTia.Properties;

namespace DorsaTia.Models
{

    public class ExportRouteTargets
    {
        /// <summary>
        /// Undefined, and any value without a case, throws NotSupportedException instead of
        /// returning a placeholder. Callers should ask only for targets they offer.
        /// </summary>
        public static string GetDisplayText(ExportRouteTargetEnum format)
        {
			switch(format)
			{
				case ExportRouteTargetEnum.FileSystem: return Resources.Text_Filesystem;
				case ExportRouteTargetEnum.Device: return Resources.Text_USBDevice;
				case ExportRouteTargetEnum.BaseCamp: return Resources.Text_BaseCamp;
				case ExportRouteTargetEnum.InstantSharing: return Resources.Text_InstantSharing;
				case ExportRouteTargetEnum.Cloud: return Resources.Text_TDCloud;
				case ExportRouteTargetEnum.Application: return Resources.Text_Application;
				case ExportRouteTargetEnum.TomTomPlan: return Resources.Text_TomTomPlan;
				case ExportRouteTargetEnum.ScenicWebApp : return Resources.Text_ScenicWebApp;
            }
            throw new NotSupportedException("ExportRouteTargetEnum");
        }

        /// <summary>
        /// Returns a single-character glyph string meant for an icon font, not readable text.
        /// Undefined has its own glyph here.
        /// </summary>
        public static string GetIcon(ExportRouteTargetEnum format)
        {
            switch(format)
            {
				case ExportRouteTargetEnum.Undefined: return "\uE1DE"; //Setting_Regional
				case ExportRouteTargetEnum.FileSystem: return "\uE105"; //Document
				case ExportRouteTargetEnum.Device: return "\uE88E";//Pictures_Pictures_RemoveBrowserVideoContainer
				case ExportRouteTargetEnum.BaseCamp: return "\uE17C"; //MapDownload
				// InstantSharing and Cloud share the same glyph, so the two targets look alike and
				// only their labels tell them apart.
				case ExportRouteTargetEnum.InstantSharing: return "\uE753";
				case ExportRouteTargetEnum.Cloud: return "\uE753";
				case ExportRouteTargetEnum.Application: return "\uE756"; //Forward
                case ExportRouteTargetEnum.TomTomPlan: return "\uE128"; // MapPin
                case ExportRouteTargetEnum.ScenicWebApp: return "\uE819"; // World
            }
            throw new NotSupportedException("ExportRouteTargetEnum");
        }
    }
}

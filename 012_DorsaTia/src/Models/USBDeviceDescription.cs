/*
 * Describes a USB device that can receive files. It holds identity fields such as device id,
 * serial number, model, manufacturer and friendly name. It also holds the folders on the device
 * for GPX files, for GPX files on a memory card, for POI files and for screenshots. Both
 * constructors that take arguments pass each one through GetTrimmedString before storing it. The
 * Has properties and IsValid only test whether strings are null or empty and never check that a
 * folder exists. The parameterless constructor leaves every property null, which these checks
 * treat as missing.
 */
using DorsaTia.Extensions;
using DorsaTia.DataModel;
using System.Windows.Forms;
using System.Windows;

namespace DorsaTia.Models
{
    public class USBDeviceDescription
    {
        public string DeviceId { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// USB device description
        /// </summary>
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// USB device friendly name
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Default path on USB device for GPX files.
        /// </summary>
        public string GpxFolder { get; set; }

        /// <summary>
        /// A second GPX folder, kept apart from GpxFolder and tested by HasGpxFolderMemoryCard;
        /// IsValid does not look at it.
        /// </summary>
        public string GpxFolderMemoryCard { get; set; }

        /// <summary>
        /// Null and empty both count as absent here, but a string of spaces counts as present.
        /// </summary>
        public bool HasDeviceId
        {
            get
            {
                return !string.IsNullOrEmpty(DeviceId);
            }
        }

        public bool HasGpxFolder
        {
            get
            {
                return !string.IsNullOrEmpty(GpxFolder);
            }
        }

        public bool HasGpxFolderMemoryCard
        {
            get
            {
                return !string.IsNullOrEmpty(GpxFolderMemoryCard);
            }
        }

        /// <summary>
        /// Default path on USB device for screenshot files.
        /// </summary>
        public string ScreenShotFolder { get; set; }

        /// <summary>
        /// Default path on USB device for POI files.
        /// </summary>
        public string POIFolder { get; set; }

        /// <summary>
        /// True when the USBDevice has a model or description and a GpxFolder.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Example: a device with only Description and GpxFolder set is valid, but one with
                // Model set and GpxFolder empty is not, because the folder is required in every
                // case.
                return (
                        !string.IsNullOrEmpty(Model)
                        || !string.IsNullOrEmpty(Description)
                       )
                   && !string.IsNullOrEmpty(GpxFolder);
            }
        }

        public USBDeviceDescription() { }

        /// <summary>
        /// Leaves DeviceId, SerialNumber and Manufacturer null, so a device built this way reports
        /// HasDeviceId as false.
        /// </summary>
        public USBDeviceDescription(string model, string description, string friendlyName, string gpxFolder, string gpxFolderMemoryCard, string poiFolder, string screenShotFolder)
        {
            Model = model.GetTrimmedString();
            Description = description.GetTrimmedString();
            FriendlyName = friendlyName.GetTrimmedString();
            GpxFolder = gpxFolder.GetTrimmedString();
            GpxFolderMemoryCard = gpxFolderMemoryCard.GetTrimmedString();
            POIFolder = poiFolder.GetTrimmedString();
            ScreenShotFolder = screenShotFolder.GetTrimmedString();
        }

        /// <summary>
        /// All arguments are plain strings and gpxFolder comes before gpxFolderMemoryCard and
        /// poiFolder before screenShotFolder, so swapped arguments still compile and silently land
        /// in the wrong property.
        /// </summary>
        public USBDeviceDescription(string deviceId, string serialNumber, string model, string manufacturer, string description, string friendlyName, string gpxFolder, string gpxFolderMemoryCard, string poiFolder, string screenShotFolder)
        {
            DeviceId = deviceId.GetTrimmedString();
            SerialNumber = serialNumber.GetTrimmedString();
            Model = model.GetTrimmedString();
            Manufacturer = manufacturer.GetTrimmedString();
            Description = description.GetTrimmedString();
            FriendlyName = friendlyName.GetTrimmedString();
            GpxFolder = gpxFolder.GetTrimmedString();
            GpxFolderMemoryCard = gpxFolderMemoryCard.GetTrimmedString();
            POIFolder = poiFolder.GetTrimmedString();
            ScreenShotFolder = screenShotFolder.GetTrimmedString();
        }

        public override string ToString()
        {
            // Null parts show as empty text, e.g. FriendlyName "Nav" with no model or manufacturer
            // gives "Nav -  - ".
            return $"{this.FriendlyName} - {this.Model} - {this.Manufacturer}";
        }

    }
}

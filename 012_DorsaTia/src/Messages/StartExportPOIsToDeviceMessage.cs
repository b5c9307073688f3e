/*
 * Request to start exporting POIs to a target device type, optionally with the POIs and an export
 * procedure. The constructors chain, each adding one value to those of the one before.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class StartExportPOIsToDeviceMessage
    {
        #region Public Constructors

        public StartExportPOIsToDeviceMessage(POITargetDeviceType poiTargetDeviceType)
        {
            POITargetDeviceType = poiTargetDeviceType;
        }

        public StartExportPOIsToDeviceMessage(POITargetDeviceType poiTargetDeviceType, List<PoiViewModel> pois) : this(poiTargetDeviceType)
        {
            POIs = pois;
        }

        public StartExportPOIsToDeviceMessage(POITargetDeviceType poiTargetDeviceType, List<PoiViewModel> pois, POIExportProcedureEnum exportProcedure) : this(poiTargetDeviceType, pois)
        {
            ExportProcedure = exportProcedure;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Holds the enum's default value when one of the shorter constructors was used.
        /// </summary>
        public POIExportProcedureEnum ExportProcedure { get; }

        /// <summary>
        /// False for a null list as well as an empty one, so receivers can test this one property
        /// instead of checking both.
        /// </summary>
        public bool HasPOIs
        {
            get => POIs != null && POIs.Any();
        }

        public POITargetDeviceType POITargetDeviceType { get; }

        public List<PoiViewModel> POIs { get; }

        #endregion Public Properties
    }
}

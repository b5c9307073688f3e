/*
 * Maps each routing type to the label shown for it, in a single shared observable dictionary
 * created on the first read of Items.
 */
namespace DorsaTia.Models
{
    using DorsaTia.Properties;

    public class RoutingTypes : ObservableDictionary<RoutingTypeEnum, string>
    {
        #region Singleton
        private static RoutingTypes? items;
        public static RoutingTypes Items => items ??= new RoutingTypes();
        #endregion

        #region Construction

        private RoutingTypes()
        {
            // The four online providers share one localized suffix behind a fixed provider name.
            // The straight-line and Valhalla entries use their own resource texts, the latter the
            // offline one.
            base.Add(RoutingTypeEnum.Azure, "Azure-Maps " + Resources.ComboBoxItem_RoutingTypeStandard);
            base.Add(RoutingTypeEnum.Here, "HERE-Maps " + Resources.ComboBoxItem_RoutingTypeStandard);
            base.Add(RoutingTypeEnum.Google, "Google-Maps " + Resources.ComboBoxItem_RoutingTypeStandard);
            base.Add(RoutingTypeEnum.GraphHopper, "GraphHopper-Maps " + Resources.ComboBoxItem_RoutingTypeStandard);
            base.Add(RoutingTypeEnum.AsTheCrowFlies, Resources.ComboBoxItem_RoutingTypeAsTheCrowFlies);
            base.Add(RoutingTypeEnum.Valhalla, Resources.ComboBoxItem_RoutingTypeOffline);
        }

        #endregion
    }
}

using DorsaTia.Contracts;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Values are opacity percentages, so Solid is fully opaque and Transparent keeps a third.
        /// </summary>
        public enum StrokeOpacityEnum
        {
            Solid = 100,
            Medium = 66,
            Transparent = 33
        }

        /// <summary>
        /// Values are stroke widths; each step doubles the previous one.
        /// </summary>
        public enum StrokeThicknessEnum
        {
            Thin = 2,
            Medium = 4,
            Bold = 8
        }
    }
}

namespace DorsaTia.App.Views
{
    public partial class MapSelectionWindow
    {
        /// <summary>Map selection for the given map: lists its modes and switches on selection.</summary>
        public MapSelectionWindow(ViewModels.MapViewModel map)
        {
            _map = map;
            InitializeComponent();
            FillList();
            Opened += OnOpenedClampHeight;
            KeyDown += OnWindowKeyDown;
        }
    }
}

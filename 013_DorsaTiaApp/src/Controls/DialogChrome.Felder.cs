using Avalonia.Controls;

namespace DorsaTia.App.Controls
{
    // Vorlagenteile, die OnApplyTemplate sucht: Titelleiste (Doppelklick) und Zoom-Träger.
    public partial class DialogChrome
    {
        private Panel? _titleBar;
        private Control? _zoomHost;
    }
}

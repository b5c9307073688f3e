/*
 * Code-behind whose constructor loads the control's layout from its paired AXAML markup.
 */
using Avalonia.Controls;

namespace DorsaTia.App.Views.Video;

public partial class VideoWatermarkView : UserControl
{
	public VideoWatermarkView()
	{
		InitializeComponent();
	}
}

/*
 * Carries the confirmed icon image that IconEditorViewModel sends through the MVVM Light
 * messenger.
 */
using System.Windows.Media.Imaging;

// ReSharper disable once CheckNamespace
namespace DorsaTia.Controls.Messages
{
	public class IconConfirmedMessage
	{
		public BitmapImage Icon { get; }

		public IconConfirmedMessage(BitmapImage icon)
		{
			this.Icon = icon;
		}
	}
}

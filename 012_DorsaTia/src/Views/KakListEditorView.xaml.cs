/*
 * Code-behind for a modal list editor window that scales itself on construction and refits itself
 * to the screen on load and whenever display settings change. On load it gives the view model
 * references to the window and to its customMap control. It then installs each missing Close,
 * Commit or Cancel action, which closes the window with DialogResult null, true or false
 * respectively. An action does nothing once the window is no longer visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
	/// <summary>
	/// KakListEditor.xaml 的交互逻辑
	/// </summary>
	public partial class KakListEditorView : Window
	{
		public KakListEditorViewModel DataContext
		{
			get { return (KakListEditorViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}

		public KakListEditorView()
		{
			this.InitializeComponent();

			// scale the contents of the view
			this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
			// Static event subscription, removed again when the window closes so it no longer keeps
			// this window referenced.
			SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
			Closed += (s, e) => SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;

		}

		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			this.FitToScreen();
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if ((e.Source as Grid)?.Name == "layoutRoot")
				this.DragMove();
			else if ((e.Source as Window)?.Name == "this")
				this.DragMove();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.FitToScreen();
			DataContext.View = this;
			// DataContext must be set before the window loads, since these two lines use it
			// directly.
			DataContext.Map = customMap;

			if (DataContext != null)
			{
				// assign actions from the view model
				if (DataContext.CloseAction == null)
				{
					DataContext.CloseAction = new Action(() =>
					{
						if (IsVisible)
						{
							// Null lets the caller of ShowDialog tell a plain close apart from
							// commit (true) and cancel (false).
							this.DialogResult = null;
							this.Close();
						}
					});
				}

				if (DataContext.CommitAction == null)
				{
					DataContext.CommitAction = new Action(() =>
					{
						if (IsVisible)
						{
							this.DialogResult = true;
							this.Close();
						}
					});
				}

				if (DataContext.CancelAction == null)
				{
					DataContext.CancelAction = new Action(() =>
					{
						if (IsVisible)
						{
							this.DialogResult = false;
							this.Close();
						}
					});
				}
			}
		}
	}
}

/*
 * Turns the user closing this measure-distances window into a hide, so the same window and view
 * model can be shown again, and raises Hidden so the owner learns of it.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Measure-distances editor. Closing the window hides it and raises <see cref="Hidden"/>.
/// </summary>
public partial class MeasureDistancesWindow : Window, IWindowPersistance
{
	public string PersistanceName => "MeasureDistancesView";
	public event EventHandler? Hidden;

	public MeasureDistancesWindow()
	{
		InitializeComponent();
		WindowPositionManager.Current.Attach(this);
	}

	public MeasureDistancesWindow(MeasureDistancesViewModel vm) : this() => DataContext = vm;

	protected override void OnClosing(WindowClosingEventArgs e)
	{
		base.OnClosing(e);
		// Closes for any other reason, or ones already cancelled by a handler, go through
		// unchanged.
		if (e.Cancel || e.CloseReason != WindowCloseReason.WindowClosing) return;
		e.Cancel = true;
		Hide();
		Hidden?.Invoke(this, EventArgs.Empty);
	}
}

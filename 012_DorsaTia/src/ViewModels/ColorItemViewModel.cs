/*
 * Holds one editable color entry for a list: a selection flag, a zero-based index with a one-based
 * display value, and the color split into red, green and blue channels. Setting a channel raises
 * its notification, and the OnPropertyChanged override uses that to rebuild Color from all three
 * channels.
 */
#region Using Directives

using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using DorsaTia.Commands;
using DorsaTia.Converters;
using DorsaTia.DataModel;
using DorsaTia.Helpers;
using DorsaTia.Properties;

#endregion

namespace DorsaTia.ViewModels;

public class ColorItemViewModel : ViewModelBase
{
	private bool isSelected;
	private Color color;
	private int index;
	private int red;
	private int green;
	private int blue;

	#region Public Properties

	public bool IsSelected
	{
		get { return isSelected; }
		set { SetProperty(ref isSelected, value); }
	}

	public Color Color
	{
		get { return color; }
		set { SetProperty(ref color, value); }
	}

	public int Index
	{
		get { return index; }
		set
		{
			SetProperty(ref index, value);
			// IndexDisplayText is computed from index, so it must be raised here for bindings to
			// refresh.
			OnPropertyChanged("IndexDisplayText");
		}
	}

	public int IndexDisplayText
	{
		get
		{
			return index + 1;
		}
	}

	#endregion

	public ColorItemViewModel(int index, Color color) : base()
	{
		Index = index;
		Color = color;
		// Writing the fields directly raises no notifications, so Color is not rebuilt from the
		// channels here.
		this.red = Color.R;
		this.green = Color.G;
		this.blue = Color.B;
	}

	public override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
	{
		if (propertyName == "Red" || propertyName == "Green" || propertyName == "Blue")
		{
			// Each channel is cast to a byte, so channel values are expected to lie from 0 to 255.
			Color = Color.FromRgb((byte)Red, (byte)Green, (byte)Blue);
		}

		base.OnPropertyChanged(propertyName);
	}

	public int Red
	{
		get
		{
			return red;
		}
		set
		{
			SetProperty(ref red, value);
		}
	}

	public int Green
	{
		get
		{
			return green;
		}
		set
		{
			SetProperty(ref green, value);
		}
	}

	public int Blue
	{
		get
		{
			return blue;
		}
		set
		{
			SetProperty(ref blue, value);
		}
	}
}

/*
 * Keeps a street-view heading as a signed angle with a degree text, and shows itself while either
 * street-view mode of the main view model is active. Headings arrive through SetStreetViewAngle or
 * ProcessBearing, which raise a flag while they assign the angle. The angle is written back to the
 * main view model only when slider dragging ends.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorsaTia.ViewModels
{
	/// <summary>
	/// ViewModel for the StreetViewOrientation control.
	/// </summary>
	public class StreetViewOrientationViewModel : ViewModelBase
	{
		private MainViewModel MainViewModel { get; }

		public StreetViewOrientationViewModel(MainViewModel mainViewModel)
		{
			this.MainViewModel = mainViewModel;
			// Visibility follows whichever of the two street-view flags reported a change last;
			// the two flags are not combined.
			this.MainViewModel.PropertyChanged += new PropertyChangedEventHandler(MainViewModel_PropertyChanged);
		}

		public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (propertyName == "IsSliderDragging")
			{
				// Update the StreetViewAngle of the current track only when the slider isn't dragged anymore.
				if (!IsSliderDragging)
				{
					// A cleared angle is sent as 0.
					this.MainViewModel.StreetViewAngle = (StreetViewAngle != null) ? StreetViewAngle.Value : 0;
				}
			}
			base.OnPropertyChanged(propertyName);
		}

		private void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Network StreetView
			if (e.PropertyName == "IsStreetViewActive")
			{
				IsVisible = this.MainViewModel.IsStreetViewActive;
			}

			// External StreetView
			if (e.PropertyName == "IsExternalStreetViewActive")
			{
				IsVisible = this.MainViewModel.IsExternalStreetViewActive;
			}
		}

		/// <summary>
		/// Indicates if an automatic change of StreetViewAngle is processing. (IsSliderDragging == false)
		/// </summary>
		private bool IsSetStreetViewAngleActive { get; set; }

		public void SetStreetViewAngle(int streetViewAngle)
		{
			try
			{
				// The finally block resets the flag even if the assignment throws.
				IsSetStreetViewAngleActive = true;
				StreetViewAngle = streetViewAngle;
			}
			finally
			{
				IsSetStreetViewAngleActive = false;
			}
		}

		public void ProcessBearing(double bearing)
		{
			try
			{
				IsSetStreetViewAngleActive = true;

				// bearing 0 = -0
				// bearing 90/-270 = 90
				// bearing 180/-180 = 180
				// bearing 270/-90 = -90
				// bearing 359/-1 = -1

				if (bearing >= 0 && bearing <= 180)
				{
					// Bearings from 0 to 180 keep their value, rounded half away from zero; for
					// example, 90.5 becomes 91.
					StreetViewAngle = (int)Math.Round(bearing, 0, MidpointRounding.AwayFromZero);
				}
				else if (bearing > 180 && bearing <= 360)
				{
					// Bearings above 180 up to 360 map to the negative side. For example, 270
					// gives (360 - 270) * -1 = -90, 359 gives -1, and 360 gives 0.
					StreetViewAngle = (int)Math.Round(((360 - bearing) * -1), 0, MidpointRounding.AwayFromZero);
				}
				else if (bearing < 0)
				{
					// Negative bearings at or below -180 gain 360, so -270 becomes 90 and -180
					// becomes 180. A bearing of -90 stays -90.
					StreetViewAngle = (int)Math.Round((bearing <= -180 ? bearing + 360 : bearing), 0, MidpointRounding.AwayFromZero);
				}
			}
			finally
			{
				IsSetStreetViewAngleActive = false;
			}
		}

		#region Properties

		private bool isVisible;

		public bool IsVisible
		{
			get { return isVisible; }
			set { base.SetProperty(ref isVisible, value, "IsVisible"); }
		}

		private bool isSliderDragging;

		public bool IsSliderDragging
		{
			get { return isSliderDragging; }
			set { base.SetProperty(ref isSliderDragging, value, "IsSliderDragging"); }
		}

		private int? streetViewAngle;

		public int? StreetViewAngle
		{
			get { return streetViewAngle; }
			set
			{
				base.SetProperty(ref streetViewAngle, value, "StreetViewAngle");
				// The text notification is raised as well, since StreetViewAngleText is derived
				// from this value.
				OnPropertyChanged("StreetViewAngleText");
			}
		}

		public string StreetViewAngleText
		{
			get
			{
				// A null angle shows as an empty string; an angle of 45 shows as 45°.
				if (StreetViewAngle == null)
				{
					return string.Empty;
				}

				return $"{StreetViewAngle}°";
			}
		}

		#endregion
	}
}

/*
 * Captures a window's state, startup location, position and size as JSON with Newtonsoft.Json and
 * applies such JSON back to a window. GetWindowPositionJson takes its snapshot through the
 * constructor that reads a window. SetWindowPositionJson deserializes through the parameterless
 * constructor and then calls SetWindowPosition.
 */
using Newtonsoft.Json;
using System.Windows;

namespace DorsaTia.ViewModels
{
	public class WindowPositionViewModel : ViewModelBase
	{
        #region Properties

        #region WindowState
        private System.Windows.WindowState windowState;
        public System.Windows.WindowState WindowState
        {
            get { return windowState; }
            set { SetProperty(ref windowState, value); }
        }
        #endregion
        #region WindowStartupLocation
        private System.Windows.WindowStartupLocation windowStartupLocation;
        public System.Windows.WindowStartupLocation WindowStartupLocation
        {
            get { return windowStartupLocation; }
            set { SetProperty(ref windowStartupLocation, value); }
        }
        #endregion
        #region Top
        private double top;
        public double Top
        {
            get { return top; }
            set { SetProperty(ref top, value); }
        }
        #endregion
        #region Left
        private double left;
        public double Left
        {
            get { return left; }
            set { SetProperty(ref left, value); }
        }
        #endregion
        #region Width
        private double width;
        public double Width
        {
            get { return width; }
            set { SetProperty(ref width, value); }
        }
        #endregion
        #region Height
        private double height;
        public double Height
        {
            get { return height; }
            set { SetProperty(ref height, value); }
        }
		#endregion

		#endregion // Properties

		public static string GetWindowPositionJson(Window window)
		{
            return JsonConvert.SerializeObject(new WindowPositionViewModel(window));
        }

		public static void SetWindowPositionJson(Window window, string json)
		{
			// Null or empty input leaves the window unchanged, while malformed JSON makes
			// DeserializeObject throw.
			if(!string.IsNullOrEmpty(json))
			{
				var model = JsonConvert.DeserializeObject<WindowPositionViewModel>(json);
                // The JSON literal null deserializes to a null model, which is skipped.
                if(model != null)
                {
                    model.SetWindowPosition(window);
                }
            }
		}

		/// <summary>
		/// JsonConvert uses this constructor when deserializing and then fills the properties from
		/// the JSON.
		/// </summary>
		public WindowPositionViewModel()
		{
		}

		public WindowPositionViewModel(Window window)
		{
			WindowStartupLocation = window.WindowStartupLocation;
			WindowState = window.WindowState;
			Top = window.Top;
			Left = window.Left;
			Height = window.Height;
			Width = window.Width;
		}
		public void SetWindowPosition(Window window)
		{
			// Manual is forced so the window uses the stored Top and Left instead of a computed
			// placement. The saved WindowStartupLocation is kept in the JSON but is not applied
			// here.
			window.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
			window.WindowState = WindowState;
			window.Top = Top;
			window.Left = Left;
			window.Height = Height;
			window.Width = Width;
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DorsaTia.Controls.ViewModels
{
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		private Window view;
		public Window View
		{
			get => view;
			set
			{
				view = value;
				if ( view != null )
				{
					// Removing before adding keeps a window assigned twice from raising each
					// handler twice.
					view.Closing -= OnViewClosing;
					view.Closing += OnViewClosing;
					view.Closed -= OnViewClosed;
					view.Closed += OnViewClosed;
				}
			}
		}

		protected virtual void OnViewClosing(object sender, EventArgs e)
		{
			// Ensure that you call this method at the end of the Window.Close() event.
			if ( View != null )
				View.Closing -= OnViewClosing;
		}

		protected virtual void OnViewClosed(object sender, EventArgs e)
		{
			// Ensure that you call this method at the end of the Window.Closed event.
			if ( View != null )
				View.Closed -= OnViewClosed;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		// This method is called by the Set accessor of each property.  
		// The CallerMemberName attribute that is applied to the optional propertyName  
		// parameter causes the property name of the caller to be substituted as an argument.  
		public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}

		/// <summary>
		/// Returns false and raises no event when the value is equal, so rebinding the same object
		/// is silent.
		/// </summary>
		protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = "")
		{
			if ( EqualityComparer<T>.Default.Equals( storage, value ) )
			{
				return false;
			}

			storage = value;
			OnPropertyChanged( propertyName );
			return true;
		}
	}
}

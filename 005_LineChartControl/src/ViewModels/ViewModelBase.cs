#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

#endregion

namespace LineChartControl.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///   Fires the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The delegate is read once through the null-conditional operator, so a handler
            // removed between the check and the call does not cause a null reference.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///   Determines whether the specified storage is set.
        /// </summary>
        /// <typeparam name="T">Type of property</typeparam>
        /// <param name="storage">The storage.</param>
        /// <param name="value">The value.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>
        ///   <c>true</c> if the specified storage is set; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = "")
        {
            // Setting an equal value returns false without raising PropertyChanged, so bindings
            // and listeners such as the chart's redraw do not fire redundantly.
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;

            storage = value;
            // The name comes from CallerMemberName, so calling this from a property setter reports
            // that property's name.
            OnPropertyChanged(propertyName);

            return true;
        }
    }
}

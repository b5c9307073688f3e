/*
 * Base for bindable models: SetProperty stores a value and raises PropertyChanged through the
 * virtual OnPropertyChanged only when the value changed, so subclasses can override that method to
 * react to particular properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorsaTia.ViewModels
{
    public abstract class EntityModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = "")
        {
            // Uses the type's default equality comparer; when equal, nothing is stored or raised
            // and false is returned.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

}

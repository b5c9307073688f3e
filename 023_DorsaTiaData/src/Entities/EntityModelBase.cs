/*
 * Base for change-notifying entities, plus a plain id-and-version record. SetProperty stores a
 * value and raises PropertyChanged with the caller's property name only when the default equality
 * comparer finds it different, and returns whether it stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorsaTia.Data.Entities
{
    public abstract class EntityModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) { return false; }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return true;
        }

        /// <summary>
        /// Raises the event without storing anything, for properties computed from other fields.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public sealed class SupportedVersion
    {
        public int Id { get; set; }
        public string Version { get; set; } = string.Empty;
    }
}

/*
 * Serves as the base for view models, giving them property-change notification that can be paused,
 * plus window-position handling. Setting View to a different window calls the OnViewChanged hook.
 * RestoreWindowPosition then applies the saved position through WindowPositionManager, as long as
 * the window's DataContext implements IWindowPersistance, and hooks the visibility, Closing and
 * Closed events. Hiding or closing the window saves its position, and after Closed the main window
 * is activated. View must be set before RestoreWindowPosition is called, or nothing is restored or
 * hooked.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.Managers;

namespace DorsaTia.ViewModels
{

    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        Window view;
        [JsonIgnore]
        public Window View
        {
            get
            {
                return view;
            }
            set
            {
                // Assigning the same window again does nothing, so OnViewChanged runs only on a
                // real change.
                if (view != value)
                {
                    view = value;
                    OnViewChanged(view);
                }
            }
        }
        /// <returns>True if the window was maximized on restore</returns>
        public bool RestoreWindowPosition()
        {
            // With no view, or a DataContext that is not IWindowPersistance, this returns false
            // and attaches no handlers.
            if (view != null)
            {
                if (view?.DataContext is IWindowPersistance)
                {
                    WindowPositionManager.Current.RestoreWindowPosition(view);
                    // Each handler is removed before it is added, so repeated calls leave exactly
                    // one subscription per event.
                    view.IsVisibleChanged -= OnViewVisibleChanged;
                    view.IsVisibleChanged += OnViewVisibleChanged;
                    view.Closing -= OnViewClosing;
                    view.Closing += OnViewClosing;
                    view.Closed -= OnViewClosed;
                    view.Closed += OnViewClosed;
                    // The state is read after the restore, so the caller learns whether the
                    // restored window is maximized.
                    return view.WindowState == WindowState.Maximized;
                }
            }
            return false;
        }
        private void OnViewVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The position is saved only when the window becomes hidden, not when it is shown.
            if (view != null && (bool)e.NewValue == false)
                WindowPositionManager.Current.UpdateWindowPosition(view, null);
        }
        protected virtual void OnViewClosing(object sender, EventArgs e)
        {
            // The position is saved before the BeforeClose hook runs, which gets a null parameter.
            PersistWindowPosition();
            BeforeClose(null);
        }
        protected void PersistWindowPosition()
        {
            if (View != null && View.IsVisible)
            {
                if (View?.DataContext is IWindowPersistance)
                {
                    WindowPositionManager.Current.UpdateWindowPosition(view, null);
                    // After saving, this detaches OnViewClosing, so a later Closing on the same
                    // window neither saves nor calls BeforeClose again until RestoreWindowPosition
                    // hooks it once more.
                    View.Closing -= OnViewClosing;
                }
            }
        }
        protected virtual void OnViewClosed(object sender, EventArgs e)
        {
            if (View != null)
            {
                View.Closed -= OnViewClosed;
            }
            // The handler detaches itself before activating the window that
            // MainViewModel.GetMainWindow returns.
            WindowUitilities.ActivateWindow(MainViewModel.GetMainWindow());
        }
        public virtual void OnViewChanged(Window view)
        {
        }

        public virtual void BeforeClose(object parameter = null)
        {
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        [JsonIgnore]
        public bool IsPropertyChangedSuspended { get; set; }

        public void SuspendPropertyChanged()
        {
            IsPropertyChangedSuspended = true;
        }
        public void ResumePropertyChanged()
        {
            IsPropertyChangedSuspended = false;
        }
        public virtual void OnPropertyChanged()
        {
            // One event is raised per public property found by reflection, including View and
            // IsPropertyChangedSuspended.
            PropertyInfo[] properties = GetType().GetProperties();
            foreach (PropertyInfo item in properties)
                OnPropertyChanged(item.Name);
        }

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (!IsPropertyChangedSuspended)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = "")
        {
            // An equal value returns false and raises nothing. For example, setting Locality to
            // the string it already holds fires no event.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        /// <summary>
        /// Forms that name the property by a lambda, e.g. SetProperty(ref poi, value, () => POI).
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> propertyExpression)
        {
            return SetProperty(ref storage, value, GetPropertyName(propertyExpression));
        }
        public void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            OnPropertyChanged(GetPropertyName(propertyExpression));
        }
        private static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            // The result is null when the lambda body is not a member access, such as () => a + b.
            // A null name in PropertyChangedEventArgs means all properties changed.
            return (propertyExpression.Body as MemberExpression)?.Member.Name;
        }
        #endregion
    }
}

/*
 * A WPF control that keeps a nullable DateTime Value in step with a DateTimePickerViewModel held
 * as its DataContext. A change to Value is pushed into the view model's date and time parts, and
 * then Refresh recomputes the clock angles. When the control loads, it installs a CommitValue
 * callback so that the view model can write its composed DateTimeValue back into Value. Value
 * binds two-way by default, so the round trip reaches the bound source. IsNullvalueEnabled is
 * forwarded to the view model the same way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorsaTia.DateTimePicker.ViewModels;

namespace DorsaTia.DateTimePicker;

public partial class PopupDateTimePicker : UserControl
{
    /// <summary>
    /// Any DataContext that is null or of another type is replaced by a fresh view model, so
    /// callers of this getter never receive null.
    /// </summary>
    public new DateTimePickerViewModel DataContext
    {
        get
        {
            if (base.DataContext is not DateTimePickerViewModel dataContext)
            {
                dataContext = new DateTimePickerViewModel();
                this.DataContext = dataContext;
            }
            return dataContext;
        }
        set => base.DataContext = value;
    }

    public DateTime? Value
    {
        get { return (DateTime?)GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(DateTime?), typeof(PopupDateTimePicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

    static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var timepicker = d as PopupDateTimePicker;
        if (timepicker is not null)
        {
            var value = (DateTime?)e.NewValue;
            if (value.HasValue)
            {
                // The same full DateTime goes to both properties; the view model's
                // OnPropertyChanged takes year, month and day from DateValue and hour, minute and
                // second from TimeValue.
                timepicker.DataContext.DateValue = value.Value;
                timepicker.DataContext.TimeValue = value.Value;
            }
            else
            {
                // Zeroing the parts makes the view model's DateTimeValue parse fail, so it reads
                // null until new parts are set.
                timepicker.DataContext.DateValue = null;
                timepicker.DataContext.Year = 0;
                timepicker.DataContext.Month = 0;
                timepicker.DataContext.Day = 0;
                timepicker.DataContext.TimeValue = null;
                timepicker.DataContext.Hour = 0;
                timepicker.DataContext.Minute = 0;
                timepicker.DataContext.Second = 0;
            }

        }

        timepicker.DataContext.Refresh();
    }

    public bool IsNullvalueEnabled
    {
        get { return (bool)GetValue(IsNullvalueEnabledProperty); }
        set { SetValue(IsNullvalueEnabledProperty, value); }
    }

    public static readonly DependencyProperty IsNullvalueEnabledProperty =
        DependencyProperty.Register("IsNullvalueEnabled", typeof(bool), typeof(PopupDateTimePicker), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsNullvalueEnabledPropertyChanged));

    static void OnIsNullvalueEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var timepicker = d as PopupDateTimePicker;
        if (timepicker is not null)
        {
            // When the view model receives false, it fills its date and time with the current
            // moment.
            timepicker.DataContext.IsNullvalueEnabled = (bool)e.NewValue;
        }
    }


    public PopupDateTimePicker()
    {
        DataContext = new DateTimePickerViewModel();
        InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The callback is installed only when none exists, so a second Loaded event keeps the
        // first one. Assigning Value from inside it raises OnValuePropertyChanged again, which
        // pushes the composed value back into the parts.
        if (DataContext != null && DataContext.CommitValue is null)
        {
            DataContext.CommitValue = () =>
            {
                Value = DataContext.DateTimeValue;
            };
        }
    }
}

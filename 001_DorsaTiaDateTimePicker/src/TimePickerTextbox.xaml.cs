/*
 * Code-behind whose buttons step the view model's Hour, Minute and Second up or down, wrapping at
 * the ends of their ranges. Each assignment goes through SetProperty, and the view model then
 * rebuilds TimeValue from the three parts.
 */
using System.Windows;
using System.Windows.Controls;
using DorsaTia.DateTimePicker.ViewModels;

namespace DorsaTia.DateTimePicker;

public partial class TimePickerTextbox : UserControl
{
    /// <summary>
    /// The DataContext is expected to be a DateTimePickerViewModel, usually inherited from the
    /// hosting picker; any other non-null type makes the cast throw.
    /// </summary>
    public new DateTimePickerViewModel DataContext
    {
        get => (DateTimePickerViewModel)base.DataContext;
        set => base.DataContext = value;
    }
    public TimePickerTextbox()
    {
        InitializeComponent();
    }
    private void hoursUp_Click(object sender, RoutedEventArgs e)
    {
        // 23 wraps to 0, values 0 through 22 step up by one, and a value outside 0..23 is left
        // unchanged.
        if (DataContext.Hour == 23)
        {
            DataContext.Hour = 0;
        }
        else if (DataContext.Hour >= 0 && DataContext.Hour < 24)
        {
            DataContext.Hour = DataContext.Hour + 1;
        }
    }

    private void hoursDown_Click(object sender, RoutedEventArgs e)
    {
        // 0 wraps to 23, and a value outside 0..23 is left unchanged.
        if (DataContext.Hour == 0)
        {
            DataContext.Hour = 23;
        }
        else if (DataContext.Hour > 0 && DataContext.Hour < 24)
        {
            DataContext.Hour = DataContext.Hour - 1;
        }
    }

    private void minutesUp_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext.Minute == 59)
        {
            DataContext.Minute = 0;
        }
        else if (DataContext.Minute >= 0 && DataContext.Minute < 60)
        {
            DataContext.Minute = DataContext.Minute + 1;
        }
    }


    private void minutesDown_Click(object sender, RoutedEventArgs e)
    {
        // Here the decrement comes first and the wrap second: 0 becomes -1, which the next check
        // turns into 59. Both assignments raise change notifications, and the parse of -1 briefly
        // sets TimeValue to null.
        if (DataContext.Minute >= 0 && DataContext.Minute < 60)
        {
            DataContext.Minute = DataContext.Minute - 1;
        }
        if (DataContext.Minute < 0)
        {
            DataContext.Minute = 59;
        }
    }


    private void secondsUp_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext.Second == 59)
        {
            DataContext.Second = 0;
        }
        else if (DataContext.Second >= 0 && DataContext.Second < 60)
        {
            DataContext.Second = DataContext.Second + 1;
        }
    }


    private void secondsDown_Click(object sender, RoutedEventArgs e)
    {
        // This follows the same decrement-then-wrap order as minutes: 0 passes through -1 on its
        // way to 59.
        if (DataContext.Second >= 0 && DataContext.Second < 60)
        {
            DataContext.Second = DataContext.Second - 1;
        }
        if (DataContext.Second < 0)
        {
            DataContext.Second = 59;
        }
    }
}

/*
 * Code-behind for a time view whose only logic is typing its inherited DataContext as a
 * DateTimePickerViewModel.
 */
using System.Windows.Controls;
using DorsaTia.DateTimePicker.ViewModels;

namespace DorsaTia.DateTimePicker;

public partial class TimePickerWidget : UserControl
{
    public new DateTimePickerViewModel DataContext
    {
        get => (DateTimePickerViewModel)base.DataContext;
        set => base.DataContext = value;
    }
    public TimePickerWidget()
    {
        InitializeComponent();
    }
}

/*
 * Holds a date and time as six integer parts, mirrored by the DateTime properties DateValue and
 * TimeValue, along with the clock-hand angles and the popup's open state. The OnPropertyChanged
 * override is the hub. Setting DateValue or TimeValue splits it into the part fields, while
 * changing Hour, Minute or Second rebuilds TimeValue. DateTimeValue is parsed from all six parts
 * on every read. The close command and the DateTimeValue setter invoke CommitValue, which lets the
 * host copy the composed value out.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DorsaTia.DateTimePicker.Commands;

namespace DorsaTia.DateTimePicker.ViewModels;

public class DateTimePickerViewModel : ViewModelBase
{
    /// <summary>
    /// The hosting control sets this callback; it is invoked on close and whenever the
    /// DateTimeValue setter changes the parts.
    /// </summary>
    public Action? CommitValue { get; set; }

    private bool isOpen;
    public bool IsOpen
    {
        get { return isOpen; }
        set { SetProperty(ref isOpen, value); }
    }

    private bool isNullvalueEnabled;
    public bool IsNullvalueEnabled
    {
        get { return isNullvalueEnabled; }
        set { SetProperty(ref isNullvalueEnabled, value); }
    }

    public DateTime? DateTimeValue
    {
        get
        {
            // The parts are joined into one string and parsed with the current culture's rules.
            // Any part that cannot form a valid date, such as the zero month left after clearing,
            // yields null.
            if (DateTime.TryParse($"{Year}." + $"{Month}." + $"{Day} " + $" {Hour}:" + $"{Minute}:" + $"{Second}", out DateTime value))
            {
                return value;
            }
            return null;
        }
        set
        {
            // The setter acts only when the current parts already parse and the new value is
            // non-null and different. It writes the backing fields directly, so no per-part
            // notifications fire before CommitValue runs.
            if (DateTime.TryParse($"{Year}." + $"{Month}." + $"{Day} " + $" {Hour}:" + $"{Minute}:" + $"{Second}", out DateTime current))
            {
                if (current.Equals(value) || value == null)
                {
                    return;
                }
                else
                {
                    year = value.Value.Year;
                    month = value.Value.Month;
                    day = value.Value.Day;
                    hour = value.Value.Hour;
                    minute = value.Value.Minute;
                    second = value.Value.Second;

                    CommitValue?.Invoke();
                }
            }
        }
    }

    private DateTime? dateValue;
    public DateTime? DateValue
    {
        get { return dateValue; }
        set
        {
            SetProperty(ref dateValue, value);
        }
    }

    private DateTime? timeValue;
    public DateTime? TimeValue
    {
        get { return timeValue; }
        set { SetProperty(ref timeValue, value); }
    }

    private int year;
    public int Year
    {
        get { return year; }
        set { SetProperty(ref year, value); }
    }

    private int month;
    public int Month
    {
        get { return month; }
        set { SetProperty(ref month, value); }
    }

    private int day;
    public int Day
    {
        get { return day; }
        set { SetProperty(ref day, value); }
    }

    private int hour;
    public int Hour
    {
        get { return hour; }
        set { SetProperty(ref hour, value); }
    }

    private int minute;
    public int Minute
    {
        get { return minute; }
        set { SetProperty(ref minute, value); }
    }

    private int second;
    public int Second
    {
        get { return second; }
        set { SetProperty(ref second, value); }
    }

    private double currentHourAngle;
    public double CurrentHourAngle
    {
        get { return currentHourAngle; }
        set { SetProperty(ref currentHourAngle, value); }
    }

    private double currentMinutesAngle;
    public double CurrentMinutesAngle
    {
        get { return currentMinutesAngle; }
        set { SetProperty(ref currentMinutesAngle, value); }
    }
    private double currentSecondsAngle;
    public double CurrentSecondsAngle
    {
        get { return currentSecondsAngle; }
        set { SetProperty(ref currentSecondsAngle, value); }
    }

    public void Refresh()
    {
        if (TimeValue.HasValue)
        {
            // For example, hour 3 gives 3/12*360-180 = -90 and minute 30 gives 0. Hours are not
            // reduced modulo 12, so hour 15 gives 270.
            CurrentHourAngle = TimeValue.Value.Hour / 12.0 * 360.0 - 180.0;
            CurrentMinutesAngle = TimeValue.Value.Minute / 60.0 * 360.0 - 180.0;
            CurrentSecondsAngle = TimeValue.Value.Second / 60.0 * 360.0 - 180.0;
        }
        else
        {
            CurrentHourAngle = 0.0;
            CurrentMinutesAngle = 0.0;
            CurrentSecondsAngle = 0.0;
        }
        // Bindings are told to re-read the composed value after the angles change.
        OnPropertyChanged(nameof(DateTimeValue));
    }

    public override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        if (propertyName == nameof(DateValue))
        {

            if (DateValue.HasValue)
            {
                // The backing fields are written directly, so Year, Month and Day raise no
                // notifications of their own. A null DateValue leaves the parts as they were.
                year = DateValue.Value.Year;
                month = DateValue.Value.Month;
                day = DateValue.Value.Day;
            }
        }
        if (propertyName == nameof(TimeValue))
        {

            if (TimeValue.HasValue)
            {
                // Writing the fields rather than the properties keeps this branch from re-entering
                // UpdateDateTimeInternal.
                hour = TimeValue.Value.Hour;
                minute = TimeValue.Value.Minute;
                second = TimeValue.Value.Second;
                Refresh();
            }
        }

        // Any change to the hour, minute or second rebuilds TimeValue from all three parts.
        if (propertyName == nameof(Hour))
        {
            UpdateDateTimeInternal();
        }

        if (propertyName == nameof(Minute))
        {
            UpdateDateTimeInternal();
        }
        if (propertyName == nameof(Second))
        {
            UpdateDateTimeInternal();
        }

        if (propertyName == nameof(IsOpen))
        {
            OnPropertyChanged(nameof(DateTimeValue));
        }

        // Turning nullability off fills the date and time with the current moment, so the picker
        // never shows an empty value.
        if (propertyName == nameof(IsNullvalueEnabled) && !IsNullvalueEnabled)
        {
            DateValue = DateTime.Now;
            TimeValue = DateTime.Now;
        }
        base.OnPropertyChanged(propertyName);
    }

    private void UpdateDateTimeInternal()
    {
        DateTime result = new DateTime();
        // A time-only string parses onto the current date. An out-of-range part, such as minute 60
        // or -1, fails the parse and sets TimeValue to null, which leaves the other parts
        // untouched.
        if (DateTime.TryParse($"{Hour}:{Minute}:{Second}", out result))
        {
            TimeValue = result;
        }
        else
        {
            TimeValue = null;
        }
    }

    private ICommand? openCommand;
    public ICommand OpenCommand
    {
        get
        {
            // The command is created on first access and reused afterwards; it can always execute.
            return openCommand ??= new CommandHandler(() => ExecuteOpenCommand(), () => true);
        }
    }
    private void ExecuteOpenCommand()
    {
        IsOpen = true;

        // Re-raising the three part names runs UpdateDateTimeInternal through the override,
        // rebuilding TimeValue from the current parts as the popup opens.
        OnPropertyChanged(nameof(Hour));
        OnPropertyChanged(nameof(Minute));
        OnPropertyChanged(nameof(Second));

    }

    private ICommand? closeCommand;
    public ICommand CloseCommand
    {
        get
        {
            return closeCommand ??= new CommandHandler(() => ExecuteCloseCommand(), () => true);
        }
    }
    private void ExecuteCloseCommand()
    {
        IsOpen = false;
        // Closing the popup hands the composed value to the host through the callback.
        CommitValue?.Invoke();
    }
}

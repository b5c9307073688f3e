namespace DorsaTia.App.ViewModels;

using System;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;

/// <summary>
///     Eine Länder-Zeile im Pass-Filter: Ländercode, Name, Farbe, Fundzahl und ein Häkchen.
///     Änderungen am Häkchen melden sich über den übergebenen Rückruf; beim programmatischen
///     Setzen wird der Rückruf unterdrückt.
/// </summary>
public sealed partial class PassCountryFilterItem : ObservableObject
{
    private readonly Action onChanged;
    private bool suppressCallback;

    /// <summary>
    /// The callback is suppressed while the initial check state is set, so building a row never
    /// reports a change.
    /// </summary>
    public PassCountryFilterItem(string code, string name, string color, int count, bool isChecked, Action onChanged)
    {
        this.Code = code;
        this.Name = name;
        this.Color = color;
        this.Count = count;
        this.onChanged = onChanged;
        this.suppressCallback = true;
        this.IsChecked = isChecked;
        this.suppressCallback = false;
    }

    public string Code { get; }

    public string Name { get; }

    public string Color { get; }

    public int Count { get; }

    /// <summary>
    /// Invariant culture keeps the count free of culture-specific digit grouping.
    /// </summary>
    public string CountDisplay => " (" + this.Count.ToString(CultureInfo.InvariantCulture) + ")";

    [ObservableProperty]
    private bool isChecked;

    /// <summary>Häkchen setzen ohne den Rückruf auszulösen (Auswahl-Quelle bestimmt es ohnehin).</summary>
    public void SetCheckedSilently(bool value)
    {
        // The flag is reset right after the assignment; the callback fires only for changes made
        // through the binding.
        this.suppressCallback = true;
        this.IsChecked = value;
        this.suppressCallback = false;
    }

    partial void OnIsCheckedChanged(bool value)
    {
        // The callback carries no value; the receiver reads the new state from the items.
        if (!this.suppressCallback)
        {
            this.onChanged();
        }
    }
}

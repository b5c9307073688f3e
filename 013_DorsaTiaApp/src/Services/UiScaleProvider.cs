using System.ComponentModel;

namespace DorsaTia.App.Services;

/// <summary>
/// Holds the program-wide UI zoom factor (1.0 = 100 %) that the main window sets; dialogs and
/// views that are not below the main window watch it through PropertyChanged.
/// </summary>
public sealed class UiScaleProvider : INotifyPropertyChanged
{
    public static UiScaleProvider Instance { get; } = new();

    private double _scale = 1.0;

    private UiScaleProvider()
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>The current zoom factor; a change is announced only when the value differs.</summary>
    public double Scale
    {
        get => _scale;
        set
        {
            if (_scale.Equals(value)) return;
            _scale = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Scale)));
        }
    }
}

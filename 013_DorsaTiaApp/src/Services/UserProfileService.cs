/*
 * Holds the user's experience level as a process-wide singleton and turns it into the boolean and
 * display properties that views bind to. Initialize must run first with the settings service;
 * until then the level is Beginner and changes are not saved. Setting Mode or IsSwitchEnabled
 * writes both values together and then raises PropertyChanged. A level change raises it for every
 * derived property and also fires ModeChanged.
 */
using System;
using System.ComponentModel;
using DorsaTia.App.Localization;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Services;

/// <summary>
/// Erfahrungsgrad des Nutzers (Einsteiger, Fortgeschritten, Experte): bestimmt, welche Teile der
/// Oberfläche sichtbar sind. Gespeichert unter "SelectedUserProfile" und
/// "IsSelectUserProfileEnabled" (Umschalter in der Titelleiste).
/// </summary>
public sealed class UserProfileService : INotifyPropertyChanged
{
    private const string ProfileKey = "SelectedUserProfile";
    private const string SwitchKey = "IsSelectUserProfileEnabled";

    public static UserProfileService Instance { get; } = new();

    private ISettingsService? _settings;
    private UserProfileMode _mode = UserProfileMode.Beginner;
    private bool _isSwitchEnabled = true;

    private UserProfileService()
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Meldet jeden Wechsel des Erfahrungsgrads.</summary>
    public event Action<UserProfileMode>? ModeChanged;

    /// <summary>
    /// Liest den gespeicherten Erfahrungsgrad. Ohne gespeicherten Wert (erster Start) gilt
    /// Einsteiger mit eingeschaltetem Umschalter.
    /// </summary>
    public void Initialize(ISettingsService settings)
    {
        _settings = settings;
        // A missing entry reads as 0. Any stored number outside the Beginner to Expert range is
        // handled like a first start, which also resets the switch.
        int stored = settings.Get(ProfileKey, 0);
        if (stored < (int)UserProfileMode.Beginner || stored > (int)UserProfileMode.Expert)
        {
            _mode = UserProfileMode.Beginner;
            _isSwitchEnabled = true;
        }
        else
        {
            _mode = (UserProfileMode)stored;
            _isSwitchEnabled = settings.Get(SwitchKey, true);
        }
        // Raises every property so bindings that already exist pick up the loaded state.
        // ModeChanged is not fired here.
        RaiseAll();
    }

    public UserProfileMode Mode
    {
        get => _mode;
        set
        {
            // Undefined is not a usable level and is turned into Beginner, so assigning Undefined
            // while in Beginner changes nothing.
            if (value == UserProfileMode.Undefined) value = UserProfileMode.Beginner;
            if (_mode == value) return;
            _mode = value;
            // Saved before notifying, so ModeChanged and PropertyChanged handlers see the value
            // already written to the settings.
            Save();
            RaiseAll();
            ModeChanged?.Invoke(value);
        }
    }

    /// <summary>Ob der Erfahrungsgrad über die Titelleiste umgeschaltet werden kann.</summary>
    public bool IsSwitchEnabled
    {
        get => _isSwitchEnabled;
        set
        {
            if (_isSwitchEnabled == value) return;
            _isSwitchEnabled = value;
            Save();
            // Only this name is raised because none of the derived properties read the switch.
            Raise(nameof(IsSwitchEnabled));
        }
    }

    /// <summary>True, wenn der aktuelle Grad mindestens <paramref name="minimum"/> ist.</summary>
    public bool IsEnabled(UserProfileMode minimum) => minimum <= _mode;

    /// <summary>
    /// These checks compare the enum's numeric values, so they rely on Beginner &lt; Advanced &lt;
    /// Expert. In Advanced mode, for example, AtLeastAdvanced is true and AtLeastExpert is false.
    /// </summary>
    public bool AtLeastBeginner => IsEnabled(UserProfileMode.Beginner);
    public bool AtLeastAdvanced => IsEnabled(UserProfileMode.Advanced);
    public bool AtLeastExpert => IsEnabled(UserProfileMode.Expert);

    public bool IsAdvancedMode => AtLeastAdvanced;
    public bool ShowRoutingControls => AtLeastAdvanced;
    public bool ShowMapTools => AtLeastAdvanced;

    public string CurrentDisplayName => _mode switch
    {
        UserProfileMode.Expert => Loc.Instance["TextUserProfiles_EXPERT"],
        UserProfileMode.Advanced => Loc.Instance["TextUserProfiles_ADVANCED"],
        _ => Loc.Instance["TextUserProfile_BEGINNER"]
    };

    public string CurrentColorHex => _mode switch
    {
        UserProfileMode.Expert => "#FFE53935",
        UserProfileMode.Advanced => "#FFFFA500",
        _ => "#FF4CAF50"
    };

    /// <summary>Wechselt reihum zum nächsten Grad (Einsteiger → Fortgeschritten → Experte → Einsteiger).</summary>
    public void SwitchToNext()
    {
        // Any level other than Beginner and Advanced, such as Expert, wraps round to Beginner.
        Mode = _mode switch
        {
            UserProfileMode.Beginner => UserProfileMode.Advanced,
            UserProfileMode.Advanced => UserProfileMode.Expert,
            _ => UserProfileMode.Beginner
        };
    }

    /// <summary>Eigenschaft, an die ein Bereich für den Grad <paramref name="level"/> bindet (mindestens dieser Grad).</summary>
    public static string PropertyNameFor(string level) => level switch
    {
        "Expert" => nameof(AtLeastExpert),
        "Advanced" => nameof(AtLeastAdvanced),
        _ => nameof(AtLeastBeginner)
    };

    /// <summary>
    /// Both keys are written and the settings flushed on every change. Before Initialize there is
    /// nowhere to write, so the call returns.
    /// </summary>
    private void Save()
    {
        if (_settings == null) return;
        _settings.Set(ProfileKey, (int)_mode);
        _settings.Set(SwitchKey, _isSwitchEnabled);
        _settings.Save();
    }

    private void RaiseAll()
    {
        // The list must hold every property derived from the level. One left out would keep its
        // bindings on the old value after a level change.
        foreach (var name in new[]
                 {
                     nameof(Mode), nameof(IsSwitchEnabled), nameof(AtLeastBeginner), nameof(AtLeastAdvanced),
                     nameof(AtLeastExpert), nameof(IsAdvancedMode), nameof(ShowRoutingControls), nameof(ShowMapTools),
                     nameof(CurrentDisplayName), nameof(CurrentColorHex)
                 })
            Raise(name);
    }

    private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

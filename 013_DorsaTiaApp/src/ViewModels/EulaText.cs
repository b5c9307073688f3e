/*
 * Loads the end-user licence text for a language code from embedded resources and exposes it
 * through a view model. The view model picks its initial language from its argument or from the UI
 * culture. It reloads the text whenever the selected language changes and writes the
 * show-at-startup toggle straight to the settings service, if one was given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Layout;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

public static class EulaText
{
    private const string ResourcePrefix = "DorsaTia.App.Assets.EULA.EULA-";
    public static IReadOnlyList<string> Languages { get; } = new[] { "de", "en", "fr", "es", "it", "pt", "nl" };

    public static string? Load(string? language)
    {
        // If the normalized language has no embedded text, English is tried; null comes back only
        // when neither resource exists.
        return Read(Normalize(language)) ??
               Read("en");
    }

    public static string Normalize(string? language)
    {
        // Any code is cut to its first two lowercase letters, so " DE-at " becomes "de" and is
        // kept, while "ja" is not listed and falls back to "en".
        if (string.IsNullOrWhiteSpace(language)) return "en";
        var lang = language.Trim().ToLowerInvariant();
        if (lang.Length > 2) lang = lang[..2];
        return Languages.Contains(lang) ? lang : "en";
    }

    private static string? Read(string lang)
    {
        // The resource name is the prefix plus the code plus ".txt"; a missing resource yields a
        // null stream and so a null result.
        using var stream = typeof(EulaText).Assembly.GetManifestResourceStream(ResourcePrefix + lang + ".txt");
        if (stream == null) return null;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}

/// <summary>
/// MVVM für die EULA-Ansicht. Panel und Modalfenster nutzen denselben Text,
/// dieselbe Sprache und denselben Autostart-Schalter.
/// </summary>
public sealed partial class EulaViewModel : ObservableObject
{
    public const string ShowAtStartupKey = "DisplayEulaView";

    private readonly ISettingsService? _settings;
    [ObservableProperty] private string _selectedLanguage;
    [ObservableProperty] private string _text;
    [ObservableProperty] private bool _showAtStartup;
    [ObservableProperty] private bool _isDeclineVisible = true;

    public EulaViewModel(ISettingsService? settings, string? language = null)
    {
        _settings = settings;
        // Without a settings service the licence is shown at startup by default.
        _showAtStartup = settings?.Get(ShowAtStartupKey, true) ?? true;
        _selectedLanguage = EulaText.Normalize(language ?? Loc.Instance.Culture.TwoLetterISOLanguageName);
        // Backing fields are set directly, so the change handlers below do not run during
        // construction and nothing is saved yet.
        _text = EulaText.Load(_selectedLanguage) ?? Loc.Instance["St_EulaLoadFailed"];
    }

    public IReadOnlyList<string> Languages => EulaText.Languages;

    partial void OnSelectedLanguageChanged(string value) =>
        Text = EulaText.Load(value) ?? Loc.Instance["St_EulaLoadFailed"];

    partial void OnShowAtStartupChanged(bool value)
    {
        // Without settings the toggle only changes in memory; otherwise every change is stored and
        // saved immediately.
        if (_settings == null) return;
        _settings.Set(ShowAtStartupKey, value);
        _settings.Save();
    }
}

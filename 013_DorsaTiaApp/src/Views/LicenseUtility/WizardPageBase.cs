/*
 * Base class for license wizard pages: the wizard sets NavigateTo and CloseWizard and calls the
 * activation hooks. Services are looked up on each access and can be null.
 */
using System;
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Services;
using Window = Avalonia.Controls.Window;

namespace DorsaTia.App.Views.LicenseUtility;

public abstract class WizardPageBase : UserControl
{
    /// <summary>
    /// Null when App.Services is not set or LicenseManager is not registered.
    /// </summary>
    protected LicenseManager? LicenseManager => App.Services?.GetService<LicenseManager>();

    protected ISettingsService? Settings => App.Services?.GetService<ISettingsService>();

    public Action<string>? NavigateTo { get; set; }

    public Action? CloseWizard { get; set; }

    public virtual string? PreviousPageName => null;

    public virtual void OnPageActivated() { }

    public virtual void OnPageDeactivated() { }

    protected static string L(string key) => Loc.Instance[key];

    protected static string L(string key, params object[] args) => Loc.Instance.Format(key, args);

    /// <summary>
    /// Null until the page is attached to a top level that is a Window.
    /// </summary>
    protected Window? OwnerWindow => TopLevel.GetTopLevel(this) as Window;

    /// <summary>
    /// Falls back to false when the main window view model cannot be resolved.
    /// </summary>
    protected static bool IsOfflineModeActive =>
        App.Services?.GetService<MainWindowViewModel>()?.Map.IsOfflineModeActive ?? false;

    protected static ProgressInfoManager Progress => ProgressInfoManager.Current;
}

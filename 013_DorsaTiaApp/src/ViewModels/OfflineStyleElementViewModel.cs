namespace DorsaTia.App.ViewModels;

using System;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Localization;
using DorsaTia.Core.Maps.Styles;

/// <summary>
///     Ein Kartenbestandteil in der Bearbeitungsliste: bindet Sichtbarkeit, Farben,
///     Deckkraft und Breite an das zugrunde liegende <see cref="OfflineStyleElement" />.
///     Die Änderungen werden sofort angewendet und an den Editor gemeldet.
/// </summary>
public class OfflineStyleElementViewModel : ObservableObject
{
    private readonly OfflineStyleEditorViewModel owner;

    /// <summary>
    /// Every edit goes through the owner, which decides editability and is told before and after
    /// each change.
    /// </summary>
    public OfflineStyleElementViewModel(OfflineStyleEditorViewModel owner, OfflineStyleElementDefinition definition, OfflineStyleElement element)
    {
        this.owner = owner;
        this.Definition = definition;
        this.Element = element;
    }

    public OfflineStyleElementDefinition Definition { get; }

    /// <summary>
    ///     Zugrunde liegendes Element. Nach einem Reset wird es per <see cref="Rebind" />
    ///     gegen das vorgabentreue Element getauscht.
    /// </summary>
    public OfflineStyleElement Element { get; private set; }

    public string Id => this.Definition.Id;

    /// <summary>
    ///     Anzeigename aus der Übersetzung (Schlüssel <c>MapStyle_El_&lt;Id&gt;</c>), mit der
    ///     englischen Maschinen-ID als Rückfall.
    /// </summary>
    public string DisplayName => Text("MapStyle_El_" + this.Definition.Id, this.Definition.Id);

    /// <summary>
    ///     Gruppen-Anzeigename aus der Übersetzung (<c>MapStyle_Group_&lt;Gruppe&gt;</c>).
    /// </summary>
    public string GroupName => Text("MapStyle_Group_" + this.Definition.Group.ToString(), this.Definition.Group.ToString());

    public bool HasOpacity => this.Definition.HasOpacity;

    public bool HasWidth => this.Definition.HasWidth;

    public bool HasCasing => this.Definition.HasCasing;

    public bool HasHalo => this.Definition.HasHalo;

    public bool HasDash => this.Definition.HasDash;

    public bool CanHide => this.Definition.CanHide;

    /// <summary>
    ///     Sichtbarkeit wird nur für Bestandteile freigegeben, die sich auch ausblenden lassen
    ///     dürfen.
    /// </summary>
    public bool CanToggleVisible => this.IsEditable && this.CanHide;

    /// <summary>Bearbeitbar nur in einer eigenen Kopie. Abgeschaltet = nur anzeigen.</summary>
    public bool IsEditable => this.owner.IsEditable;

    /// <summary>
    ///     Gestrichelt; teilt sich den Wert mit <see cref="OfflineStyleElement.CasingVisible" />.
    /// </summary>
    public bool Dashed
    {
        get => this.Element.CasingVisible;
        // Dashed and CasingVisible write the same flag, so toggling one also flips the other.
        set => this.Change(nameof(this.Dashed), () => this.Element.CasingVisible = value);
    }

    public bool Visible
    {
        get => this.Element.Visible;
        // An element that may not be hidden is forced back to visible whatever value arrives.
        set => this.Change(nameof(this.Visible), () => this.Element.Visible = value || !this.CanHide);
    }

    public bool CasingVisible
    {
        get => this.Element.CasingVisible;
        set => this.Change(nameof(this.CasingVisible), () => this.Element.CasingVisible = value);
    }

    /// <summary>Deckkraft in Prozent (0–100), gebunden an den 0–1-Wert des Elements.</summary>
    public int OpacityPercent
    {
        // Element holds opacity as 0–1; 0.456 shows as 46.
        get => (int)Math.Round(this.Element.Opacity * 100);
        // Input is clamped to 0–100 before scaling, so 150 stores 1.0 and -5 stores 0.
        set => this.Change(nameof(this.OpacityPercent), () => this.Element.Opacity = Math.Max(0, Math.Min(100, value)) / 100.0);
    }

    /// <summary>Breite in Prozent (25–400); 100 = unverändert.</summary>
    public int WidthPercent
    {
        get => this.Element.WidthPercent;
        // Clamped to 25–400; 10 becomes 25, 500 becomes 400.
        set => this.Change(nameof(this.WidthPercent), () => this.Element.WidthPercent = Math.Max(25, Math.Min(400, value)));
    }

    public IBrush ColorBrush => ToBrush(this.Element.Color);

    public IBrush CasingBrush => ToBrush(this.Element.CasingColor);

    public IBrush HaloBrush => ToBrush(this.Element.HaloColor);

    /// <summary>Farbwert des Elements als Text.</summary>
    public string ColorHex => this.Element.Color;

    /// <summary>
    ///     Neuer Farbwert für die angegebene Spalte (<c>which</c> = Color/Casing/Halo).
    /// </summary>
    public void SetColor(string which, string? hex)
    {
        // The column name doubles as the change key, so Color, Casing and Halo edits are tracked
        // separately.
        this.Change(which, () =>
        {
            switch (which)
            {
                case "Casing": this.Element.CasingColor = hex; break;
                case "Halo": this.Element.HaloColor = hex; break;
                // Any name other than Casing or Halo writes the main colour.
                default: this.Element.Color = hex; break;
            }
        });
    }

    /// <summary>Aktuellen Farbwert einer Spalte.</summary>
    public string? GetColor(string which)
    {
        return which switch
        {
            "Casing" => this.Element.CasingColor,
            "Halo" => this.Element.HaloColor,
            _ => this.Element.Color,
        };
    }

    /// <summary>Nach einem Reset gegen das vorgabentreue Element ersetzen.</summary>
    public void Rebind(OfflineStyleElement element)
    {
        this.Element = element;
        // Every bound value may differ on the new element, so all are raised.
        this.RaiseAll();
    }

    public void RaiseAll()
    {
        // Raises every property the UI binds, including derived brushes and editability, after any
        // change.
        foreach (var p in new[] { nameof(this.Visible), nameof(this.CasingVisible), nameof(this.Dashed), nameof(this.OpacityPercent), nameof(this.WidthPercent), nameof(this.ColorBrush), nameof(this.CasingBrush), nameof(this.HaloBrush), nameof(this.ColorHex), nameof(this.IsEditable), nameof(this.CanToggleVisible) })
        {
            this.OnPropertyChanged(p);
        }
    }

    private void Change(string property, Action apply)
    {
        // In a read-only style the setter is refused and the raise pushes the unchanged value back
        // into the control.
        if (!this.owner.IsEditable)
        {
            this.RaiseAll();
            return;
        }

        // The owner sees the element id and property before the value changes, then is told
        // afterwards.
        this.owner.BeforeChange(this.Id + "." + property);
        apply();
        this.RaiseAll();
        this.owner.AfterChange(true);
    }

    private static string Text(string key, string fallback)
    {
        var s = Loc.Instance[key];
        // A missing or empty translation falls back to the machine id.
        return string.IsNullOrEmpty(s) ? fallback : s;
    }

    private static IBrush ToBrush(string? hex)
    {
        try
        {
            // A null or unparsable colour throws here and ends up as gray instead of failing the
            // binding.
            return new SolidColorBrush(Avalonia.Media.Color.Parse(hex!));
        }
        catch
        {
            return Brushes.Gray;
        }
    }
}

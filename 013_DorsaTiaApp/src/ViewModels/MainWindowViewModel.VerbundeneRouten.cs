using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorsaTia.App.Localization;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Ein Ende einer anderen Route, das an einem Randpunkt der bearbeiteten Route anliegt und
/// dessen Verschiebung folgt. <see cref="Kennung"/> ist die GUID des Listeneintrags.
/// </summary>
public sealed record AbhaengigesEnde(string Kennung, RoutenEnde Ende);

/// <summary>
/// Regeln für verbundene Routen: Routen, deren Anfangs- oder Endpunkt auf dem Anfangs- oder
/// Endpunkt einer anderen Route liegt, hängen zusammen.
/// </summary>
public static class VerbundeneRouten
{
	/// <summary>
	/// Spielraum in Grad Breite und Länge, innerhalb dessen sich zwei Routenenden berühren
	/// (0,02° sind in Nord-Süd-Richtung rund 2 km).
	/// </summary>
	public const double Spielraum = 0.02;

	/// <summary>
	/// Ist der echte Wegpunkt <paramref name="realIdx"/> von <paramref name="anzahl"/> der
	/// erste oder letzte? Bei einem einzigen Wegpunkt ist er beides.
	/// </summary>
	public static bool IstRandpunkt(int realIdx, int anzahl, out bool amAnfang, out bool amEnde)
	{
		amAnfang = anzahl > 0 && realIdx == 0;
		amEnde = anzahl > 0 && realIdx == anzahl - 1;
		return amAnfang || amEnde;
	}

	/// <summary>Liegen die beiden Punkte innerhalb des Spielraums beieinander?</summary>
	public static bool Beruehrt(GeoLocation a, GeoLocation b) =>
		a != null && b != null
		&& Math.Abs(a.Latitude - b.Latitude) <= Spielraum
		&& Math.Abs(a.Longitude - b.Longitude) <= Spielraum;
}

public partial class MainWindowViewModel
{
	private const string ConnectedRoutesEnabledKey = "IsConnectedRoutesEnabled";

	private bool _isConnectedRoutesEnabled;

	/// <summary>
	/// Rückfrage an das Fenster (Frage, Titel), bevor eine verbundene Route angepasst wird.
	/// Ohne Fenster wird ohne Rückfrage angepasst.
	/// </summary>
	public Func<string, string, Task<bool>>? ConnectedRoutesConfirmHandler { get; set; }

	/// <summary>
	/// Verbundene Routen an: Endpunkte anliegender Routen folgen einer Verschiebung, und die
	/// anliegenden Routen werden zur ausgewählten Route halbtransparent gezeichnet.
	/// </summary>
	public bool IsConnectedRoutesEnabled
	{
		get => _isConnectedRoutesEnabled;
		set
		{
			if (_isConnectedRoutesEnabled == value)
			{
				return;
			}

			_isConnectedRoutesEnabled = value;
			_settings.Set(ConnectedRoutesEnabledKey, value);
			_settings.Save();
			OnPropertyChanged(nameof(IsConnectedRoutesEnabled));
			OnPropertyChanged(nameof(ZeigtVerbundeneRouten));
			OnPropertyChanged(nameof(ConnectedRoutesHidden));
			OnPropertyChanged(nameof(ConnectedRoutesVisible));
			UpdateMapRoutesRequested?.Invoke();
		}
	}

	/// <summary>Werden die anliegenden Routen mitgezeichnet?</summary>
	public bool ZeigtVerbundeneRouten => IsConnectedRoutesEnabled;

	/// <summary>Hat die ausgewählte Route mindestens eine anliegende Route?</summary>
	public bool HasConnectedRoutes => VerbundeneRoutenZusaetzlichAlle().Count > 0;

	public bool ConnectedRoutesHidden => !IsConnectedRoutesEnabled;

	public bool ConnectedRoutesVisible => IsConnectedRoutesEnabled;

	/// <summary>Liest den gespeicherten Schalter und beobachtet die Routenliste.</summary>
	private void InitialisiereVerbundeneRouten()
	{
		_isConnectedRoutesEnabled = _settings.Get<bool>(ConnectedRoutesEnabledKey, false);
		RoutesList.PropertyChanged += (_, e) =>
		{
			if (e.PropertyName == nameof(RoutesList.SelectedItem))
			{
				OnPropertyChanged(nameof(HasConnectedRoutes));
			}
		};
		RoutesList.Items.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasConnectedRoutes));
		// Punktänderungen melden sich über das Neuzeichnen der Routen.
		UpdateMapRoutesRequested += () => OnPropertyChanged(nameof(HasConnectedRoutes));
	}

	/// <summary>Schaltet verbundene Routen ein oder aus.</summary>
	public void SchalteVerbundeneRoutenUm()
	{
		IsConnectedRoutesEnabled = !IsConnectedRoutesEnabled;
	}

	/// <summary>Schaltet verbundene Routen ab, wenn keine Route mehr geladen ist.</summary>
	private void VerbundeneRoutenZwangsAus()
	{
		if (IsConnectedRoutesEnabled)
		{
			IsConnectedRoutesEnabled = false;
		}
	}

	/// <summary>
	/// Die Routen, die an der ausgewählten Route anliegen und zu ihr gezeichnet werden;
	/// leer, solange verbundene Routen aus sind.
	/// </summary>
	public IReadOnlyList<RouteItemViewModel> VerbundeneRoutenZusaetzlich() =>
		ZeigtVerbundeneRouten ? VerbundeneRoutenZusaetzlichAlle() : [];

	private List<RouteItemViewModel> VerbundeneRoutenZusaetzlichAlle()
	{
		RouteItemViewModel? item = RoutesList.SelectedItem;
		if (item?.SourceRoute == null || item.RealWaypoints.Count == 0)
		{
			return [];
		}

		GeoLocation anfang = item.RealWaypoints[0];
		GeoLocation ende = item.RealWaypoints[^1];
		return RoutesList.Items
			.Where(r => r != item && r.SourceRoute != null && r.RealWaypoints.Count > 1)
			.Where(r => VerbundeneRouten.Beruehrt(r.RealWaypoints[0], anfang)
				|| VerbundeneRouten.Beruehrt(r.RealWaypoints[0], ende)
				|| VerbundeneRouten.Beruehrt(r.RealWaypoints[^1], anfang)
				|| VerbundeneRouten.Beruehrt(r.RealWaypoints[^1], ende))
			.ToList();
	}

	/// <summary>Lage des ersten oder letzten echten Wegpunkts der Route, oder null ohne Wegpunkte.</summary>
	private static GeoLocation? VerbundeneRoutenKontakt(RouteItemViewModel item, bool amAnfang)
	{
		if (item?.SourceRoute == null || item.RealWaypoints.Count == 0)
		{
			return null;
		}

		return amAnfang ? item.RealWaypoints[0] : item.RealWaypoints[^1];
	}

	/// <summary>
	/// Die Enden anderer Routen, die am Ort <paramref name="ort"/> anliegen. Routen mit nur
	/// einem Wegpunkt zählen nicht, weil dort Anfang und Ende zusammenfallen.
	/// </summary>
	private List<AbhaengigesEnde> AnliegendeEnden(RouteItemViewModel item, GeoLocation ort)
	{
		List<AbhaengigesEnde> enden = new();
		foreach (RouteItemViewModel r in RoutesList.Items)
		{
			if (r == item || r.SourceRoute == null || r.RealWaypoints.Count < 2)
			{
				continue;
			}

			if (VerbundeneRouten.Beruehrt(r.RealWaypoints[0], ort))
			{
				enden.Add(new AbhaengigesEnde(r.GUID, RoutenEnde.Start));
			}

			if (VerbundeneRouten.Beruehrt(r.RealWaypoints[^1], ort))
			{
				enden.Add(new AbhaengigesEnde(r.GUID, RoutenEnde.Ende));
			}
		}
		return enden;
	}

	/// <summary>
	/// Hält vor dem Verschieben eines Randpunkts fest, welche Enden anderer Routen an seiner
	/// bisherigen Lage anliegen. Innere Punkte und ausgeschaltete verbundene Routen ergeben
	/// eine leere Liste.
	/// </summary>
	private IReadOnlyList<AbhaengigesEnde> VerbundeneRoutenVorVerschiebung(RouteItemViewModel item, int realIdx)
	{
		if (!IsConnectedRoutesEnabled || item?.SourceRoute == null)
		{
			return [];
		}

		if (!VerbundeneRouten.IstRandpunkt(realIdx, item.RealWaypoints.Count, out _, out _))
		{
			return [];
		}

		return AnliegendeEnden(item, item.RealWaypoints[realIdx]);
	}

	/// <summary>
	/// Nach einer Änderung am Anfang oder Ende der Route: Routen, deren Ende am Kontaktpunkt
	/// <paramref name="kontakt"/> anliegt, werden nach Rückfrage auf den neuen Anfangs- bzw.
	/// Endpunkt der Route gezogen und ihr Randsegment neu gerechnet.
	/// </summary>
	private async Task VerbundeneRoutenNachEndpunktAenderungAsync(RouteItemViewModel item, GeoLocation? kontakt, bool amAnfang)
	{
		if (!IsConnectedRoutesEnabled || item?.SourceRoute == null || kontakt == null || item.RealWaypoints.Count == 0)
		{
			return;
		}

		List<AbhaengigesEnde> abhaengige = AnliegendeEnden(item, kontakt);
		if (abhaengige.Count == 0)
		{
			return;
		}

		if (ConnectedRoutesConfirmHandler != null)
		{
			string namen = string.Join(", ", abhaengige
				.Select(e => RoutesList.Items.FirstOrDefault(r => r.GUID == e.Kennung)?.Name)
				.Where(n => !string.IsNullOrEmpty(n))
				.Distinct());
			string frage = $"{Loc.Instance["Mvm_UpdateConnectedRoutes"]}\n{namen}";
			if (!await ConnectedRoutesConfirmHandler(frage, Loc.Instance["Mvm_ConnectedRoutesTitle"]))
			{
				return;
			}
		}

		int realIdx = amAnfang ? 0 : item.RealWaypoints.Count - 1;
		GeoLocation ziel = item.RealWaypoints[realIdx];
		string name = item.SourceRoute.RoutePoints[item.RealWaypointFullIndices[realIdx]].Name;
		await VerbundeneRoutenNachVerschiebungAsync(item, realIdx, abhaengige, ziel, name);
	}
}

/*
 * Creates two routing profile JSON files, "Offline" and "ALLANEX", in the routing profiles folder,
 * and records in user settings that each one has been created. EnsureOfflineProfileExists runs
 * EnsureProfile once for each profile. Each run reads the raw text of every *.json file in the
 * folder and tests it with a substring predicate. If a matching file already exists, the profile's
 * flag is set. A new file is written only when no file matches and the flag is still false. So a
 * profile the user deleted is not recreated until ForgetCreatedProfiles clears both flags.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using DorsaTia.Properties;

namespace DorsaTia.Helpers;

public static class OfflineRoutingProfileHelper
{
	public const int OfflineSortingId = 0;

	public const int AllanexSortingId = 1;

	private const string IconFileName = "Motorcycle.png";

	private const string AllanexIconFileName = "04 - Super-Winding.png";

	public static void EnsureOfflineProfileExists()
	{
		// The ALLANEX profile also writes RoutingType 7, so the offline check excludes
		// RoutingOptimizations 21. Without that, the ALLANEX file would count as the offline
		// profile.
		EnsureProfile("Offline", () => Settings.Default.IsOfflineRoutingProfileCreated, delegate(bool value)
		{
			Settings.Default.IsOfflineRoutingProfileCreated = value;
		}, (string text) => ContainsInt(text, "RoutingType", 7) && !ContainsInt(text, "RoutingOptimizations", 21), CreateOfflineProfile);
		EnsureProfile("ALLANEX", () => Settings.Default.IsAllanexRoutingProfileCreated, delegate(bool value)
		{
			Settings.Default.IsAllanexRoutingProfileCreated = value;
		}, (string text) => ContainsInt(text, "RoutingOptimizations", 21), CreateAllanexProfile);
	}

	/// <summary>
	/// This matches on RoutingType 7 alone, so the ALLANEX file also counts as seeded.
	/// </summary>
	public static bool IsSeededOfflineProfile(string file)
	{
		return FileMatches(file, (string text) => ContainsInt(text, "RoutingType", 7));
	}

	/// <summary>
	/// Setzt die "schon angelegt"-Merker zurueck, damit die Profile erneut
	/// angelegt werden.
	/// </summary>
	public static void ForgetCreatedProfiles()
	{
		Settings.Default.IsOfflineRoutingProfileCreated = false;
		Settings.Default.IsAllanexRoutingProfileCreated = false;
		SettingsSaver.RequestSave();
	}

	/// <summary>
	/// wasCreated and setCreated read and write one settings flag. If the folder does not exist,
	/// the method returns without touching the flag. If create throws, the exception is logged and
	/// swallowed before setCreated runs, so the profile is tried again on the next call.
	/// </summary>
	private static void EnsureProfile(string name, Func<bool> wasCreated, Action<bool> setCreated, Func<string, bool> matches, Action<string> create)
	{
		try
		{
			string routingProfilesFolder = PathHelper.GetRoutingProfilesFolder();
			if (!Directory.Exists(routingProfilesFolder))
			{
				return;
			}
			if (Directory.EnumerateFiles(routingProfilesFolder, "*.json").Any(delegate(string f)
			{
				return FileMatches(f, matches);
			}))
			{
				// Only the in-memory flag changes here. No save is requested, so the flag reaches
				// disk only when some later RequestSave or Flush writes the settings.
				setCreated(obj: true);
			}
			else if (!wasCreated())
			{
				create(routingProfilesFolder);
				setCreated(obj: true);
				SettingsSaver.RequestSave();
			}
		}
		catch (Exception arg)
		{
			System.Diagnostics.Trace.WriteLine($"OfflineRoutingProfileHelper: Profil {name} konnte nicht angelegt werden: {arg}", "Error");
		}
	}

	/// <summary>
	/// A file that cannot be read counts as not matching. It does not abort the scan over the
	/// remaining files.
	/// </summary>
	private static bool FileMatches(string file, Func<string, bool> matches)
	{
		try
		{
			string text = File.ReadAllText(file);
			return matches(text);
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Accepts exactly two spellings: a space after the colon or none. The space form is what
	/// Formatting.Indented produces in Write, for example "RoutingType": 7.
	/// </summary>
	private static bool ContainsInt(string text, string property, int value)
	{
		string value2 = $"\"{property}\": {value}";
		string value3 = $"\"{property}\":{value}";
		return text.Contains(value2) || text.Contains(value3);
	}

	private static void CreateOfflineProfile(string folder)
	{
		// The new GUID is used both as the profile's GUID field and as its file name. Each call
		// therefore writes a new file and never overwrites an existing one.
		string text = Guid.NewGuid().ToString();
		var profile = new
		{
			MapProvider = 0,
			ShowSearch = true,
			RouteCalculationTimeframe = 40,
			EditOnly = true,
			GUID = text,
			de = "Offline",
			en = "Offline",
			sv = "Offline",
			it = "Offline",
			fr = "Hors ligne",
			es = "Sin conexión",
			fi = "Offline",
			pt = "Offline",
			nl = "Offline",
			RoutingType = 7,
			DefaultName = "Offline",
			DefaultDescription = "Routenberechnung auf dem Gerät - ohne Internetverbindung.",
			RoutingOptimizations = 2,
			AvoidRoadTypes = (string)null,
			Speed = 4,
			SpeedUnitKey = "km",
			ValhallaURLType = 0,
			AvoidArea = 6,
			IconPath = "Motorcycle.png",
			IconUri = new Uri(Path.Combine(PathHelper.GetRoutingProfilesIconFolder(), "Motorcycle.png")).AbsoluteUri
		};
		// The written JSON has RoutingType 7 and RoutingOptimizations 2. That makes the offline
		// predicate in EnsureOfflineProfileExists match it and the ALLANEX predicate not match it.
		Write(folder, text, profile, "Offline");
	}

	private static void CreateAllanexProfile(string folder)
	{
		string text = Guid.NewGuid().ToString();
		var profile = new
		{
			MapProvider = 1,
			ShowSearch = true,
			RouteCalculationTimeframe = 40,
			EditOnly = true,
			GUID = text,
			de = "ALLANEX",
			en = "ALLANEX",
			sv = "ALLANEX",
			it = "ALLANEX",
			fr = "ALLANEX",
			es = "ALLANEX",
			fi = "ALLANEX",
			pt = "ALLANEX",
			nl = "ALLANEX",
			RoutingType = 7,
			DefaultName = "Offline",
			DefaultDescription = Resources.Routing_AllanexProfileDescription,
			RoutingOptimizations = 21,
			AvoidRoadTypes = "highways",
			Speed = 4,
			SpeedUnitKey = "km",
			ValhallaURLType = 0,
			AvoidArea = 7,
			IconPath = "04 - Super-Winding.png",
			IconUri = new Uri(Path.Combine(PathHelper.GetRoutingProfilesIconFolder(), "04 - Super-Winding.png")).AbsoluteUri
		};
		// RoutingOptimizations 21 is the value the ALLANEX predicate looks for on later scans.
		Write(folder, text, profile, "ALLANEX");
	}

	private static void Write(string folder, string guid, object profile, string name)
	{
		// Property names of the anonymous object are serialized as declared. A null AvoidRoadTypes
		// is written as JSON null.
		string text = Path.Combine(folder, guid + ".json");
		File.WriteAllText(text, JsonConvert.SerializeObject(profile, Formatting.Indented));
		System.Diagnostics.Trace.WriteLine("Routingprofil " + name + " angelegt: " + text, "Info");
	}
}

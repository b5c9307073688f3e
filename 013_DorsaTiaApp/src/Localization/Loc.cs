/*
 * Singleton string source for XAML bindings through its indexer. It searches every embedded
 * .resources family whose name contains ".Resources.Strings" and returns the first non-null hit,
 * trying the managers in order. Setting Culture raises a change for "Item[]", which makes indexer
 * bindings re-read all keys. FormatKultur separately picks the culture used by Format.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace DorsaTia.App.Localization;

public sealed class Loc : INotifyPropertyChanged
{
	private readonly List<ResourceManager> _managers = new List<ResourceManager>();

	private CultureInfo _culture = CultureInfo.CurrentUICulture;

	public static Loc Instance { get; } = new Loc();

	public IReadOnlyList<string> FamilyBaseNames => _managers.Select((ResourceManager m) => m.BaseName).ToList();

	/// <summary>
	/// Kultur für Zahlen-/Datumsformatierung – unabhängig von der UI-Sprache.
	/// Null = die UI-Kultur wird verwendet.
	/// </summary>
	public CultureInfo FormatKultur { get; private set; }

	private Loc()
	{
		Assembly assembly = typeof(Loc).Assembly;
		// The ".resources" suffix is cut off to get each base name. Sorting on a bool puts names
		// that end exactly in ".Resources.Strings" first (false orders before true), so the main
		// table wins over any extra families.
		List<string> list = (from n in assembly.GetManifestResourceNames()
			where n.EndsWith(".resources", StringComparison.Ordinal)
			where n.Contains(".Resources.Strings", StringComparison.Ordinal)
			select n.Substring(0, n.Length - ".resources".Length)).OrderBy((string n) => !n.EndsWith(".Resources.Strings", StringComparison.Ordinal)).ThenBy((string n) => n, StringComparer.Ordinal).ToList();
		if (list.Count == 0)
		{
			// With no matching resource, one manager for the default base name is still added; its
			// lookups fail inside the try blocks, so callers get the key or null.
			list.Add("DorsaTia.App.Resources.Strings");
		}
		foreach (string item in list)
		{
			_managers.Add(new ResourceManager(item, assembly));
		}
	}

	/// <summary>
	/// Setzt die Formatkultur und die UI-Kultur als Vorgabe für neu erzeugte
	/// Threads und für den aufrufenden Thread.
	/// </summary>
	public void SetzeProzessweit(CultureInfo formatKultur)
	{
		FormatKultur = formatKultur;
		CultureInfo.DefaultThreadCurrentCulture = formatKultur;
		// The UI culture stays at the current language; only number and date formatting take the
		// new culture.
		CultureInfo.DefaultThreadCurrentUICulture = _culture;
		CultureInfo.CurrentCulture = formatKultur;
		CultureInfo.CurrentUICulture = _culture;
	}

	public CultureInfo Culture
	{
		get
		{
			return _culture;
		}
		set
		{
			if (!object.Equals(_culture, value))
			{
				_culture = value;
				// Both thread cultures follow the new language here, while FormatKultur keeps its
				// earlier value and still takes precedence in Format.
				CultureInfo.CurrentUICulture = value;
				CultureInfo.CurrentCulture = value;
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
			}
		}
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// Get a string from resources by ResourceManager.
	/// </summary>
	public string this[string key]
	{
		get
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}
			foreach (ResourceManager manager in _managers)
			{
				try
				{
					// An exception from one manager is swallowed so that the next family is still
					// tried.
					string text = manager.GetString(key, _culture);
					if (text != null)
					{
						return text;
					}
				}
				catch
				{
					// ignored
				}
			}
			// Falls back to the key itself so that a missing translation shows up visibly; TryGet
			// returns null instead, so callers can detect the gap.
			return key;
		}
	}

	public string? TryGet(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}
		foreach (ResourceManager manager in _managers)
		{
			try
			{
				string text = manager.GetString(key, _culture);
				if (text != null)
				{
					return text;
				}
			}
			catch
			{
				// ignored
			}
		}
		return null;
	}

	/// <summary>
	/// Alias für this[key]
	/// </summary>
	public string Get(string key)
	{
		return this[key];
	}

	/// <summary>
	/// Give me a formatted translated string
	/// </summary>
	public string Format(string key, params object[] args)
	{
		string text = this[key];
		try
		{
			// A malformed template or too few arguments, e.g. "{0} of {1}" with a single argument,
			// returns the unformatted text.
			return string.Format(FormatKultur ?? _culture, text, args);
		}
		catch
		{
			return text;
		}
	}

	public void SetCulture(string cultureCode)
	{
		if (string.IsNullOrWhiteSpace(cultureCode))
		{
			return;
		}
		try
		{
			// Unknown culture codes are ignored and the current culture stays as it is.
			Culture = CultureInfo.GetCultureInfo(cultureCode);
		}
		catch (CultureNotFoundException)
		{
		}
	}
}

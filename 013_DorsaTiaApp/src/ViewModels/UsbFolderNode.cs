using System.Collections.ObjectModel;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Ordner-Knoten des USB-Geräte-Baumes: Wurzel (<see cref="IsRoot"/>) und jeder tiefere Ordner. Kinder werden lazy
/// beim ersten Ausklappen geladen; bis dahin steckt ein Platzhalter unter dem Knoten. Geladen wird auf einem
/// Hintergrund-Faden; geleert wird über <see cref="ResetChildren"/>.
/// </summary>
public partial class UsbFolderNode : ViewModelBase
{
	private const string FortschrittName = "UsbFolderNode.KinderLesen";

	public string Name { get; }

	/// <summary>Voller Ordnerpfad.</summary>
	public string FullPath { get; }

	public bool IsRoot { get; }

	public UsbFolderNode? Parent { get; }

	public ObservableCollection<UsbFolderNode> Children { get; } = [];

	private readonly Func<string, IReadOnlyList<(string Name, string FullPath)>>? _loadChildren;
	private bool _isPlaceholder;
	private Task? _ladevorgang;

	/// <summary>
	/// Empty path and no loader, so the placeholder itself is never expandable.
	/// </summary>
	private static UsbFolderNode Placeholder() => new("…", "", false, null) { _isPlaceholder = true };

	public UsbFolderNode(string name, string fullPath, bool isRoot, UsbFolderNode? parent, Func<string, IReadOnlyList<(string Name, string FullPath)>>? loadChildren = null)
	{
		Name = name;
		FullPath = fullPath;
		IsRoot = isRoot;
		Parent = parent;
		_loadChildren = loadChildren;
		// Lazy-Baum: der Platzhalter macht den Knoten ausklappbar, geladen wird erst beim Ausklappen.
		if (loadChildren is not null)
			Children.Add(Placeholder());
	}

	public bool ShowHarddisk => IsRoot;

	public bool ShowFolderClosed => !IsRoot && !IsExpanded;

	public bool ShowFolderOpen => !IsRoot && IsExpanded;

	/// <summary>Aufgeklappt: lädt einen noch nicht geladenen Teilbaum.</summary>
	[ObservableProperty]
	private bool _isExpanded;

	partial void OnIsExpandedChanged(bool value)
	{
		OnPropertyChanged(nameof(ShowFolderClosed));
		OnPropertyChanged(nameof(ShowFolderOpen));
		if (value)
			EnsureChildrenLoaded();
	}

	/// <summary>
	/// Fire-and-forget from the property setter; errors from the loader are already swallowed
	/// inside the task.
	/// </summary>
	public async void EnsureChildrenLoaded()
	{
		await KinderLadenAsync();
	}

	/// <summary>Startet das Laden der Kind-Knoten einmalig und liefert den laufenden bzw. abgeschlossenen Vorgang.</summary>
	public Task KinderLadenAsync() => _ladevorgang ??= KinderLesenAsync();

	private async Task KinderLesenAsync()
	{
		if (_loadChildren is null)
			return;
		var loader = _loadChildren;
		var path = FullPath;
		// The root loads without a progress dialog; only deeper levels show progress and can be
		// cancelled.
		var fortschritt = !IsRoot;
		var abgebrochen = false;
		if (fortschritt)
			ProgressInfoManager.Current.Open(Loc.Instance["Progress_ReadingDirectories"], 0, 10, 1, FortschrittName);
		try {
			// Reads on a background thread; any loader exception yields an empty list, which
			// collapses the node below.
			var kinder = await Task.Run(() => { try { return loader(path); } catch { return Array.Empty<(string Name, string FullPath)>(); } });
			// Clearing happens after the await, so the placeholder stays visible while reading.
			Children.Clear();
			if (fortschritt && kinder.Count > 0)
				ProgressInfoManager.Current.Report(Loc.Instance["Progress_ReadingDirectories"], 0, kinder.Count, FortschrittName);
			foreach (var (name, vollerPfad) in kinder) {
				// Cancellation is checked per child, so a partial list is never kept; it is
				// discarded below.
				if (fortschritt && ProgressInfoManager.Current.IsCancellationRequested) {
					abgebrochen = true;
					break;
				}
				Children.Add(new UsbFolderNode(name, vollerPfad, false, this, loader));
				if (fortschritt)
					ProgressInfoManager.Current.Increment(FortschrittName);
			}
		}
		finally {
			// The progress dialog is closed even if adding children throws.
			if (fortschritt)
				ProgressInfoManager.Current.Close(FortschrittName);
		}
		if (abgebrochen) {
		  // Abbruch: zuklappen und wieder den Platzhalter einsetzen.
			IsExpanded = false;
			// Resetting also clears the cached task, so the next expansion starts a fresh read.
			ResetChildren();
			return;
		}
		// Nothing found: collapse, leaving an empty node with no placeholder until reset.
		if (Children.Count == 0)
			IsExpanded = false;
	}

	/// <summary>Fügt einen neu angelegten Kind-Knoten ein. Nur nach abgeschlossenem Laden, sonst <c>null</c>.</summary>
	public UsbFolderNode? KindEinfuegen(string name, string vollerPfad)
	{
		// Before loading finishes, adding would be wiped by the pending clear, so it is refused.
		if (_ladevorgang is null || !_ladevorgang.IsCompleted)
			return null;
		var kind = new UsbFolderNode(name, vollerPfad, false, this, _loadChildren!);
		Children.Add(kind);
		return kind;
	}

	public void KindEntfernen(UsbFolderNode kind) => Children.Remove(kind);

	/// <summary>Verwirft den bisher geladenen Teilbaum; das nächste Ausklappen lädt ihn neu.</summary>
	public void ResetChildren()
	{
		_ladevorgang = null;
		Children.Clear();
		if (_loadChildren is not null)
			Children.Add(Placeholder());
		// A still expanded node reloads immediately instead of showing only the placeholder.
		if (IsExpanded)
			EnsureChildrenLoaded();
	}
}

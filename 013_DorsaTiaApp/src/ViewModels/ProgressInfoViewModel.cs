/*
 * Shows up to two progress bars from an ordered collection of named progress entries: the first
 * entry feeds the primary bar and the second feeds the secondary bar. The public methods find
 * entries by name, create, change or remove them, and then call Refresh. Refresh is needed because
 * the bar properties are computed from the collection, so a change inside an entry does not by
 * itself notify anything bound to this view model. When the collection is empty, the bars fall
 * back to 0 to 100 with value 0 and empty text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace DorsaTia.App.ViewModels
{
	public partial class ProgressInstance : ObservableObject
	{
		[ObservableProperty]
		private string _instanceName = "";

		[ObservableProperty]
		private int _minimum = 0;

		[ObservableProperty]
		private int _maximum = 100;

		[ObservableProperty]
		private int _value = 0;

		[ObservableProperty]
		private string _text = "";
	} // class


	public partial class ProgressInfoViewModel : ViewModelBase
	{
		// -----------------------------------------------------
		// View-Properties (erste Instanz für Primary, zweite für Secondary,
		// wobei Secondary nur angezeigt wird wenn Stack-Größe >= 2)
		// -----------------------------------------------------
		public ObservableCollection<ProgressInstance> InstanceStack { get; } = new();

		public bool IsOpen => InstanceStack.Count > 0;
		/// <summary>
		/// A third or later entry is kept and can be changed by name, but no property here shows
		/// it.
		/// </summary>
		public bool HasSecondary => InstanceStack.Count >= 2;
		public bool HasHinweis => !string.IsNullOrWhiteSpace(Hinweis);

		public string Text => InstanceStack.FirstOrDefault()?.Text ?? "";
		public string TextSecondary => InstanceStack.Skip(1).FirstOrDefault()?.Text ?? "";

		/// <summary>
		/// Without a first entry the range is 0 to 100, the same as a new entry's defaults.
		/// </summary>
		public int Minimum => InstanceStack.FirstOrDefault()?.Minimum ?? 0;
		public int Maximum => InstanceStack.FirstOrDefault()?.Maximum ?? 100;
		public int Value => InstanceStack.FirstOrDefault()?.Value ?? 0;
		public int MinimumSecondary => InstanceStack.Skip(1).FirstOrDefault()?.Minimum ?? 0;
		public int MaximumSecondary => InstanceStack.Skip(1).FirstOrDefault()?.Maximum ?? 100;
		public int ValueSecondary => InstanceStack.Skip(1).FirstOrDefault()?.Value ?? 0;

		/// <summary>
		/// Hinweis is independent of the collection, so it notifies HasHinweis through the
		/// attribute and not through Refresh.
		/// </summary>
		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(HasHinweis))]
		private string _hinweis = "";

		// -----------------------------------------------------
		// Commands
		// -----------------------------------------------------
		/// <summary>
		/// Erstellt eine Instanz mit dem angegebenen Namen und fügt diese ans Ende des Stacks hinzu.
		/// Wird bereits eine Instanz mit dem Namen gefunden so wird diese aktualisiert.
		/// </summary>
		public void Open(string text, int minimum, int maximum, int value, string instanceName)
		{
			// Opening a name that already exists changes that entry in place and keeps its
			// position, so it does not move it to the primary or secondary slot.
			var existing = InstanceStack.FirstOrDefault(i => i.InstanceName == instanceName);
			if (existing is not null)
			{
				existing.Text = text;
				existing.Minimum = minimum;
				existing.Maximum = maximum;
				existing.Value = value;
			}
			else
			{
				InstanceStack.Add(new ProgressInstance { InstanceName = instanceName, Text = text, Minimum = minimum, Maximum = maximum, Value = value });
			}
			Refresh();
		}

		/// <summary>
		/// Entfernt alle Instanzen mit dem angegebenen Namen aus dem Stack
		/// </summary>
		public void Close(string instanceName)
		{
			// ToList copies the matches first, because removing items from the collection while it
			// is being enumerated would throw.
			foreach (var item in InstanceStack.Where(i => i.InstanceName == instanceName).ToList())
				InstanceStack.Remove(item);
			Refresh();
		}

		/// <summary>
		/// Entfernt alle Instanzen
		/// </summary>
		public void CloseAll()
		{
			InstanceStack.Clear();
			Refresh();
		}

		/// <summary>
		/// The setters ignore an unknown name and return before Refresh, so nothing is notified.
		/// </summary>
		public void SetText(string text, string instanceName)
		{
			var instance = Find(instanceName);
			if (instance is null) return;
			instance.Text = text;
			Refresh();
		}

		public void SetValue(int value, string instanceName)
		{
			var instance = Find(instanceName);
			if (instance is null) return;
			instance.Value = value;
			Refresh();
		}

		public void SetMaximum(int maximum, string instanceName)
		{
			var instance = Find(instanceName);
			if (instance is null) return;
			instance.Maximum = maximum;
			Refresh();
		}

		public void Increment(string instanceName)
		{
			// An unknown name falls back to the last entry, which is the most recently added one
			// unless Close removed it.
			var instance = Find(instanceName) ?? InstanceStack.LastOrDefault();
			if (instance is null) return;
			instance.Value++;

			// Für unbestimmte Ladebalken erhöht sich das Maximum fortan auf Value + 10, damit ein optisches Laden stattfindet.
			if (instance.Value > instance.Maximum)
				instance.Maximum = instance.Value + 10;

			Refresh();
		}

		private ProgressInstance? Find(string instanceName) => InstanceStack.FirstOrDefault(i => i.InstanceName == instanceName);

		/// <summary>
		/// Raises change notifications for every computed bar property, so bindings read the
		/// current first and second entries again.
		/// </summary>
		private void Refresh()
		{
			OnPropertyChanged(nameof(IsOpen));
			OnPropertyChanged(nameof(HasSecondary));
			OnPropertyChanged(nameof(Text));
			OnPropertyChanged(nameof(TextSecondary));
			OnPropertyChanged(nameof(Minimum));
			OnPropertyChanged(nameof(Maximum));
			OnPropertyChanged(nameof(Value));
			OnPropertyChanged(nameof(MinimumSecondary));
			OnPropertyChanged(nameof(MaximumSecondary));
			OnPropertyChanged(nameof(ValueSecondary));
		}
	} // Class
}

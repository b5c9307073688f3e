/*
 * Wraps a warning with a checkable flag for a filter list and displays the warning's Event text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Data;

namespace DorsaTia.App.Views
{
	public partial class WarningFilterItem(bool isChecked, Warning res) : ObservableObject
	{
		[ObservableProperty]
		private bool _isChecked = isChecked;

		public Warning? Warning { get; } = res;

		public string DisplayText => Warning!.Event!;
	}
}

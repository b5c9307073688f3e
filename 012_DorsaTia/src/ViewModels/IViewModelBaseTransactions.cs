namespace DorsaTia.ViewModels;

#region IViewModelBaseTransactions

/// <summary>
/// A dialog view model that keeps its edits in one database transaction: Commit saves and ends it,
/// Rollback discards it; both close the dialog.
/// </summary>
public interface IViewModelBaseTransactions
{
	void Commit();

	void Rollback();
}

#endregion

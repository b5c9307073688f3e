#region Using Directives

using System;
using System.Runtime.CompilerServices;
using System.Windows;
using DorsaTia.Commands;
using DorsaTia.DataModel;

#endregion

namespace DorsaTia.ViewModels;

#region ViewModelBaseTransactions

/// <summary>
/// Dialog view model that opens a database transaction when it is built and ends it through Commit
/// or Rollback, which also close the dialog.
/// </summary>
public class ViewModelBaseTransactions : ViewModelBase, IViewModelBaseTransactions
{
	#region Public Properties

	public Action CloseDialogAction { get; set; }

	public Action CancelDialogAction { get; set; }

	#endregion

	#region Private Properties

	protected GpxDataModel DB { get; set; }

	protected System.Data.Entity.DbContextTransaction Transaction { get; set; }

	#endregion

	#region Constructor

	public ViewModelBaseTransactions(GpxDataModel db)
	{
		DB = db;
		// The transaction starts here, so every edit made while the dialog is open belongs to it
		// until Commit or Rollback.
		Transaction = DB.Database.BeginTransaction();
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Saves and commits the changes and closes the dialog window
	/// </summary>
	public virtual void Commit()
	{
		// Changes must be saved before the commit; committing first would leave pending edits
		// outside the transaction.
		DB.SaveChanges();
		Transaction.Commit();
		// CloseDialogAction must be assigned before Commit is called, otherwise this throws after
		// the data is already committed.
		CloseDialogAction();
	}

	/// <summary>
	/// Rolls back the changes and closes the dialog window
	/// </summary>
	public virtual void Rollback()
	{
		Transaction.Rollback();
		CancelDialogAction();
	}

	#endregion
}

#endregion

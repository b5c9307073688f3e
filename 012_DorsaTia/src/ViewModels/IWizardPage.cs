using System;
using System.Threading.Tasks;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// A page of the licence utility wizard: LicenseUtilityMainViewModel refreshes the page it
    /// shows, saves it before leaving, and asks it which page type comes before it.
    /// </summary>
    public interface IWizardPage
    {
        Task RefreshAsync();

        Task SaveChanges();

        Type GetPreviousView();
    }
}

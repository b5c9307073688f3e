namespace DorsaTia.ViewModels
{
    /// <summary>
    /// What the user chose in the pass dialog (PassDialogViewModel.Result); None until a choice is made.
    /// </summary>
    public enum PassDialogActionEnum
    {
        None,
        Close,
        EndRouteHere,
        IntegrateIntoRoute,
        OpenStreetView,
        StartNewRoute
    }
}

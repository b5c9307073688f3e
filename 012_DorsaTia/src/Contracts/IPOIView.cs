/*
 * Contract for a view whose data context is an optional PoiViewModel.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Contracts;

public interface IPOIView
{
    PoiViewModel? DataContext { get; set; }
}

/*
 * Hands the "Routes" table and the Route file kind to GpxItemRepository, adding no members of its
 * own.
 */
using DorsaTia.Data.Entities;

namespace DorsaTia.Data.Repositories;

public sealed class RouteRepository : GpxItemRepository<Route>
{
    internal RouteRepository(TdDatabase db) : base(db) { }
    protected override string Table => "Routes";
    protected override DatabaseFileKind Kind => DatabaseFileKind.Route;
}

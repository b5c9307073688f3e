/*
 * Root of a route reply, holding its list of Route entries.
 */
using System.Collections.Generic;

namespace DorsaTia.AzureMaps.Api.RouteResponse
{
  public class ServiceResponse
  {
    public List<Route> Routes { get; set; }
  }
}

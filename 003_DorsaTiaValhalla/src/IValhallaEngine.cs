using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Valhalla;

/// <summary>
/// Routing backend.
///
/// Every call is JSON in, JSON out: the caller hands over a Valhalla request
/// document and gets the raw Valhalla response document back.
/// </summary>
public interface IValhallaEngine {
  /// <summary>Short backend identifier.</summary>
  string Name { get; }

  /// <summary>True if the backend is ready to route.</summary>
  bool IsAvailable { get; }

  /// <summary>Sets up the backend.</summary>
  /// <param name="configJson">Valhalla config JSON.</param>
  bool Configure(string configJson);

  /// <summary>
  /// Sends a Valhalla /route request document; the task resolves to the
  /// raw Valhalla response document.
  /// </summary>
  Task<string> RouteAsync(string requestJson, CancellationToken ct = default);

  /// <summary>Sends a Valhalla /trace_attributes request document.</summary>
  Task<string> TraceAttributesAsync(string requestJson, CancellationToken ct = default);
}

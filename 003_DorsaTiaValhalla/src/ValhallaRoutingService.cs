/*
 * Offers route and alternative-route lookups that pick a local native engine or an HTTP engine,
 * build the request, run it and parse the reply. The native engine is chosen when its library is
 * available and the tile service has tiles. Otherwise the HTTP engine is used if present and
 * available. Before each native request, PrepareEngine loads the active region's configuration.
 * Both lookups turn any failure other than cancellation into a logged null or empty result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Valhalla
{
    /// <summary>
    /// Öffentliche Fassade: wählt Native (Region installiert & Lib vorhanden) oder HTTP.
    /// </summary>
    public sealed class ValhallaRoutingService
    {
        private readonly NativeValhallaEngine _native;
        private readonly HttpValhallaEngine _http;
        private readonly ValhallaTileService _tiles;

        /// <summary>
        /// Only the native engine is required. Without a tile service the native engine is never
        /// chosen, and without an HTTP engine there is no second choice.
        /// </summary>
        public ValhallaRoutingService(NativeValhallaEngine native, ValhallaTileService tiles = null, HttpValhallaEngine http = null)
        {
            _native = native ?? throw new ArgumentNullException(nameof(native));
            _tiles = tiles;
            _http = http;
        }

        public bool IsAvailable => NativeReady || (_http != null && _http.IsAvailable);

        private bool NativeReady => _native.IsAvailable && _tiles != null && _tiles.HasTiles;

        /// <summary>
        /// Null when no engine is currently usable; the choice is made again on every read.
        /// </summary>
        public string SelectedEngineName => SelectEngine()?.Name;

        public async Task<ValhallaRouteResult> GetRouteAsync(IReadOnlyList<ValhallaGeoPoint> waypoints,
            ValhallaRouteOptions options, string language = null, CancellationToken ct = default)
        {
            try
            {
            // Every early exit returns null, so callers get null for too few waypoints, no engine,
            // an empty reply or a reply without a route.
            if (waypoints == null || waypoints.Count < 2)
            {
                ValhallaDiag.Log("Valhalla: weniger als 2 Wegpunkte → kein Routing");
                return null;
            }
            var engine = PrepareEngine();
            if (engine == null)
            {
                return null;
            }

            // Null options are replaced by defaults here and again for the curviest test below, so
            // both see the same settings.
            var json = ValhallaRequestBuilder.BuildRequestJson(waypoints, options ?? new ValhallaRouteOptions(), language);
            ValhallaDiag.Log($"Valhalla[{engine.Name}] req mode={options?.TravelMode} wpts={waypoints.Count}");
            var responseJson = await engine.RouteAsync(json, ct).ConfigureAwait(false);
            if (string.IsNullOrEmpty(responseJson)) return null;

            // The WantsCurviest test that made the builder ask for alternates also decides whether
            // the parser picks the curviest one. With more than two waypoints no alternates are
            // requested, so the primary route comes back.
            var parsed = ValhallaResponseParser.Parse(responseJson,
                ValhallaRequestBuilder.WantsCurviest(options ?? new ValhallaRouteOptions()),
                ValhallaDiag.Log);
            if (parsed == null)
                ValhallaDiag.Log("Valhalla: Antwort ohne verwertbare Route");
            else
                ValhallaDiag.Log($"Valhalla OK: {parsed.Points.Count} pts, " +
                    $"{parsed.Maneuvers.Count} maneuvers, {parsed.DistanceMeters:F0} m");
            return parsed;
            }
            catch (OperationCanceledException)
            {
                // Cancellation reaches the caller. Any other exception, including invalid JSON
                // from the parser, is logged and becomes null.
                throw;
            }
            catch (Exception ex)
            {
                ValhallaDiag.Log("Valhalla EXCEPTION: " + ex.GetType().Name + ": " + ex.Message);
                return null;
            }
        }

        // Liefert bis zu 3 alternative Routen (primary + alternates).
        // Alternates-Request ist auf 2-Punkt-Anfragen begrenzt (Valhalla-Constraint).
        public async Task<IReadOnlyList<ValhallaRouteResult>> GetRouteAlternativesAsync(IReadOnlyList<ValhallaGeoPoint> waypoints,
            ValhallaRouteOptions options, string language = null, CancellationToken ct = default)
        {
            try
            {
            // Exactly two waypoints are required because the builder adds alternates only to
            // two-point requests. Any other count returns an empty list without sending a request.
            if (waypoints == null || waypoints.Count != 2)
            {
                ValhallaDiag.Log("Valhalla alternates: nur 2-Punkt-Requests liefern Alternativen → keine Anfrage");
                return Array.Empty<ValhallaRouteResult>();
            }
            var engine = PrepareEngine();
            if (engine == null) return Array.Empty<ValhallaRouteResult>();

            var json = ValhallaRequestBuilder.BuildRequestJson(waypoints, options ?? new ValhallaRouteOptions(), language, requestAlternates: true);
            ValhallaDiag.Log($"Valhalla[{engine.Name}] alternates req mode={options?.TravelMode}");
            var responseJson = await engine.RouteAsync(json, ct).ConfigureAwait(false);
            if (string.IsNullOrEmpty(responseJson)) return Array.Empty<ValhallaRouteResult>();

            var list = ValhallaResponseParser.ParseAll(responseJson);
            ValhallaDiag.Log($"Valhalla alternates: {list.Count} Route(n)");
            return list;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ValhallaDiag.Log("Valhalla alternates EXCEPTION: " + ex.GetType().Name + ": " + ex.Message);
                return Array.Empty<ValhallaRouteResult>();
            }
        }

        /// <summary>
        /// For the native engine, the active region's configuration is built and passed to
        /// Configure on every call. If that fails, the request ends with null and the HTTP engine
        /// is not tried instead.
        /// </summary>
        private IValhallaEngine PrepareEngine()
        {
            var engine = SelectEngine();
            if (engine == null)
            {
                ValhallaDiag.Log("Valhalla: keine Engine verfügbar (native lib/Tiles fehlen, keine HTTP-URL)");
                return null;
            }

            if (engine.Name == "native")
            {
                var configJson = _tiles?.BuildConfigJsonForActiveRegion();
                if (configJson == null)
                {
                    ValhallaDiag.Log("Valhalla: keine aktive Region/Tiles installiert → kein Offline-Routing");
                    return null;
                }
                if (!engine.Configure(configJson))
                {
                    ValhallaDiag.Log("Valhalla: Engine konnte nicht konfiguriert werden");
                    return null;
                }
            }
            return engine;
        }

        /// <summary>
        /// Native takes priority over HTTP, and IsAvailable uses the same two tests.
        /// </summary>
        private IValhallaEngine SelectEngine()
        {
            if (NativeReady) return _native;
            if (_http != null && _http.IsAvailable) return _http;
            return null;
        }
    }
}

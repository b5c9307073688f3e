using System;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Valhalla
{
    /// <summary>How a /trace_attributes call ended.</summary>
    public enum ValhallaTraceStatus
    {
        /// <summary>The engine returned a response document (possibly an error document).</summary>
        Answered,
        /// <summary>The engine returned nothing for this request.</summary>
        NoAnswer,
        /// <summary>The engine itself cannot be used: library missing, not configurable, or it failed.</summary>
        EngineFailure,
    }

    /// <summary>Result of <see cref="ValhallaTrace.TraceAttributesWithResetAsync"/>.</summary>
    public sealed class ValhallaTraceOutcome
    {
        public ValhallaTraceOutcome(ValhallaTraceStatus status, string json, string detail)
        {
            Status = status;
            Json = json;
            Detail = detail;
        }

        public ValhallaTraceStatus Status { get; }

        /// <summary>Response document; set when <see cref="Status"/> is Answered.</summary>
        public string Json { get; }

        /// <summary>What went wrong, for the log; null when answered.</summary>
        public string Detail { get; }
    }

    public static class ValhallaTrace
    {
        /// <summary>
        /// Sends a /trace_attributes request on a freshly configured engine: a native engine drops
        /// its actor first, so a tile package that changed since the last call is read again. Never
        /// throws except on cancellation; failures come back as the outcome's status.
        /// </summary>
        public static async Task<ValhallaTraceOutcome> TraceAttributesWithResetAsync(this IValhallaEngine engine,
            string configJson, string requestJson, CancellationToken ct = default)
        {
            if (engine == null || !engine.IsAvailable)
                return new ValhallaTraceOutcome(ValhallaTraceStatus.EngineFailure, null, "Engine nicht verfügbar");
            try
            {
                (engine as NativeValhallaEngine)?.Reset();
                if (!engine.Configure(configJson))
                    return new ValhallaTraceOutcome(ValhallaTraceStatus.EngineFailure, null, "Engine nicht konfigurierbar");
                var json = await engine.TraceAttributesAsync(requestJson, ct).ConfigureAwait(false);
                return string.IsNullOrWhiteSpace(json)
                    ? new ValhallaTraceOutcome(ValhallaTraceStatus.NoAnswer, null, "leere Antwort")
                    : new ValhallaTraceOutcome(ValhallaTraceStatus.Answered, json, null);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                return new ValhallaTraceOutcome(ValhallaTraceStatus.EngineFailure, null, ex.GetType().Name + ": " + ex.Message);
            }
        }
    }
}

using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Valhalla
{
    /// <summary>
    /// In-process routing backend over the native Valhalla library ("valhalla": valhalla.dll,
    /// libvalhalla.so, libvalhalla.dylib), looked up next to the program and on the system's
    /// library path. The library is expected to export this C interface (UTF-8 strings, result
    /// strings freed through vt_free_string):
    /// <code>
    /// void*       vt_actor_create(const char* config_json);   // null on failure
    /// void        vt_actor_destroy(void* actor);
    /// char*       vt_route(void* actor, const char* request_json);
    /// char*       vt_trace_attributes(void* actor, const char* request_json);   // optional
    /// void        vt_free_string(char* s);
    /// </code>
    /// Where the library or one of the required exports is missing, <see cref="IsAvailable"/> is
    /// false and every call fails.
    /// </summary>
    public sealed class NativeValhallaEngine : IValhallaEngine
    {
        public const string LibraryName = "valhalla";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr ActorCreateFn([MarshalAs(UnmanagedType.LPUTF8Str)] string configJson);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ActorDestroyFn(IntPtr actor);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr ActionFn(IntPtr actor, [MarshalAs(UnmanagedType.LPUTF8Str)] string requestJson);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void FreeStringFn(IntPtr s);

        /// <summary>Entry points of the loaded library; null when it is absent.</summary>
        private sealed class Api
        {
            public ActorCreateFn Create;
            public ActorDestroyFn Destroy;
            public ActionFn Route;
            public ActionFn TraceAttributes;
            public FreeStringFn FreeString;
        }

        // The library is loaded once per process; engines only hold their own actor.
        private static readonly Lazy<Api> SharedApi = new Lazy<Api>(LoadApi, LazyThreadSafetyMode.ExecutionAndPublication);

        // The actor is not thread-safe: one call at a time.
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        private IntPtr _actor;
        private string _configJson;

        public string Name => "native";

        /// <summary>True when the native library with its routing exports is loaded.</summary>
        public bool IsAvailable => SharedApi.Value != null;

        /// <summary>True when the library can also map-match (exports vt_trace_attributes).</summary>
        public bool IsTraceSupported => SharedApi.Value?.TraceAttributes != null;

        private static Api LoadApi()
        {
            try
            {
                if (!NativeLibrary.TryLoad(LibraryName, typeof(NativeValhallaEngine).Assembly,
                        DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.SafeDirectories, out var lib)
                    && !NativeLibrary.TryLoad(LibraryName, out lib))
                {
                    ValhallaDiag.Log("Valhalla native: Bibliothek '" + LibraryName + "' nicht vorhanden");
                    return null;
                }

                var api = new Api
                {
                    Create = Export<ActorCreateFn>(lib, "vt_actor_create"),
                    Destroy = Export<ActorDestroyFn>(lib, "vt_actor_destroy"),
                    Route = Export<ActionFn>(lib, "vt_route"),
                    TraceAttributes = Export<ActionFn>(lib, "vt_trace_attributes"),
                    FreeString = Export<FreeStringFn>(lib, "vt_free_string"),
                };
                if (api.Create == null || api.Destroy == null || api.Route == null || api.FreeString == null)
                {
                    ValhallaDiag.Log("Valhalla native: Bibliothek geladen, aber ohne vt_actor_create/vt_route – nicht nutzbar");
                    return null;
                }
                ValhallaDiag.Log("Valhalla native: Bibliothek geladen" +
                    (api.TraceAttributes == null ? " (ohne vt_trace_attributes)" : string.Empty));
                return api;
            }
            catch (Exception ex)
            {
                ValhallaDiag.Log("Valhalla native: Laden fehlgeschlagen (" + ex.GetType().Name + ": " + ex.Message + ")");
                return null;
            }
        }

        private static T Export<T>(IntPtr lib, string name) where T : Delegate =>
            NativeLibrary.TryGetExport(lib, name, out var fn) ? Marshal.GetDelegateForFunctionPointer<T>(fn) : null;

        /// <summary>
        /// Sets the engine up with the given config. The same config as before keeps the running
        /// actor; a new one replaces it.
        /// </summary>
        public bool Configure(string configJson)
        {
            var api = SharedApi.Value;
            if (api == null || string.IsNullOrEmpty(configJson)) return false;
            _gate.Wait();
            try
            {
                if (_actor != IntPtr.Zero && string.Equals(configJson, _configJson, StringComparison.Ordinal))
                    return true;
                DestroyActor(api);
                var actor = api.Create(configJson);
                if (actor == IntPtr.Zero)
                {
                    ValhallaDiag.Log("Valhalla native: Konfiguration abgelehnt (Kachelpaket unlesbar?)");
                    return false;
                }
                _actor = actor;
                _configJson = configJson;
                return true;
            }
            catch (Exception ex)
            {
                ValhallaDiag.Log("Valhalla native: Konfiguration fehlgeschlagen (" + ex.GetType().Name + ": " + ex.Message + ")");
                return false;
            }
            finally { _gate.Release(); }
        }

        /// <summary>Drops the actor, so the next <see cref="Configure"/> builds a fresh one.</summary>
        internal void Reset()
        {
            var api = SharedApi.Value;
            if (api == null) return;
            _gate.Wait();
            try { DestroyActor(api); }
            finally { _gate.Release(); }
        }

        public Task<string> RouteAsync(string requestJson, CancellationToken ct = default)
            => CallAsync(api => api.Route, "vt_route", requestJson, ct);

        public Task<string> TraceAttributesAsync(string requestJson, CancellationToken ct = default)
            => CallAsync(api => api.TraceAttributes, "vt_trace_attributes", requestJson, ct);

        private async Task<string> CallAsync(Func<Api, ActionFn> pick, string name, string requestJson, CancellationToken ct)
        {
            var api = SharedApi.Value ?? throw new InvalidOperationException("Valhalla native: Bibliothek nicht vorhanden");
            var fn = pick(api) ?? throw new NotSupportedException("Valhalla native: " + name + " fehlt in der Bibliothek");
            await _gate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                if (_actor == IntPtr.Zero)
                    throw new InvalidOperationException("Valhalla native: Engine nicht konfiguriert");
                var actor = _actor;
                // The native call cannot be interrupted; cancellation only applies before it starts.
                return await Task.Run(() =>
                {
                    var result = fn(actor, requestJson ?? string.Empty);
                    if (result == IntPtr.Zero) return null;
                    try { return Marshal.PtrToStringUTF8(result); }
                    finally { api.FreeString(result); }
                }, ct).ConfigureAwait(false);
            }
            finally { _gate.Release(); }
        }

        private void DestroyActor(Api api)
        {
            if (_actor == IntPtr.Zero) return;
            try { api.Destroy(_actor); } catch { }
            _actor = IntPtr.Zero;
            _configJson = null;
        }
    }
}

using System;

namespace CalleLin.Api.Valhalla;

/// <summary>
/// Thrown when the route service is asked to calculate a route but the local
/// Valhalla routing engine is not available on this device (native engine or
/// offline map missing).
/// </summary>
public sealed class ValhallaEngineUnavailableException : InvalidOperationException
{
    /// <summary>
    /// Takes no arguments, so every instance carries this fixed message and no inner exception.
    /// Derives from InvalidOperationException, so existing catch blocks for that type also catch
    /// it.
    /// </summary>
    public ValhallaEngineUnavailableException()
        : base("The local Valhalla routing engine is not available on this device (native engine/map missing).")
    {
    }
}

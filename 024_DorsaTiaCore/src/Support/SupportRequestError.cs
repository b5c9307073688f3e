namespace DorsaTia.Core.Support;

/// <summary>
/// Die Behandlungsklasse, die die Datenoberfläche je Code liefert.
/// </summary>
public enum SupportRequestError
{
    /// <summary>
    /// None is the default value and means no error.
    /// </summary>
    None,

    InvalidRequest,

    Unauthorized,

    NotEntitled,

    NotFound,

    RateLimited,

    ServerError,

    Network,

    Timeout,

    Cancelled,

    InvalidResponse,

    /// <summary>
    /// Last entry, for errors that no other value covers.
    /// </summary>
    Unknown
}

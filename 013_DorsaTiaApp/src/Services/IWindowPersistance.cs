namespace DorsaTia.App.Services;

/// <summary>
/// Interface for objects whose window state is persisted.
/// </summary>
public interface IWindowPersistance
{
    /// <summary>
    /// Unique key under which the window state is stored.
    /// </summary>
    string PersistanceName { get; }
}

/*
 * Contract exposing one string, PersistanceName, for window persistence.
 */
namespace DorsaTia.Contracts;

public interface IWindowPersistance
{
    string PersistanceName { get; }
}

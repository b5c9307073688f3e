/*
 * Three-way winter filter choice. All is 0, so it is the default value.
 */
namespace CalleLin.Core.Passes;

public enum WinterFilter
{
    All,
    Open,
    Closed
}

/*
 * Contract for a popup that can be told to update its scaling.
 */
namespace DorsaTia.Contracts;

public interface IScalablePopup
{
    void UpdateScaling();
}

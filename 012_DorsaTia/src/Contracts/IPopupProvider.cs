/*
 * Contract for a popup offering cleanup and a settable RemainOpen flag.
 */
namespace DorsaTia.Contracts;

public interface IPopupProvider
{
    void CleanUp();
    bool RemainOpen { get; set; }
}

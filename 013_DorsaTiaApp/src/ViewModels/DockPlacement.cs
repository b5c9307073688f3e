/*
 * Two-value enum naming whether something is placed Docked or Undocked.
 */
namespace DorsaTia.App.ViewModels;

public enum DockPlacement
{
    Docked,
    Undocked
}

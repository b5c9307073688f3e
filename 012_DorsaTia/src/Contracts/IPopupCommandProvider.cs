namespace DorsaTia.Contracts;

/// <summary>
/// Marks a view model whose popup carries its own commands (close, help); the popups'
/// callers name no member through it.
/// </summary>
public interface IPopupCommandProvider
{
}

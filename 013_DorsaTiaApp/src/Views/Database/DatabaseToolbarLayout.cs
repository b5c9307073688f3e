namespace DorsaTia.App.Views.Database;

/// <summary>
/// Toolbar layout of <see cref="DatabaseView"/> for its width (<see cref="DatabaseView.LayoutFuer"/>).
/// </summary>
public enum DatabaseToolbarLayout
{
    Wide,
    Narrow,
    Tiny
}

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// One generic table row held as strings; the array is used directly, not copied.
/// </summary>
public sealed class DatabaseViewerRow
{
    private readonly string[] _values;

    public DatabaseViewerRow(string[] values)
    {
        _values = values;
    }

    public string this[int index]
    {
        get
        {
            // An out-of-range column yields an empty string instead of throwing.
            if (index < 0 || index >= _values.Length)
                return string.Empty;
            return _values[index];
        }
    }

    public IReadOnlyList<string> Values => _values;

    /// <summary>
    /// True if any cell contains the text, ignoring case; an empty needle matches every row.
    /// </summary>
    public bool Matches(string needle)
        => _values.Any(v => v.Contains(needle, StringComparison.CurrentCultureIgnoreCase));
}

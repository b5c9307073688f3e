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

    /// <summary>
    /// A row as read by <see cref="DatabaseViewerViewModel"/>: the raw values (SQL NULL as null)
    /// with their column names and the table's column-kind summary. Values are shown as invariant
    /// text; null shows empty.
    /// </summary>
    public DatabaseViewerRow(object?[] values, string[] columns, int count, string sqlType)
        : this(values.Take(count).Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty).ToArray())
    {
        Columns = columns;
        SqlType = sqlType;
        Cells = values.Take(count).Select(v => v is null ? null : new DatabaseViewerCell(v, Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty)).ToArray();
    }

    /// <summary>Column names of the row's table, in value order.</summary>
    public IReadOnlyList<string> Columns { get; } = Array.Empty<string>();

    /// <summary>The cells; null for SQL NULL.</summary>
    public IReadOnlyList<DatabaseViewerCell?> Cells { get; } = Array.Empty<DatabaseViewerCell?>();

    /// <summary>Column kinds of the table, e.g. "SQLite mit INTEGER: 2, TEXT: 1".</summary>
    public string SqlType { get; } = string.Empty;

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

/// <summary>One cell of a <see cref="DatabaseViewerRow"/>: the raw value and its text.</summary>
public sealed record DatabaseViewerCell(object Value, string Text);


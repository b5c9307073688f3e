/*
 * Pairs a file path with the name its row displays.
 */
using System;


namespace DorsaTia.App.Views;

public sealed class UsbFileRow
{
    public UsbFileRow(string fullName)
    {
        FullName = fullName;
        // Trailing separators are trimmed, so "a/b/" shows "b"; "/" leaves nothing and falls back
        // to the full path.
        Name = System.IO.Path.GetFileName(fullName.TrimEnd('\\', '/'));
        if (string.IsNullOrEmpty(Name))
        {
            Name = fullName;
        }
    }

    public string FullName { get; }
    public string Name { get; }
}

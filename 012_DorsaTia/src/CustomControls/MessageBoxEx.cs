using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DorsaTia.CustomControls;

/// <summary>
/// Members keep the uppercase OK spelling; the attribute silences the resulting naming warning.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum MessageBoxButtonEx
{
    OK,
    OKCancel,
    AbortRetryIgnore,
    YesNoCancel,
    YesNo,
    RetryCancel
}

/// <summary>
/// None is first, so a default MessageBoxResultEx value is None.
/// </summary>
public enum MessageBoxResultEx
{
    None,
    OK,
    Cancel,
    Abort,
    Retry,
    Ignore,
    Yes,
    No
}

public enum MessageBoxButtonDefault
{
    OK,
    Cancel,
    Yes,
    No,
    Abort,
    Retry,
    Ignore,
    Button1,
    Button2,
    Button3,
    MostPositive,
    LeastPositive,
    Forms,
    None
}

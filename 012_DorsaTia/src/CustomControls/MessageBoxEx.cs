/*
 * Declares extended button, result and default-button enums, and a static helper whose Show
 * overloads all end in ShowCore. The fixed overloads pass MessageBoxResult.None as the default
 * result, while the params overloads sort loose arguments by type. ShowCore moves itself onto the
 * application dispatcher when needed, then picks a loaded owner window.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DorsaTia.CustomControls;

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

/// <summary>
/// The program's message box: shows the standard WPF message box centred on the owner window
/// (a window, or any element inside one) and on the UI thread, whichever thread calls it.
/// The params form takes caption, buttons, image and default result in any order.
/// </summary>
public static class MessageBoxEx
{
    public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxImage)
    {
        return ShowCore(null, messageBoxText, caption, messageBoxButton, messageBoxImage, MessageBoxResult.None);
    }

    public static MessageBoxResult Show(object owner, string messageBoxText, string caption, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxImage)
    {
        return ShowCore(owner, messageBoxText, caption, messageBoxButton, messageBoxImage, MessageBoxResult.None);
    }

    public static MessageBoxResult Show(string messageBoxText, params object[] args)
    {
        // Casting null to object selects the owner overload below instead of this one.
        return Show((object)null, messageBoxText, args);
    }

    public static MessageBoxResult Show(object owner, string messageBoxText, params object[] args)
    {
        string caption = string.Empty;
        MessageBoxButton button = MessageBoxButton.OK;
        MessageBoxImage image = MessageBoxImage.None;
        MessageBoxResult defaultResult = MessageBoxResult.None;
        // A null args array counts as empty, so the defaults above stay.
        foreach (object arg in args ?? Array.Empty<object>())
        {
            // Arguments are matched by runtime type, a later one of the same type wins, and other
            // types are ignored; e.g. ("Confirm", MessageBoxButton.YesNo) sets caption "Confirm"
            // and YesNo buttons.
            switch (arg)
            {
                case string text: caption = text; break;
                case MessageBoxButton b: button = b; break;
                case MessageBoxImage i: image = i; break;
                case MessageBoxResult r: defaultResult = r; break;
            }
        }
        return ShowCore(owner, messageBoxText, caption, button, image, defaultResult);
    }

    private static MessageBoxResult ShowCore(object owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
    {
        var dispatcher = Application.Current?.Dispatcher;
        // Off the UI thread the call is re-run synchronously on the dispatcher, so the caller
        // still blocks and receives the result.
        if (dispatcher != null && !dispatcher.CheckAccess())
        {
            return dispatcher.Invoke(() => ShowCore(owner, text, caption, button, image, defaultResult));
        }

        // The owner may be a Window or any DependencyObject inside one; anything else yields null.
        Window window = owner as Window ?? (owner is DependencyObject d ? Window.GetWindow(d) : null);
        if (window == null || !window.IsLoaded)
        {
            window = Application.Current?.MainWindow;
        }
        // If the main window is also missing or not loaded, the box is shown without an owner;
        // null text and caption become empty strings.
        return window != null && window.IsLoaded
            ? MessageBox.Show(window, text ?? string.Empty, caption ?? string.Empty, button, image, defaultResult)
            : MessageBox.Show(text ?? string.Empty, caption ?? string.Empty, button, image, defaultResult);
    }
}

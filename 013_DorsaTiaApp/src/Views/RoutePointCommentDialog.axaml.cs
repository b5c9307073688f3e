using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using DorsaTia.App.Controls;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

/// <summary>
/// Result of the comment edit dialog.
///
/// Accepted = false means canceled; Comment is null means the comment is removed.
/// </summary>
public sealed record RoutePointCommentResult(bool Accepted, string? Comment);

public partial class RoutePointCommentDialog : Window
{
    private readonly ISettingsService? _settings;

    /// <summary>
    /// Starts as cancelled, so closing the window without any button (no chrome close, Escape via
    /// IsCancel) still reports Accepted = false.
    /// </summary>
    public RoutePointCommentResult Result { get; private set; } = new(false, null);

    public RoutePointCommentDialog()
    {
        InitializeComponent();

        // Tombol Hapus aktif mung nek nduwe isi — disinkronake saben teks owah
        var box = this.FindControl<TextBox>("CommentBox");
        if (box != null)
        {
            box.PropertyChanged += (_, e) =>
            {
                if (e.Property == TextBox.TextProperty) UpdateDeleteButton();
            };
            // Ctrl+Enter / Cmd+Enter → simpen (ora klik tombol)
            box.AddHandler(KeyDownEvent, OnCommentKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
        }
        // Runs once with an empty box; the second constructor calls it again after setting the
        // current text.
        UpdateDeleteButton();
    }

    /// <summary>Judhul saka i18n, isi eksisting, lan settings kanggo cache.</summary>
    public RoutePointCommentDialog(string pointName, string? current, ISettingsService? settings)
        : this()
    {
        _settings = settings;
        Title = Loc.Instance["Re_CommentTitle"];
        var chrome = this.FindControl<DialogChrome>("Chrome");
        if (chrome != null) chrome.DialogSubtitle = pointName;
        var box = this.FindControl<TextBox>("CommentBox");
        if (box != null)
        {
            box.Text = current ?? string.Empty;
            // Sawise window mbukak, kolom jupuk fokus disusul sorot kabeh isine.
            // Dipost supaya fokus standar ora ngalahake.
            Opened += (_, _) => Dispatcher.UIThread.Post(() =>
            {
                box.Focus();
                box.SelectionStart = 0;
                box.SelectionEnd = box.Text?.Length ?? 0;
            });
        }
        UpdateDeleteButton();
    }

    /// <summary>
    /// Mbukak dialog modal ing owner lan ngasilake hasil sawise ditutup.
    /// </summary>
    public static async Task<RoutePointCommentResult> ShowAsync(
        Avalonia.Controls.Window owner,
        string pointName,
        string? current,
        ISettingsService? settings = null)
    {
        var dialog = new RoutePointCommentDialog(pointName, current, settings);
        await dialog.ShowDialog(owner);
        return dialog.Result;
    }

    /// <summary>Nilai saiki ing kolom (di-trim). Null yen kosong.</summary>
    private string? AktuellerText()
    {
        var text = this.FindControl<TextBox>("CommentBox")?.Text?.Trim();
        return string.IsNullOrEmpty(text) ? null : text;
    }

    private void UpdateDeleteButton()
    {
        var delete = this.FindControl<Button>("DeleteButton");
        if (delete != null) delete.IsEnabled = AktuellerText() != null;
    }

    private void OnCommentKeyDown(object? sender, KeyEventArgs e)
    {
        // Plain Enter falls through to the TextBox, which inserts a newline because AcceptsReturn
        // is set; only Ctrl or Cmd with Enter accepts.
        if (e.Key != Key.Enter) return;
        if (!e.KeyModifiers.HasFlag(KeyModifiers.Control)
            && !e.KeyModifiers.HasFlag(KeyModifiers.Meta)) return;

        // Handled on the tunnel pass, so the TextBox never sees this Enter and no newline is added
        // before closing.
        e.Handled = true;
        Accept();
    }

    /// <summary>
    /// Daftar komentar sing lagi digunakake — dipilih = langsung disetel ing kolom.
    /// </summary>
    private async void OnRecentClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var picked = await RecentRoutePointCommentsDialog.ShowAsync(this, _settings);
        if (picked == null) return;
        var box = this.FindControl<TextBox>("CommentBox");
        if (box == null) return;
        box.Text = picked;
        box.Focus();
        // Caret goes to the end rather than selecting, so typing appends to the picked note
        // instead of replacing it.
        box.SelectionStart = box.SelectionEnd = picked.Length;
        UpdateDeleteButton();
    }

    private void OnDeleteClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Accepted with a null comment means remove; the recent list is not touched.
        Result = new RoutePointCommentResult(true, null);
        Close();
    }

    private void OnOkClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Accept();
    private void OnCancelClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Cancel();

    private void Accept()
    {
        // Trimmed text, or null when blank; an all-whitespace comment is accepted as a removal,
        // the same result Delete gives.
        var comment = AktuellerText();
        // komentar sing wis disimpen mlebu cache paling ndhuwur
        if (comment != null) RecentRoutePointComments.Push(_settings, comment);
        Result = new RoutePointCommentResult(true, comment);
        Close();
    }

    private void Cancel()
    {
        Result = new RoutePointCommentResult(false, null);
        Close();
    }
}

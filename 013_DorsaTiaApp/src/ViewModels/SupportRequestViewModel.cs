/*
 * Drives a support-request dialog through three phases: editing a form, sending, and showing a
 * result (success or failure). The constructor seeds the form from a screenshot byte array, the
 * main view model's current item and the account e-mail from settings. Observable properties and
 * their notification attributes keep CanSend and the command enablement in step as the user edits.
 * SendAsync collects the chosen attachments, builds a zip on a worker thread, posts it to the
 * portal and ends in IsSuccess, IsFailed or back in the form after a cancel. The result commands
 * then read the state SendAsync left behind, while IsBusy and _sendCts let Cancel abort a running
 * upload.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Support;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Core.Support;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Backend für den Dialog "Anfrage an den Support" (TDMac).
/// Drei Zustände: Formular -> Senden -> Ergebnis (Erfolg oder Fehler).
/// Der Dialog löscht nichts; er legt das Paket fertig und schickt es ab.
///
/// Empfaenger: Standard geht die Nachricht an den Support. Weitere Empfaenger koennen
/// kommagetrennt ergaenzt werden; die Gueltigkeit prueft der RecipientParser aus Core.
/// Das Reply-To-Feld laesst das Portal direkt an den Absender antworten.
/// Vorbelegt wird es mit der Account-Mail aus den Einstellungen.
/// </summary>
public sealed partial class SupportRequestViewModel : ViewModelBase
{
    /// <summary>
    /// Counted after trimming, so IsDescriptionValid and DescriptionCounter agree: "   abc   "
    /// counts as 3, not 9.
    /// </summary>
    public const int MinDescriptionLength = 10;

    /// <summary>
    /// Opened only through OpenPrivacy, which routes it through OpenUrl.
    /// </summary>
    public const string PrivacyUrl = "https://www.routeplanner.example/datenschutz/";

    private readonly MainWindowViewModel _main;
    private readonly Window _mainWindow;
    private readonly ISettingsService _settings;
    private readonly IPlatformService _platform;
    /// <summary>
    /// The captured screenshot bytes, kept for the whole dialog so that toggling IncludeScreenshot
    /// only decides whether SendAsync attaches them.
    /// </summary>
    private readonly byte[] _screenshotPng;
    /// <summary>
    /// Exists only while SendAsync runs; the finally block resets it to null, so Cancel finds
    /// nothing to cancel once a send has ended.
    /// </summary>
    private CancellationTokenSource _sendCts;

    // ---- Hauptzustand -------------------------------------------------------------------

    /// <summary>True waehrend Paket+Upload laufen; Felder sperren, Abbrechen bricht den Upload ab.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditEnabled), nameof(IsEditState), nameof(CanSend))]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    [NotifyCanExecuteChangedFor(nameof(CloseCommand))]
    private bool _isBusy;

    /// <summary>
    /// IsSuccess and IsFailed together select the phase: both false means the form is shown, and
    /// either one true hides it and disables Send.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditState), nameof(CanSend), nameof(IsResultState))]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    [NotifyCanExecuteChangedFor(nameof(OpenMailCommand))]
    private bool _isSuccess;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditState), nameof(CanSend), nameof(IsResultState))]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    [NotifyCanExecuteChangedFor(nameof(OpenMailCommand))]
    private bool _isFailed;

    /// <summary>
    /// Shown while IsBusy; SendAsync switches it from the packing text to the uploading text once
    /// the zip is built.
    /// </summary>
    [ObservableProperty] private string _progressText;

    /// <summary>
    /// Shorthand for the localized string table; every user-facing text below is looked up here by
    /// key.
    /// </summary>
    private static Loc L => Loc.Instance;

    public SupportRequestViewModel(MainWindowViewModel main, Window mainWindow, byte[] screenshotPng,
        ISettingsService settings, IPlatformService platform)
    {
        _main = main;
        _mainWindow = mainWindow;
        _settings = settings;
        _platform = platform;
        _screenshotPng = screenshotPng;
        // A null or empty array counts as no screenshot, so the checkbox starts off and no bitmap
        // is decoded.
        HasScreenshot = screenshotPng != null && screenshotPng.Length > 0;
        // Writes the backing field directly, which sets the start value without raising a change
        // notification during construction.
        _includeScreenshot = HasScreenshot;
        ScreenshotImage = HasScreenshot ? WindowScreenshot.ToBitmap(screenshotPng) : null;
        var current = main?.CurrentItem;
        HasRoute = current != null;
        _includeRoute = HasRoute;
        RouteLabel = HasRoute
            ? string.Format(System.Globalization.CultureInfo.CurrentUICulture, L["SupportRequest_AttachRoute"], current.Name)
            : L["SupportRequest_AttachRouteNone"];
        // A null account mail becomes "", so ReplyTo starts blank, IsReplyToInvalid is false and
        // nothing blocks CanSend.
        _replyTo = SupportPackageFactory.AccountEmail(settings) ?? "";
        // Runs the same path as later edits so CanSend and the invalid-recipient text start
        // consistent; with ToOthers false this yields an empty result.
        UpdateRecipients();
    }

    public bool IsEditState => !IsSuccess && !IsFailed;
    public bool IsResultState => !IsEditState;
    public bool IsEditEnabled => !IsBusy;

    // ---- Formular -----------------------------------------------------------------------

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DescriptionCounter), nameof(IsDescriptionValid), nameof(CanSend))]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private string _description = "";

    /// <summary>
    /// Example: a description of "Hello" trims to 5 characters, below the minimum of 10, so sending
    /// stays disabled.
    /// </summary>
    public bool IsDescriptionValid => (Description ?? "").Trim().Length >= MinDescriptionLength;
    public string DescriptionCounter
    {
        get
        {
            var n = (Description ?? "").Trim().Length;
            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            // Below the minimum the counter shows the count together with the minimum (for example
            // 4 and 10); from 10 characters on it shows only the count.
            return n < MinDescriptionLength
                ? string.Format(culture, L["SupportRequest_CharCountMin"], n, MinDescriptionLength)
                : string.Format(culture, L["SupportRequest_CharCount"], n);
        }
    }

    [ObservableProperty] private bool _includeScreenshot;
    public bool HasScreenshot { get; }
    public Bitmap ScreenshotImage { get; }

    [ObservableProperty] private bool _includeRoute;
    public bool HasRoute { get; }
    public string RouteLabel { get; }

    /// <summary>
    /// One switch covers both the log file and the crash file in SendAsync.
    /// </summary>
    [ObservableProperty] private bool _includeLog = true;

    [ObservableProperty] private bool _includeSettings = true;

    // ---- Empfaenger & Reply-To ------------------------------------------------------------

    /// <summary>Standard: direkt an den Support.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSend))]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private bool _toSupport = true;

    /// <summary>Kommagetrennte weitere Empfaenger.</summary>
    [ObservableProperty] private string _othersText = "";

    /// <summary>Hinweistext zu ungueltig eingegebenen Empfaengern (null = alle gueltig).</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasInvalidRecipients))]
    private string _invalidRecipientsText;

    /// <summary>Routt die Nachricht weiter an andere Empfaenger (Themaveranstalter, Redaktion, ...).</summary>
    [ObservableProperty]
    private bool _toOthers;

    /// <summary>Antwortadresse des Absenders (leer = keine).</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsReplyToInvalid), nameof(CanSend))]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private string _replyTo;

    /// <summary>Gueltige Empfaenger (kommagetrennt = das, was ans Portal geht).</summary>
    public IReadOnlyList<string> ValidRecipients => _recipients.Valid;

    /// <summary>Wird ungueltig eingegebener Empfaenger gerade angezeigt?</summary>
    public bool HasInvalidRecipients => !string.IsNullOrEmpty(InvalidRecipientsText);

    /// <summary>
    /// ToOthers has no NotifyPropertyChangedFor(CanSend) of its own; this hook reparses and raises
    /// CanSend and the SendCommand requery instead.
    /// </summary>
    partial void OnToOthersChanged(bool value) => UpdateRecipients();

    partial void OnOthersTextChanged(string value) => UpdateRecipients();

    private void UpdateRecipients()
    {
        // With ToOthers off the result is replaced by an empty one, so typed addresses are neither
        // flagged nor sent, while OthersText itself is kept for when the box is ticked again.
        _recipients = ToOthers ? RecipientParser.Parse(OthersText) : new RecipientParseResult();
        InvalidRecipientsText = _recipients.HasInvalid
            ? string.Format(System.Globalization.CultureInfo.CurrentUICulture,
                L["SupportRequest_RecipientInvalid"], string.Join(", ", _recipients.Invalid))
            : null;
        // CanSend depends on _recipients, which is a plain field, so the notification and the
        // command requery have to be raised by hand here.
        OnPropertyChanged(nameof(CanSend));
        SendCommand.NotifyCanExecuteChanged();
    }

    private RecipientParseResult _recipients = new RecipientParseResult();

    /// <summary>Wird ungueltig eingegebene Absenderangabe gerade angezeigt?</summary>
    public bool IsReplyToInvalid =>
        !string.IsNullOrWhiteSpace(ReplyTo) && !RecipientParser.IsValid(ReplyTo.Trim());

    /// <summary>
    /// Yields the trimmed address only when it is non-blank and passes validation, so surrounding
    /// spaces never reach the package or the upload.
    /// </summary>
    private string ReplyToOrNull =>
        !string.IsNullOrWhiteSpace(ReplyTo) && !IsReplyToInvalid ? ReplyTo.Trim() : null;

    public bool CanSend
    {
        get
        {
            // Blocks sending while busy and in the result phase, before any form check.
            if (IsBusy || !IsEditState) return false;
            if (!IsDescriptionValid) return false;
            if (IsReplyToInvalid) return false; // always validate Reply-To if given
            // othersOk needs at least one valid entry and no invalid ones. If ToOthers is on and
            // the parser flags any entry, the next line refuses even when ToSupport is also
            // ticked. With both boxes off the method returns false.
            var othersOk = ToOthers && _recipients.Valid.Count > 0 && !_recipients.HasInvalid;
            if (ToOthers && _recipients.HasInvalid) return false; // don't allow invalid recipients
            return ToSupport || othersOk;
        }
    }

    // ---- Ergebnis -----------------------------------------------------------------------

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CopyTicketCommand))]
    private string _ticketId;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPortalUrl))]
    [NotifyCanExecuteChangedFor(nameof(OpenPortalCommand))]
    private string _portalUrl;

    /// <summary>
    /// Drives both the visibility of the portal link and the enablement of OpenPortalCommand.
    /// </summary>
    public bool HasPortalUrl => !string.IsNullOrEmpty(PortalUrl);

    /// <summary>
    /// Set either by Fail right after a failed send or by SavePackage. Once it is set,
    /// SavePackageCommand turns off so the same package is not written twice.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSavedPath), nameof(SavedText))]
    [NotifyCanExecuteChangedFor(nameof(OpenFolderCommand))]
    [NotifyCanExecuteChangedFor(nameof(SavePackageCommand))]
    private string _savedPath;

    public bool HasSavedPath => !string.IsNullOrEmpty(SavedPath);

    public string SavedText => HasSavedPath
        ? string.Format(System.Globalization.CultureInfo.CurrentUICulture, L["SupportRequest_FailedSaved"], SavedPath)
        : "";

    [ObservableProperty] private string _failureText;
    [ObservableProperty] private string _copyFeedback;

    /// <summary>
    /// Holds the zip only after a successful upload, so SavePackage can still write it later. On
    /// failure, Fail saves it at once instead.
    /// </summary>
    private byte[] _lastZip;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMailWarning))]
    [NotifyCanExecuteChangedFor(nameof(OpenMailCommand))]
    private string _mailWarningText;

    /// <summary>Server-Hinweis bei success:true, aber nicht zugestelltem Mail-Teil (mails_sent &lt; mails_total).</summary>
    public bool HasMailWarning => !string.IsNullOrEmpty(MailWarningText);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDetail))]
    private string _detailText;

    /// <summary>Hinweis vom Server bei success:true (z.B. Vorgang angelegt, Mail-Rueckmeldung spaeter).</summary>
    public bool HasDetail => !string.IsNullOrEmpty(DetailText);

    /// <summary>
    /// Raised for the view to act on; the view model holds no reference to its own dialog window.
    /// </summary>
    public event EventHandler RequestClose;
    public event EventHandler RequestShowScreenshot;

    // ---- Befehle ------------------------------------------------------------------------

    [RelayCommand(CanExecute = nameof(CanSend))]
    private void Send() => _ = SendAsync();

    /// <summary>
    /// Serves two roles: while an upload runs it only cancels the token, otherwise it asks the view
    /// to close.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        // Exceptions thrown by Cancel, for example when the source is already disposed, are
        // swallowed so the button can never fault.
        if (IsBusy)
        {
            // Upload laeuft -> abbrechen; der Dialog bleibt sichtbar
            try { _sendCts?.Cancel(); } catch { }
            return;
        }
        RequestClose?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Close is disabled while busy, unlike Cancel, which stays usable to abort the upload.
    /// </summary>
    private bool CanClose() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanClose))]
    private void Close() => RequestClose?.Invoke(this, EventArgs.Empty);

    private bool CanCopyTicket() => !string.IsNullOrEmpty(TicketId);

    [RelayCommand(CanExecute = nameof(CanCopyTicket))]
    private async Task CopyTicketAsync()
    {
        try
        {
            // Prefers the main window's top level and falls back to ClipboardOwner when that
            // yields no clipboard.
            var clipboard = TopLevel.GetTopLevel(_mainWindow)?.Clipboard
                            ?? (ClipboardOwner as TopLevel)?.Clipboard;
            if (clipboard != null) await clipboard.SetTextAsync(TicketId ?? "");
            CopyFeedback = L["SupportRequest_Copied"];
        }
        catch (Exception ex)
        {
            DebugLog.Write("SupportRequest: Zwischenablage: " + ex.Message);
        }
    }

    /// <summary>Das Fenster, dessen TopLevel den Zwischenablage-Zugriff buendelt.</summary>
    public Window ClipboardOwner { get; set; }

    [RelayCommand(CanExecute = nameof(HasPortalUrl))]
    private void OpenPortal() => OpenUrl(PortalUrl);

    [RelayCommand(CanExecute = nameof(HasSavedPath))]
    private void OpenFolder()
    {
        try
        {
            // Reveals the saved zip when the file still exists; otherwise it opens the downloads
            // folder as the platform service reports it.
            if (HasSavedPath && File.Exists(SavedPath))
                TdmHandoffService.DateiZeigen(SavedPath);
            else
                _platform?.OpenFile(SupportPackageFactory.DownloadsFolder(_platform));
        }
        catch (Exception ex)
        {
            DebugLog.Write("SupportRequest: Ordner oeffnen: " + ex.Message);
        }
    }

    /// <summary>
    /// Mailing by hand is offered after a failed send or when the server reported undelivered
    /// mails.
    /// </summary>
    private bool CanOpenMail() => IsFailed || HasMailWarning; // after failed send / server mail warning

    [RelayCommand(CanExecute = nameof(CanOpenMail))]
    private void OpenMail()
    {
        // Support is added if ToSupport is ticked, plus the parsed valid others. If that leaves
        // the list empty, the support address is used so the mail always has a recipient.
        var recips = new List<string>();
        if (ToSupport) recips.Add(SupportPackageFactory.SupportMailAddress);
        if (ToOthers) recips.AddRange(_recipients.Valid);
        if (recips.Count == 0) recips.Add(SupportPackageFactory.SupportMailAddress);
        // The subject gets the case id in brackets when one exists, then the formatted text with
        // the product and version and at most the first 60 characters of the description.
        var subject = (string.IsNullOrEmpty(TicketId) ? "" : "[" + TicketId + "] ")
                    + string.Format(System.Globalization.CultureInfo.CurrentUICulture, L["SupportRequest_MailSubject"],
                      "TDMac " + SupportPackageFactory.AppVersion(), FirstLine(Description, 60));
        // The body points to the saved file when there is one; otherwise it gives the file-name
        // pattern so the user can locate the zip.
        var body = string.Format(System.Globalization.CultureInfo.CurrentUICulture, L["SupportRequest_MailBody"],
                      HasSavedPath ? SavedPath : "Support-*.zip",
                      Description.Trim());
        OpenUrl(SupportRequestClient.BuildMailto(recips, subject, body));
    }

    /// <summary>
    /// Needs zip bytes kept from a successful send and no file saved yet.
    /// </summary>
    private bool CanSavePackage() => _lastZip != null && !HasSavedPath;

    [RelayCommand(CanExecute = nameof(CanSavePackage))]
    private void SavePackage()
    {
        // Passes TicketId, whereas Fail passes null because no case was created; a save error is
        // logged and SavedPath stays unset.
        try { SavedPath = SupportPackageFactory.SaveToDownloads(_lastZip, TicketId, _platform); }
        catch (Exception ex) { DebugLog.Write("SupportRequest: Paket sichern: " + ex.Message); }
    }

    [RelayCommand]
    private void ShowScreenshot()
    {
        if (HasScreenshot) RequestShowScreenshot?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void OpenPrivacy() => OpenUrl(PrivacyUrl);

    [RelayCommand]
    private void Help() => Hilfe.Kapitel("support", null);

    // ---- Senden -------------------------------------------------------------------------

    public async Task SendAsync()
    {
        // Checked again because SendAsync is public and can be called without going through
        // SendCommand's CanExecute.
        if (!CanSend) return;
        // Setting IsBusy first disables Send, Close and the form fields before any work starts, so
        // a second click cannot start a parallel send.
        IsBusy = true;
        FailureText = null;
        ProgressText = L["SupportRequest_ProgressPacking"];
        // A fresh source for each attempt; Cancel reaches it through the field while this method
        // awaits.
        _sendCts = new CancellationTokenSource();
        var ct = _sendCts.Token;
        // Declared outside the try so the general catch can still save the zip when a failure
        // happens after Build has returned.
        SupportPackageResult package = null;

        try
        {
            // Read once so the info block, OwnEmail and the upload's ReplyTo all carry the same
            // value, even if the field changes during the await.
            var replyToOrNull = ReplyToOrNull; // null = keine Antwortadresse
            var info = SupportPackageFactory.CollectInfo(_main, _mainWindow, _settings, Description.Trim(), replyToOrNull);
            // The route is exported only when the box is ticked and a current item exists;
            // otherwise the package gets no route file.
            var routePath = IncludeRoute && HasRoute ? SupportPackageFactory.TryExportCurrentRoute(_main?.CurrentItem, _platform) : null;
            IDictionary<string, object> settings = IncludeSettings ? SupportPackageFactory.CollectSettings(_settings) : null;
            var png = IncludeScreenshot ? _screenshotPng : null;
            var ownMail = replyToOrNull;
            // Log/Crash nur dann mitschicken, wenn der Schalter an ist
            var logPath = IncludeLog ? SupportPackageFactory.LogPath : null;
            var crashPath = IncludeLog ? SupportPackageFactory.CrashPath : null;

            package = await Task.Run(() => SupportPackage.Build(new SupportPackageContent
            {
                Info = info,
                ScreenshotPng = png,
                RouteGpxPath = routePath,
                LogPath = logPath,
                CrashPath = crashPath,
                Settings = settings,
                OwnEmail = ownMail,
            }), ct);
            // Build reports non-fatal notes instead of failing; they go to the debug log only.
            foreach (var note in package.Notes) DebugLog.Write("SupportPackage: " + note);

            ProgressText = L["SupportRequest_ProgressUploading"];
            // FileName formats UTC time with the invariant culture, so the yyyyMMdd-HHmmss part
            // does not follow the UI culture. Recipients is the joined valid list only when
            // ToOthers is on, and "" otherwise.
            var upload = new SupportRequestUpload
            {
                ZipBytes = package.ZipBytes,
                FileName = "support-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss",
                    System.Globalization.CultureInfo.InvariantCulture) + ".zip",
                Product = "TDMac",
                Version = SupportPackageFactory.AppVersion(),
                Platform = SupportPackageFactory.PlatformName,
                Lang = System.Globalization.CultureInfo.CurrentUICulture.Name,
                Description = Description.Trim(),
                // Empfaenger
                ToSupport = ToSupport,
                Recipients = ToOthers ? RecipientParser.Join(_recipients.Valid) : "",
                ReplyTo = replyToOrNull,
            };

            var portalBase = SupportPackageFactory.ResolvePortalBase();
            var jws = SupportPackageFactory.CurrentJws();
            // The legacy license key is added only when no JWS is available and MayLegacyKeyGoTo
            // accepts this portal base together with the override flag.
            if (string.IsNullOrEmpty(jws) && SupportRequestClient.MayLegacyKeyGoTo(portalBase, SupportPackageFactory.IsPortalOverridden))
                upload.LicenseKey = SupportPackageFactory.LegacyLicenseKey(); // letzter Notnagel

            // The size is logged in whole kilobytes by integer division, so 1500 bytes shows as 1
            // KB.
            DebugLog.Write("SupportRequest: POST " + new Uri(portalBase, "api/support/request") + " (" + (package.ZipBytes.Length / 1024) + " KB)");
            var result = await SupportRequestClient.PostAsync(SupportPackageFactory.Http, portalBase, jws, upload, ct);

            // Busy is cleared before IsSuccess is set, so the result view appears with its
            // commands already re-evaluated.
            if (result.Success)
            {
                var r = result.Value;
                TicketId = r.TicketId;
                PortalUrl = r.PortalUrl;
                _lastZip = package.ZipBytes;
                // The warning shows sent against total mail counts, for example 1 of 2 when one
                // recipient could not be reached; it also enables OpenMail.
                MailWarningText = r.MailIncomplete
                    ? string.Format(System.Globalization.CultureInfo.CurrentUICulture, L["SupportRequest_MailWarning"], r.MailsSent, r.MailsTotal)
                    : null;
                DetailText = r.Detail != null
                    ? string.Format(System.Globalization.CultureInfo.CurrentUICulture, L["SupportRequest_Detail"], r.Detail)
                    : null;
                DebugLog.Write("SupportRequest: Vorgang " + TicketId + " (Mails " + r.MailsSent + "/" + r.MailsTotal + (r.Detail != null ? ", " + r.Detail : "") + ")");
                IsBusy = false;
                IsSuccess = true;
                // _lastZip is a plain field, so SavePackageCommand has to be requeried by hand now
                // that bytes are available.
                SavePackageCommand.NotifyCanExecuteChanged();
            }
            else if (result.Error == SupportRequestError.Cancelled)
            {
                // Neither IsSuccess nor IsFailed is set, so the form returns with all entries
                // intact.
                IsBusy = false; // leiser Abbruch, kein Ergebnis
            }
            else
            {
                DebugLog.Write("SupportRequest fehlgeschlagen: " + result);
                // Hands over the built zip so Fail can store it in the downloads folder for a
                // manual mail.
                Fail(ErrorText(result), package.ZipBytes);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation surfacing as an exception is treated like the cancelled result: back to
            // the form, no error shown.
            IsBusy = false;
        }
        catch (Exception ex)
        {
            DebugLog.Write("SupportRequest Ausnahme: " + ex);
            // package is null when the exception came before or during Build; then there is
            // nothing to save and only the message is shown.
            Fail(string.Format(System.Globalization.CultureInfo.CurrentUICulture,
                L["SupportRequest_Err_Unknown"], ex.Message), package?.ZipBytes);
        }
        finally
        {
            // Cleared on every exit path, so a later Cancel cannot reach a finished send's token.
            _sendCts = null;
        }
    }

    /// <summary>Sichert - falls vorhanden - das Paket im Downloads-Ordner und zeigt den Fehler.</summary>
    private void Fail(string text, byte[] zip)
    {
        // Saves before IsFailed is set, so SavedText and OpenFolder are ready when the failure
        // view appears; a save error is only logged and the failure is still shown.
        FailureText = text;
        if (zip != null)
        {
            try { SavedPath = SupportPackageFactory.SaveToDownloads(zip, null, _platform); }
            catch (Exception ex) { DebugLog.Write("SupportRequest: Paket nicht gespeichert: " + ex.Message); }
        }
        IsBusy = false;
        IsFailed = true;
    }

    /// <summary>
    /// Known server codes map to their own texts first. Only without a match do network and timeout
    /// errors get theirs. Anything else falls into the generic text with a code.
    /// </summary>
    public static string ErrorText(SupportRequestOutcome result)
    {
        switch (result.ServerCode)
        {
            case "file_missing": return L["SupportRequest_Err_file_missing"];
            case "rate_limited": return L["SupportRequest_Err_rate_limited"];
            case "description_missing": return L["SupportRequest_Err_description_missing"];
            case "recipient_requires_license": return L["SupportRequest_Err_recipient_requires_license"];
            case "recipient_invalid":
                // Only this server code appends the server message, in parentheses after the
                // localized text.
                return L["SupportRequest_Err_recipient_invalid"] + (string.IsNullOrEmpty(result.Message) ? "" : " (" + result.Message + ")");
            case "recipient_missing": return L["SupportRequest_Err_recipient_missing"];
            case "license_without_user": return L["SupportRequest_Err_license_without_user"];
            case "zip_broken": return L["SupportRequest_Err_zip_broken"];
            case "zip_too_large": return L["SupportRequest_Err_zip_too_large"];
            case "license_blocked": return L["SupportRequest_Err_license_blocked"];
            case "storage_failed": return L["SupportRequest_Err_storage_failed"];
        }
        switch (result.Error)
        {
            case SupportRequestError.Network: return L["SupportRequest_Err_Network"];
            case SupportRequestError.Timeout: return L["SupportRequest_Err_Timeout"];
        }
        // The code shown is the server code if present, else the HTTP status, else the error enum
        // name. For example, status 502 with message "Bad" becomes "HTTP 502: Bad".
        var code = !string.IsNullOrEmpty(result.ServerCode) ? result.ServerCode
                 : result.HttpStatus.HasValue ? "HTTP " + result.HttpStatus.Value
                 : result.Error.ToString();
        if (!string.IsNullOrEmpty(result.Message)) code += ": " + result.Message;
        return string.Format(System.Globalization.CultureInfo.CurrentUICulture, L["SupportRequest_Err_Unknown"],
            code);
    }

    private static string FirstLine(string text, int max)
    {
        // Line breaks become spaces, so "\r\n" turns into two spaces. Text longer than max is cut,
        // so 75 characters become the first 60 plus an ellipsis.
        var s = (text ?? "").Trim().Replace("\r", " ").Replace("\n", " ");
        return s.Length <= max ? s : s.Substring(0, max) + "…";
    }

    private void OpenUrl(string url)
    {
        // A null or empty url is ignored silently; the result commands reach this with PortalUrl,
        // PrivacyUrl or a mailto link.
        if (string.IsNullOrEmpty(url)) return;
        try
        {
            // Uses the platform service when one was injected and falls back to a shell-executed
            // process otherwise; failures of either path are only logged.
            if (_platform != null) _platform.OpenUrl(url);
            else Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            DebugLog.Write("SupportRequest: Oeffnen von " + url + ": " + ex.Message);
        }
    }
}

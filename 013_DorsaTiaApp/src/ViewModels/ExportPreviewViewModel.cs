using System.Text;
using DorsaTia.App.Localization;
using DorsaTia.Core.Export;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Read-only snapshot of export content for the preview window.
/// </summary>
public sealed class ExportPreviewViewModel : ViewModelBase
{
    public ExportPreviewViewModel(string title, string text)
    {
        Title = title;
        // A null text becomes empty, so SizeText always has a length to report.
        Text = text ?? string.Empty;
    }

    public string Title { get; }

    public string Text { get; }

    /// <summary>Character count of the text followed by the localized unit.</summary>
    public string SizeText => string.Format("{0:N0}", Text.Length) + " " + Loc.Instance["Ex_Chars"];

    /// <summary>Window title for the given export format (ITN or GPX).</summary>
    public static string TitleForFormat(ExportRouteFormat format) =>
        format == ExportRouteFormat.ITN ? Loc.Instance["Ex_PreviewItnTitle"] : Loc.Instance["Ex_PreviewGpxTitle"];

    /// <summary>
    /// Decodes the export bytes as UTF-8 and strips a leading byte-order mark.
    /// </summary>
    public static string DecodeExportContent(byte[] content)
    {
        // Null and empty input both give an empty string rather than throwing.
        if (content is not { Length: > 0 })
            return string.Empty;
        // Invalid bytes become replacement characters instead of an exception, so a damaged file
        // still previews.
        return new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: false)
            .GetString(content)
            .TrimStart('\uFEFF');
    }
}

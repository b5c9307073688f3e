/*
 * Turns progress steps and results from the backup writer, restore runner, file migrator and
 * integrity checker into display strings in the current interface language. Every localized text
 * is fetched through T, which reads a resource key from Loc.Instance. Small mappers turn
 * components, file kinds and finding kinds into words. The progress and summary methods build on
 * those mappers. The class holds no state, so its methods can be called in any order and from any
 * of the four workflows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorsaTia.App.Localization;
using DorsaTia.Data;
using DorsaTia.Data.Backup;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Localized UI texts for backup, migration and integrity check.
/// </summary>
public static class BackupTexts
{
    /// <summary>
    /// Single lookup point for every localized text here; the class keeps no copy, so each call
    /// reads whatever language Loc.Instance serves at that moment.
    /// </summary>
    private static string T(string key) => Loc.Instance[key];

    /// <summary>
    /// Components outside the six listed fall back to their enum name, so a new component still
    /// appears, only untranslated.
    /// </summary>
    public static string ComponentTitle(TdbComponent component) => component switch
    {
        TdbComponent.Tracks => T("Bk_Text_Tracks"),
        TdbComponent.Routes => T("Bk_Text_Routes"),
        TdbComponent.POIs => T("Bk_Label_POIs"),
        TdbComponent.Settings => T("Bk_Component_Settings"),
        TdbComponent.RoutingProfiles => T("Bk_Label_RoutingProfiles"),
        TdbComponent.Garage => T("Bk_Label_Garage"),
        _ => component.ToString()
    };

    /// <summary>
    /// A null info means the component is not in the backup. Otherwise the first part depends on
    /// the component: POIs show rows, types and categories, Settings uses its own count text, and
    /// all others show a plain entry count.
    /// </summary>
    public static string ComponentDetail(TdbComponentInfo? info)
    {
        if (info == null) return T("Bk_Detail_NotContained");

        var parts = new List<string>();
        if (info.Component == TdbComponent.POIs)
            parts.Add(string.Format(T("Bk_Detail_PoiCounts"), info.RowCount, info.TypeCount, info.CategoryCount));
        else if (info.Component == TdbComponent.Settings)
            parts.Add(string.Format(T("Bk_Detail_SettingsCount"), info.RowCount));
        else
            parts.Add(string.Format(T("Bk_Detail_Entries"), info.RowCount));
        // The file count and formatted byte size are always appended, so the result always has two
        // parts joined by " · ".
        parts.Add(string.Format(T("Bk_Detail_Files"), info.FileCount, TdbFormat.Bytes(info.Bytes)));
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Every kind other than Track and Route is worded as a POI, in both the singular and the
    /// plural mapper.
    /// </summary>
    public static string KindSingular(DatabaseFileKind kind) => kind switch
    {
        DatabaseFileKind.Track => T("Bk_Text_Track"),
        DatabaseFileKind.Route => T("Bk_Text_Route"),
        _ => T("Bk_Text_POI")
    };

    public static string KindPlural(DatabaseFileKind kind) => kind switch
    {
        DatabaseFileKind.Track => T("Bk_Text_Tracks"),
        DatabaseFileKind.Route => T("Bk_Text_Routes"),
        _ => T("Bk_Label_POIs")
    };

    public static string BackupProgress(TdbBackupWriter.ProgressStep step)
    {
        // A step without a component stands for the database part of the backup.
        if (step.Component == null) return T("Bk_Progress_Database");

        var what = step.Component switch
        {
            TdbComponent.Tracks or TdbComponent.Routes => T(""),
            TdbComponent.POIs => T("Bk_Text_PoiImages"),
            _ => ComponentTitle(step.Component.Value)
        };
        // A counter is appended after a dash only when Total is positive. For example, Index 3,
        // Total 10 and a file name are passed to the file-of-total text; a Total of 0 yields the
        // bare component text.
        return step.Total <= 0 ? what
            : what + " — " + string.Format(T("Bk_Progress_FileOfTotal"), step.Index, step.Total, step.FileName);
    }

    public static string ManifestSummary(TdbManifest manifest)
    {
        // One line per manifest component, in manifest order, with the title and the
        // ComponentDetail text separated by a colon.
        return string.Join(System.Environment.NewLine,
            manifest.Components.Select(c => ComponentTitle(c.Component) + ": " + ComponentDetail(c)));
    }

    public static string RestoreProgress(TdbRestoreRunner.ProgressStep step)
    {
        // The database flag is checked first and wins over any component; a step with neither
        // gives an empty string.
        if (step.Database) return T("Bk_Progress_Database");
        if (step.Component == null) return "";

        return step.Component switch
        {
            TdbComponent.Tracks or TdbComponent.Routes => T(""),
            TdbComponent.POIs => T("Bk_Text_PoiImages"),
            _ => ComponentTitle(step.Component.Value)
        };
    }

    public static string RestoreSummary(RestoreResult result)
    {
        return string.Join(System.Environment.NewLine, result.Lines.Select(RestoreLineText));
    }

    private static string RestoreLineText(RestoreLine line)
    {
        // Only RowsRestored lines keep their subject unchanged; every other line kind is treated
        // as a file line, and its subject is translated through FileSubject.
        return line.Kind == RestoreLineKind.RowsRestored
            ? string.Format(T("Bk_Restore_RowsRestored"), line.Subject, line.Count)
            : string.Format(T("Bk_Restore_FilesRestored"), FileSubject(line.Subject), line.Count);
    }

    /// <summary>The restore runner names file groups by component, or as Gpx/PoiImages.
    /// Spell those out in the user's language.</summary>
    private static string FileSubject(string subject) => subject switch
    {
        "Gpx" => T(""),
        "PoiImages" => T("Bk_Text_PoiImages"),
        _ when System.Enum.TryParse<TdbComponent>(subject, out var component) => ComponentTitle(component),
        _ => subject
    };

    public static string MigrationProgress(DatabaseFilesMigrator.ProgressStep step)
    {
        // The when guard means a Copy step with Total 0 falls through to the default and shows an
        // empty string, as does any unlisted phase.
        return step.Phase switch
        {
            DatabaseFilesMigrator.MigrationPhase.Copy when step.Total > 0 =>
                string.Format(T("Bk_Progress_FileOfTotal"), step.Index, step.Total, step.FileName),
            DatabaseFilesMigrator.MigrationPhase.Database => T("Bk_Progress_Database"),
            DatabaseFilesMigrator.MigrationPhase.Cleanup => T("Bk_Progress_Cleanup"),
            DatabaseFilesMigrator.MigrationPhase.Verify => T("Bk_Progress_Verify"),
            _ => ""
        };
    }

    public static string MigrationSummary(DatabaseFilesMigrator.MigrationReport report)
    {
        var sb = new StringBuilder();
        foreach (var kind in DatabaseFileHelper.AllKinds)
        {
            // A kind missing from PerKind leaves n at 0, so every kind in AllKinds still gets a
            // line, reading zero.
            report.PerKind.TryGetValue(kind, out var n);
            sb.AppendLine(string.Format(T("Bk_Migration_KindLine"), KindPlural(kind), n));
        }

        sb.AppendLine(string.Format(T("Bk_Migration_TotalsLine"), report.TotalFiles,
            TdbFormat.Bytes(report.BytesCopied), report.NormalizedRows));
        // Missing and left-behind lines appear only when their counts are positive; every line,
        // including the last, ends with a newline.
        if (report.Missing > 0) sb.AppendLine(string.Format(T("Bk_Migration_MissingLine"), report.Missing));
        if (report.LegacyLeftBehind > 0) sb.AppendLine(string.Format(T("Bk_Migration_LeftBehindLine"), report.LegacyLeftBehind));
        return sb.ToString();
    }

    public static string UnresolvedLine(DatabaseFilesMigrator.UnresolvedRecord u)
    {
        // The head is the kind word, the id after "#" and the name in quotes; reasons other than
        // NoAttachment add the attachment after a colon.
        var what = $"{KindSingular(u.Kind)} #{u.Id} „{u.Name}“";
        return u.Reason switch
        {
            DatabaseFilesMigrator.UnresolvedReason.NoAttachment => what,
            DatabaseFilesMigrator.UnresolvedReason.FileMissing => $"{what}: {u.Attachment}",
            _ => $"{what}: {u.Attachment}"
        };
    }

    public static string IntegrityProgress(DatabaseIntegrityChecker.ProgressStep step)
    {
        // Checked in order: database, orphans, then kind. The row count is added only when
        // positive, so 250 rows gives "<plural>: 250".
        if (step.Database) return T("Bk_Progress_Database");
        if (step.Orphans) return T("Bk_Progress_Orphans");
        if (step.Kind == null) return "";
        return step.Rows > 0 ? $"{KindPlural(step.Kind.Value)}: {step.Rows}" : KindPlural(step.Kind.Value);
    }

    public static string IntegritySummary(IntegrityReport report)
    {
        // Only an incomplete run that carries an error message returns that message alone; an
        // incomplete run without a message still gets the normal summary.
        if (!report.Completed && !string.IsNullOrEmpty(report.Error))
            return report.Error!;

        var sb = new StringBuilder();
        sb.AppendLine(string.Format(T("Bk_Integrity_Counted"), report.TrackCount, report.RouteCount,
            report.PoiCount, report.FilesChecked));

        if (report.IsClean)
        {
            sb.AppendLine(T("Bk_Integrity_NoFindings"));
            return sb.ToString();
        }

        // Findings are grouped by kind, and groups are ordered by the severity of their first
        // finding, highest first. Within a group, the order of the report is kept.
        foreach (var group in report.Findings.GroupBy(f => f.Kind).OrderByDescending(g => g.First().Severity))
        {
            var bytes = group.Sum(f => f.Bytes);
            // The byte total is shown only when positive. For example, 3 findings totalling 2048
            // bytes give "3, " plus the formatted size, while zero bytes give just "3".
            var head = bytes > 0 ? $"{group.Count()}, {TdbFormat.Bytes(bytes)}" : group.Count().ToString();
            sb.AppendLine();
            // The kind's title resource serves as a format string that receives the count head.
            sb.AppendLine(string.Format(TitleOf(group.Key), head));

            // At most 12 findings are listed per group; with 15 findings, 12 lines follow plus an
            // "and more" line with 3.
            foreach (var finding in group.Take(12))
                sb.AppendLine("   " + FindingText(finding));

            if (group.Count() > 12)
                sb.AppendLine("   " + string.Format(T("Bk_Integrity_AndMore"), group.Count() - 12));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Unlisted kinds, BrokenReference among them, fall to the broken-reference title.
    /// </summary>
    private static string TitleOf(FindingKind kind) => kind switch
    {
        FindingKind.DatabaseCorrupt => T("Bk_Integrity_TitleDatabaseCorrupt"),
        FindingKind.RecordWithoutFile => T("Bk_Integrity_TitleRecordWithoutFile"),
        FindingKind.RecordWithoutAttachment => T("Bk_Integrity_TitleRecordWithoutAttachment"),
        FindingKind.AttachmentNotNormalized => T("Bk_Integrity_TitleNotNormalized"),
        FindingKind.FileUnreadable => T("Bk_Integrity_TitleFileUnreadable"),
        FindingKind.OrphanFile => T("Bk_Integrity_TitleOrphanFile"),
        FindingKind.LegacyLeftover => T("Bk_Integrity_TitleLegacyLeftover"),
        _ => T("Bk_Integrity_TitleBrokenReference")
    };

    public static string FindingText(Finding finding)
    {
        var label = LocalizeLabel(finding);
        // BrokenReference ignores the label and shows count and detail; unreadable files add the
        // problem text; orphan, no-attachment and corrupt findings show the label only; all other
        // kinds add Detail after a colon when it is not empty.
        return finding.Kind switch
        {
            FindingKind.BrokenReference => string.Format(T("Bk_Integrity_BrokenReference"), finding.Count, finding.Detail),
            FindingKind.FileUnreadable => label + ": " + ProblemText(finding),
            FindingKind.OrphanFile => label,
            FindingKind.RecordWithoutAttachment => label,
            FindingKind.DatabaseCorrupt => label,
            _ => string.IsNullOrEmpty(finding.Detail) ? label : label + ": " + finding.Detail
        };
    }

    /// <summary>The integrity check reports a file by its record as «Track #12 Brocken».
    /// Spell the kind word out in the user's language instead of the English enum name.</summary>
    private static string LocalizeLabel(Finding finding)
    {
        // Orphan files and findings without a file kind keep their label as reported.
        if (finding.FileKind == null || finding.Kind == FindingKind.OrphanFile) return finding.Label;

        var kind = finding.FileKind.Value.ToString();   // «Track», «Route» or «Poi»
        // The label is rewritten only when it starts with the exact enum name plus a space,
        // compared ordinally; any other label is returned unchanged.
        if (!finding.Label.StartsWith(kind + " ", System.StringComparison.Ordinal)) return finding.Label;

        // Only the leading word is swapped. For example, "Track #12 Brocken" becomes the localized
        // singular followed by " #12 Brocken".
        return KindSingular(finding.FileKind.Value) + finding.Label.Substring(kind.Length);
    }

    /// <summary>
    /// Empty files and a missing GPX root get fixed texts, NotGpx and XmlBroken insert Detail, and
    /// other problems show Detail, or nothing when it is null.
    /// </summary>
    private static string ProblemText(Finding finding) => finding.Problem switch
    {
        FileProblem.Empty => T("Bk_Integrity_FileEmpty"),
        FileProblem.NotGpx => string.Format(T("Bk_Integrity_NotGpx"), finding.Detail),
        FileProblem.NoGpxRoot => T("Bk_Integrity_NoGpxRoot"),
        FileProblem.XmlBroken => string.Format(T("Bk_Integrity_XmlBroken"), finding.Detail),
        _ => finding.Detail ?? ""
    };
}

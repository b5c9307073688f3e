namespace DorsaTia.Properties {
    public partial class Resources {
        
        public static string Weekday_Wednesday {
            get {
                return ResourceManager.GetString("Weekday_Wednesday", resourceCulture);
            }
        }
        
        public static string Label_BackupRestore {
            get {
                return ResourceManager.GetString("Label_BackupRestore", resourceCulture);
            }
        }
        
        public static string Content_CreateBackup {
            get {
                return ResourceManager.GetString("Content_CreateBackup", resourceCulture);
            }
        }
        
        public static string Content_RestoreBackup {
            get {
                return ResourceManager.GetString("Content_RestoreBackup", resourceCulture);
            }
        }
        
        public static string Tooltip_CreateBackup {
            get {
                return ResourceManager.GetString("Tooltip_CreateBackup", resourceCulture);
            }
        }
        
        public static string Tooltip_RestoreBackup {
            get {
                return ResourceManager.GetString("Tooltip_RestoreBackup", resourceCulture);
            }
        }
        
        public static string Label_DatabaseViewer {
            get {
                return ResourceManager.GetString("Label_DatabaseViewer", resourceCulture);
            }
        }
        
        public static string Content_OpenDatabaseViewer {
            get {
                return ResourceManager.GetString("Content_OpenDatabaseViewer", resourceCulture);
            }
        }
        
        public static string Tooltip_OpenDatabaseViewer {
            get {
                return ResourceManager.GetString("Tooltip_OpenDatabaseViewer", resourceCulture);
            }
        }
        
        public static string Filter_BackupTdb {
            get {
                return ResourceManager.GetString("Filter_BackupTdb", resourceCulture);
            }
        }
        
        public static string Title_CreateBackup {
            get {
                return ResourceManager.GetString("Title_CreateBackup", resourceCulture);
            }
        }
        
        public static string Subtitle_CreateBackup {
            get {
                return ResourceManager.GetString("Subtitle_CreateBackup", resourceCulture);
            }
        }
        
        public static string Title_RestoreBackup {
            get {
                return ResourceManager.GetString("Title_RestoreBackup", resourceCulture);
            }
        }
        
        public static string Subtitle_RestoreBackup {
            get {
                return ResourceManager.GetString("Subtitle_RestoreBackup", resourceCulture);
            }
        }
        
        public static string Warning_RestoreReplaces {
            get {
                return ResourceManager.GetString("Warning_RestoreReplaces", resourceCulture);
            }
        }
        
        public static string Text_BackupCreatedOn {
            get {
                return ResourceManager.GetString("Text_BackupCreatedOn", resourceCulture);
            }
        }
        
        public static string Component_Settings {
            get {
                return ResourceManager.GetString("Component_Settings", resourceCulture);
            }
        }
        
        public static string Component_Workspace {
            get {
                return ResourceManager.GetString("Component_Workspace", resourceCulture);
            }
        }
        
        public static string Detail_NotContained {
            get {
                return ResourceManager.GetString("Detail_NotContained", resourceCulture);
            }
        }
        
        public static string Detail_Entries {
            get {
                return ResourceManager.GetString("Detail_Entries", resourceCulture);
            }
        }
        
        public static string Detail_PoiCounts {
            get {
                return ResourceManager.GetString("Detail_PoiCounts", resourceCulture);
            }
        }
        
        public static string Detail_SettingsCount {
            get {
                return ResourceManager.GetString("Detail_SettingsCount", resourceCulture);
            }
        }
        
        public static string Detail_Files {
            get {
                return ResourceManager.GetString("Detail_Files", resourceCulture);
            }
        }
        
        public static string Title_BackupInProgress {
            get {
                return ResourceManager.GetString("Title_BackupInProgress", resourceCulture);
            }
        }
        
        public static string Title_RestoreInProgress {
            get {
                return ResourceManager.GetString("Title_RestoreInProgress", resourceCulture);
            }
        }
        
        public static string Text_BackupPleaseWait {
            get {
                return ResourceManager.GetString("Text_BackupPleaseWait", resourceCulture);
            }
        }
        
        public static string Progress_Database {
            get {
                return ResourceManager.GetString("Progress_Database", resourceCulture);
            }
        }
        
        public static string Progress_FileOfTotal {
            get {
                return ResourceManager.GetString("Progress_FileOfTotal", resourceCulture);
            }
        }
        
        public static string Text_GpxFiles {
            get {
                return ResourceManager.GetString("Text_GpxFiles", resourceCulture);
            }
        }
        
        public static string Text_PoiImages {
            get {
                return ResourceManager.GetString("Text_PoiImages", resourceCulture);
            }
        }
        
        public static string Message_BackupCreated {
            get {
                return ResourceManager.GetString("Message_BackupCreated", resourceCulture);
            }
        }
        
        public static string Message_BackupFailed {
            get {
                return ResourceManager.GetString("Message_BackupFailed", resourceCulture);
            }
        }
        
        public static string Message_BackupFileInvalid {
            get {
                return ResourceManager.GetString("Message_BackupFileInvalid", resourceCulture);
            }
        }
        
        public static string Message_BackupNoDatabase {
            get {
                return ResourceManager.GetString("Message_BackupNoDatabase", resourceCulture);
            }
        }
        
        public static string Question_RestoreConfirm {
            get {
                return ResourceManager.GetString("Question_RestoreConfirm", resourceCulture);
            }
        }
        
        public static string Message_RestoreDone {
            get {
                return ResourceManager.GetString("Message_RestoreDone", resourceCulture);
            }
        }
        
        public static string Message_RestoreFailed {
            get {
                return ResourceManager.GetString("Message_RestoreFailed", resourceCulture);
            }
        }
        
        public static string Restore_RowsRestored {
            get {
                return ResourceManager.GetString("Restore_RowsRestored", resourceCulture);
            }
        }
        
        public static string Restore_FilesRestored {
            get {
                return ResourceManager.GetString("Restore_FilesRestored", resourceCulture);
            }
        }
        
        public static string Restore_SettingsApplied {
            get {
                return ResourceManager.GetString("Restore_SettingsApplied", resourceCulture);
            }
        }
        
        public static string Title_DatabaseViewer {
            get {
                return ResourceManager.GetString("Title_DatabaseViewer", resourceCulture);
            }
        }
        
        public static string Subtitle_DatabaseViewer {
            get {
                return ResourceManager.GetString("Subtitle_DatabaseViewer", resourceCulture);
            }
        }
        
        public static string Label_Tables {
            get {
                return ResourceManager.GetString("Label_Tables", resourceCulture);
            }
        }
        
        public static string Label_ViewerFilter {
            get {
                return ResourceManager.GetString("Label_ViewerFilter", resourceCulture);
            }
        }
        
        public static string Text_RowsOfTotal {
            get {
                return ResourceManager.GetString("Text_RowsOfTotal", resourceCulture);
            }
        }
        
        public static string Text_RowLimitReached {
            get {
                return ResourceManager.GetString("Text_RowLimitReached", resourceCulture);
            }
        }
        
        public static string Content_ExportCsv {
            get {
                return ResourceManager.GetString("Content_ExportCsv", resourceCulture);
            }
        }
        
        public static string Content_OpenDatabaseFolder {
            get {
                return ResourceManager.GetString("Content_OpenDatabaseFolder", resourceCulture);
            }
        }
        
        public static string Content_CheckIntegrity {
            get {
                return ResourceManager.GetString("Content_CheckIntegrity", resourceCulture);
            }
        }
        
        public static string Text_DatabaseInfoLine {
            get {
                return ResourceManager.GetString("Text_DatabaseInfoLine", resourceCulture);
            }
        }
        
        public static string Message_IntegrityCheckResult {
            get {
                return ResourceManager.GetString("Message_IntegrityCheckResult", resourceCulture);
            }
        }
        
        public static string Filter_CsvExport {
            get {
                return ResourceManager.GetString("Filter_CsvExport", resourceCulture);
            }
        }
        
        public static string Message_CsvExported {
            get {
                return ResourceManager.GetString("Message_CsvExported", resourceCulture);
            }
        }
        
        public static string Message_SqliteMigrationLocalDbUnavailable {
            get {
                return ResourceManager.GetString("Message_SqliteMigrationLocalDbUnavailable", resourceCulture);
            }
        }
        
        public static string Message_LegacyEngineWithoutLocalDb {
            get {
                return ResourceManager.GetString("Message_LegacyEngineWithoutLocalDb", resourceCulture);
            }
        }
        
        public static string Title_ComputerRestartRequired {
            get {
                return ResourceManager.GetString("Title_ComputerRestartRequired", resourceCulture);
            }
        }
        
        public static string Title_DatabaseFilesMigration {
            get {
                return ResourceManager.GetString("Title_DatabaseFilesMigration", resourceCulture);
            }
        }
        
        public static string Text_DatabaseFilesMigrationRunning {
            get {
                return ResourceManager.GetString("Text_DatabaseFilesMigrationRunning", resourceCulture);
            }
        }
        
        public static string Message_DatabaseFilesMigrationOffer {
            get {
                return ResourceManager.GetString("Message_DatabaseFilesMigrationOffer", resourceCulture);
            }
        }
        
        public static string Message_DatabaseFilesMigrationDone {
            get {
                return ResourceManager.GetString("Message_DatabaseFilesMigrationDone", resourceCulture);
            }
        }
        
        public static string Message_DatabaseFilesMigrationFailed {
            get {
                return ResourceManager.GetString("Message_DatabaseFilesMigrationFailed", resourceCulture);
            }
        }
        
        public static string Message_DatabaseFilesUnresolved {
            get {
                return ResourceManager.GetString("Message_DatabaseFilesUnresolved", resourceCulture);
            }
        }
        
        public static string Migration_KindLine {
            get {
                return ResourceManager.GetString("Migration_KindLine", resourceCulture);
            }
        }
        
        public static string Migration_TotalsLine {
            get {
                return ResourceManager.GetString("Migration_TotalsLine", resourceCulture);
            }
        }
        
        public static string Migration_MissingLine {
            get {
                return ResourceManager.GetString("Migration_MissingLine", resourceCulture);
            }
        }
        
        public static string Migration_LeftBehindLine {
            get {
                return ResourceManager.GetString("Migration_LeftBehindLine", resourceCulture);
            }
        }
        
        public static string Progress_Cleanup {
            get {
                return ResourceManager.GetString("Progress_Cleanup", resourceCulture);
            }
        }
        
        public static string Progress_Verify {
            get {
                return ResourceManager.GetString("Progress_Verify", resourceCulture);
            }
        }
        
        public static string Progress_Orphans {
            get {
                return ResourceManager.GetString("Progress_Orphans", resourceCulture);
            }
        }
        
        public static string Error_NotEnoughDiskSpace {
            get {
                return ResourceManager.GetString("Error_NotEnoughDiskSpace", resourceCulture);
            }
        }
        
        public static string Title_IntegrityCheck {
            get {
                return ResourceManager.GetString("Title_IntegrityCheck", resourceCulture);
            }
        }
        
        public static string Text_IntegrityRunning {
            get {
                return ResourceManager.GetString("Text_IntegrityRunning", resourceCulture);
            }
        }
        
        public static string Integrity_Counted {
            get {
                return ResourceManager.GetString("Integrity_Counted", resourceCulture);
            }
        }
        
        public static string Integrity_NoFindings {
            get {
                return ResourceManager.GetString("Integrity_NoFindings", resourceCulture);
            }
        }
        
        public static string Integrity_AndMore {
            get {
                return ResourceManager.GetString("Integrity_AndMore", resourceCulture);
            }
        }
        
        public static string Integrity_TitleDatabaseCorrupt {
            get {
                return ResourceManager.GetString("Integrity_TitleDatabaseCorrupt", resourceCulture);
            }
        }
        
        public static string Integrity_TitleRecordWithoutFile {
            get {
                return ResourceManager.GetString("Integrity_TitleRecordWithoutFile", resourceCulture);
            }
        }
        
        public static string Integrity_TitleRecordWithoutAttachment {
            get {
                return ResourceManager.GetString("Integrity_TitleRecordWithoutAttachment", resourceCulture);
            }
        }
        
        public static string Integrity_TitleNotNormalized {
            get {
                return ResourceManager.GetString("Integrity_TitleNotNormalized", resourceCulture);
            }
        }
        
        public static string Integrity_TitleFileUnreadable {
            get {
                return ResourceManager.GetString("Integrity_TitleFileUnreadable", resourceCulture);
            }
        }
        
        public static string Integrity_TitleOrphanFile {
            get {
                return ResourceManager.GetString("Integrity_TitleOrphanFile", resourceCulture);
            }
        }
        
        public static string Integrity_TitleLegacyLeftover {
            get {
                return ResourceManager.GetString("Integrity_TitleLegacyLeftover", resourceCulture);
            }
        }
        
        public static string Integrity_TitleBrokenReference {
            get {
                return ResourceManager.GetString("Integrity_TitleBrokenReference", resourceCulture);
            }
        }
        
        public static string Integrity_BrokenReference {
            get {
                return ResourceManager.GetString("Integrity_BrokenReference", resourceCulture);
            }
        }
        
        public static string Integrity_FileEmpty {
            get {
                return ResourceManager.GetString("Integrity_FileEmpty", resourceCulture);
            }
        }
        
        public static string Integrity_NotGpx {
            get {
                return ResourceManager.GetString("Integrity_NotGpx", resourceCulture);
            }
        }
        
        public static string Integrity_NoGpxRoot {
            get {
                return ResourceManager.GetString("Integrity_NoGpxRoot", resourceCulture);
            }
        }
        
        public static string Integrity_XmlBroken {
            get {
                return ResourceManager.GetString("Integrity_XmlBroken", resourceCulture);
            }
        }
        
        public static string Question_DeleteOrphanImages {
            get {
                return ResourceManager.GetString("Question_DeleteOrphanImages", resourceCulture);
            }
        }
        
        public static string Message_OrphansDeleted {
            get {
                return ResourceManager.GetString("Message_OrphansDeleted", resourceCulture);
            }
        }
        
        public static string Message_OrphansDeleteFailed {
            get {
                return ResourceManager.GetString("Message_OrphansDeleteFailed", resourceCulture);
            }
        }
        
        public static string Content_ShowProtocol {
            get {
                return ResourceManager.GetString("Content_ShowProtocol", resourceCulture);
            }
        }
        
        public static string Progress_DeletingOrphans {
            get {
                return ResourceManager.GetString("Progress_DeletingOrphans", resourceCulture);
            }
        }
        
        public static string Text_POI {
            get {
                return ResourceManager.GetString("Text_POI", resourceCulture);
            }
        }
    }
}

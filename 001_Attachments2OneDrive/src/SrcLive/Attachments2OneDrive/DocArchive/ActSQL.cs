/*
 * Moves attachment files listed in the ACN_ATTACHMENTS table to a remote drive and rewrites each
 * database row to point at the new location. processAttachments runs up to three passes (history,
 * activity and note attachments), each switched on by its own flag on s. Every pass builds a
 * SELECT, optionally limited by a timestamp, and reads the rows through the sql wrapper. For each
 * row it uploads or resolves the file, writes link HTML back to the row, and only then deletes the
 * matching progbatch_download_table row and the local file. Shortcut (.lnk) files are resolved to
 * their target path in the history and note passes and skipped in the activity pass.
 * processAttachments sets inTrial before any pass runs, and every pass picks its query from that
 * value.
 */
using System;
using System.Data;
using System.IO;
using System.Globalization;

namespace IxviVex.DocArchive
{
    /// <summary>
    /// Database-backed variant of Act that drives the passes below over one IxviVex.ActSQL
    /// connection created at construction.
    /// </summary>
    class ActSQL : Act
    {
        /// <summary>
        /// Copied from s in the constructor and used only to build the sql wrapper.
        /// </summary>
        private string sqlConnectionString { get; set; }
        /// <summary>
        /// Prefixed to each row's file name by plain string concatenation with no separator added,
        /// so it must already end with a directory separator for the local path to resolve.
        /// </summary>
        private string actAttachmentsFolder { get; set; }

        /// <summary>
        /// Shared by every pass for both the SELECT and the UPDATE/DELETE statements, so all passes
        /// use the same connection string.
        /// </summary>
        private IxviVex.ActSQL sql { get; set; }

        public ActSQL(Settings settings) : base(settings)
        {
            // The base constructor runs before this body, so s can be read here.
            sqlConnectionString = s.sqlConnectionString;
            sql = new IxviVex.ActSQL(sqlConnectionString);
        }

        /// <summary>
        /// Returns true only when every enabled pass succeeded. A pass that is switched off leaves
        /// hasErrors untouched, so with all flags off the result is true.
        /// </summary>
        public override bool? processAttachments(DateTime? recordOffsetDate = null, bool? isTrial = true)
        {
            // Stored before any pass runs because each pass chooses between the trial and normal
            // query from inTrial.
            inTrial = isTrial;
            var hasErrors = false;
            if (inTrial == true)
            {
                Logging.WriteLine("Processing Attachments in \"Trial Run\" mode");
            }

            // The pass call sits on the left of the OR so it still runs after an earlier failure.
            // For example, history fails (hasErrors becomes true) and activity then succeeds:
            // !true || true keeps hasErrors true.
            if (s.processHistoryAttachments == true)
                hasErrors = !ProcessHistoryAttachments(recordOffsetDate) || hasErrors;

            if (s.processActivityAttachments == true)
                hasErrors = !ProcessActivityAttachments(recordOffsetDate) || hasErrors;

            if (s.processNoteAttachments == true)
                hasErrors = !ProcessNoteAttachments(recordOffsetDate) || hasErrors;

            // Inverted so that the caller receives true for success.
            return !hasErrors;
        }

        /// <summary>
        /// Returns the opening of a derived-table subquery that callers append directly after a
        /// JOIN keyword. It pairs each attachment's ACN_UID with one TRIAL_FILTER value picked at
        /// random (ORDER BY NEWID()) from the FILTER_DEFINITION rows that match the flag columns.
        /// </summary>
        private string GetTrialFilter()
        {
            return @"(
Select 
	ACN_ATTACHMENTS.ACN_UID
	, TRIAL_FILTER = (Select Top 1 TRIAL_FILTER From FILTER_DEFINITION where IS_RANDOM=1 and PARENT_GROUP=1 and PARENT_MAIL_TO=1 and PARENT_CASE_NOTE=0 ORDER BY NEWID()) 
From ACN_ATTACHMENTS 
	left outer join ACTIONITEM on ACN_ATTACHMENTS.ACN_UID=ACTIONITEM.ACN_UID 
	left outer join ACTION_HISTORY on ACN_ATTACHMENTS.ACTH_UID=ACTION_HISTORY.ACTH_UID 
";
        }

        /// <summary>
        ///  Process Histories and its Attachments
        /// </summary>
        private bool ProcessHistoryAttachments(DateTime? recordOffsetDate = null)
        {
            // Only the early return after a failed SELECT and the outer catch set this. Per-row
            // failures are logged and the loop moves on without marking the pass as failed.
            var hasErrors = false;
            // In normal mode the WHERE clause keeps rows that have a history (ACTH_UID not null),
            // belong to no action item, a non-private one, or a private one joined to a history,
            // and are either flagged with IND_FILE>0 or have IND_FILE=0 with HTML_DOCUMENT empty
            // or different from the marker text.
            var sqlSelect = inTrial == true
                ? "WITH T1 as (SELECT acn_attachments.*, acf.[TRIAL_FILTER] FROM acn_attachments JOIN " + GetTrialFilter()
                : "SELECT acn_attachments.* FROM acn_attachments left outer join ACTIONITEM  on acn_attachments.ACN_UID=ACTIONITEM.ACN_UID left outer join ACTION_HISTORY  on acn_attachments.ACTH_UID=ACTION_HISTORY.ACTH_UID " +
                  "WHERE (acn_attachments.acn_uid is null OR ACTIONITEM.ind_private=0 or (ACTIONITEM.ind_private =1 and ACTION_HISTORY.ACTH_UID is not null)) and (acn_attachments.ACTH_UID is not null) and (acn_attachments.IND_FILE>0 or (acn_attachments.IND_FILE=0 and (acn_attachments.HTML_DOCUMENT is null or acn_attachments.HTML_DOCUMENT<>'Has been sent to Document Management')))";

            // The date condition is appended with a leading " and", so it lands at the end of
            // whatever clause sqlSelect currently ends with.
            if (recordOffsetDate.HasValue)
            {
                // Converted to UTC and formatted with the invariant culture as
                // yyyy-MM-ddTHH:mm:ss.fff, so the SQL literal does not depend on the machine's
                // regional settings and keeps millisecond precision.
                sqlSelect += $" and acn_attachments.MADE_TS > '{((DateTime)recordOffsetDate).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)}'";

                // Only this log text uses the default DateTime formatting, so what is logged can
                // look different from the literal sent to SQL.
                var FromDate = $"MADE_TS > '{((DateTime)recordOffsetDate).ToUniversalTime()}'";
                Logging.Write(FromDate);
            }
            else
            {
                const string FromDate = "(All Date)";
                Logging.Write(FromDate);
            }

            // Outer guard for the whole pass. An exception reaching it marks the pass failed and
            // abandons the rows still left in the loop.
            try
            {
                DataTable dtAttachments = null;
                try
                {
                    dtAttachments = sql.RetrieveData(sqlSelect);
                }
                catch (System.Exception e)
                {
                    // A failed SELECT logs the exception and the full SQL text, then ends the pass
                    // with false before any row is touched.
                    Logging.Failed(null);
                    Logging.WriteLine(e, true);
                    Logging.WriteLine(sqlSelect, null, true, true);
                    hasErrors = true;
                    return !hasErrors;
                }
                // The suffix "s" is appended unless the count is exactly 1.
                Logging.WriteLine($"{dtAttachments.Rows.Count} Histories with Attachments Found{(dtAttachments.Rows.Count == 1 ? "" : "s")}", false);

                // Set to -1 and never changed in the loop, so the IND_FILE comparisons below pick
                // the reference-only branch exactly when IND_FILE is -1.
                var rowIndex = -1;
                foreach (DataRow row in dtAttachments.Rows)
                {
                    // This outer per-row try catches failures while reading the row's columns. The
                    // inner try handles file and database work, so one bad row is logged and the
                    // loop continues.
                    try
                    {
                        string addHTML = null;
                        string fileName = null;
                        string fileToUploadURI = null;
                        string origFileName = null;

                        string ATH_FILENAME = IxviVex.ActSQL.ReadData_String(row, "ATH_FILENAME");
                        string fileExtension = Path.GetExtension(ATH_FILENAME);
                        // Concatenated directly onto the attachments folder, so the file name is
                        // taken as a name relative to that folder.
                        string localFilePath = actAttachmentsFolder + ATH_FILENAME;
                        string ACTH_UID = IxviVex.ActSQL.ReadData_String(row, "ACTH_UID");
                        string TYPE = IxviVex.ActSQL.ReadData_String(row, "TYPE");
                        string ACT_COMMENT = IxviVex.ActSQL.ReadData_String(row, "ACT_COMMENT");
                        int? IND_FILE = IxviVex.ActSQL.ReadData_Int(row, "IND_FILE");
                        DateTime? MADE_TS = IxviVex.ActSQL.ReadData_Date(row, "MADE_TS");
                        Guid? ath_uid = IxviVex.ActSQL.ReadData_Guid(row, "ath_uid");
                        Guid? pd_uid = IxviVex.ActSQL.ReadData_Guid(row, "pd_uid");
                        try
                        {
                            // A missing local file only builds the missing-file HTML.
                            // fileToUploadURI stays null, so the update, download-row delete and
                            // file delete further down are all skipped for this row.
                            if (!string.IsNullOrWhiteSpace(localFilePath) && !File.Exists(localFilePath))
                            {
                                Logging.WriteLine("The attachment " + ATH_FILENAME);
                                addHTML = AddMissingFileHTML(ACTH_UID, ACT_COMMENT);
                            }
                            else if (!string.IsNullOrWhiteSpace(fileExtension) &&
                                     fileExtension.Equals(".lnk", StringComparison.OrdinalIgnoreCase))
                            {
                                // This is a shortcut file type, should we process it as a shortcut, if so, process this shortcut and then delete the shortcut file?
                                var linkedFile = FileShortcuts.GetLinkedFile(localFilePath);
                                // The shortcut itself is never uploaded. Only its target's path
                                // and name are used.
                                fileName = Path.GetFileName(linkedFile);

                                // Reference-only rows keep the raw target path, while other rows
                                // get a file URI only when processShortCuts is true. Otherwise
                                // fileToUploadURI stays null and the row is left unchanged.
                                if (IND_FILE.Value == rowIndex)
                                {
                                    // Get the URI from the File within the share drive copied from Windows to be placed in HTML.
                                    fileToUploadURI = linkedFile;
                                }
                                else if (s.processShortCuts == true)
                                {
                                    fileToUploadURI =  "file:///" + Uri.EscapeUriString(linkedFile.Replace('\\','/'));
                                }
                            }
                            else
                            {
                                // The yearly subfolder uses the row's MADE_TS year when
                                // useYearlyFolder is true. Otherwise null is passed and no year is
                                // applied.
                                var DestinationPath = GetDestinationPath(Path.GetFileName(localFilePath), s.destinationFolder, (s.useYearlyFolder == true) ? MADE_TS?.Year : null);
                                // .Result blocks until the upload finishes. A faulted upload
                                // surfaces here as an AggregateException, which the inner catch
                                // logs for this row.
                                var DriveItem = UploadFile(localFilePath, DestinationPath).Result;
                                
                                // Get the URI from the Web which is to be placed in HTML.
                                if (DriveItem != null)
                                {
                                    // A null drive item leaves fileToUploadURI empty, so the row
                                    // is neither updated nor removed locally.
                                    fileToUploadURI = CleanWebUrl(DriveItem.WebUrl);
                                    fileName = DriveItem.Name;
                                }
                            }

                            // Every database write and local delete for the row depends on this
                            // check, so nothing is changed unless a link was produced.
                            if (!string.IsNullOrWhiteSpace(fileToUploadURI))
                            {
                                // With IND_FILE of -1 the column receives the bare URI and the
                                // file name is kept in ATH_ORIG_NAME. Otherwise it receives link
                                // HTML built around the URI and the comment.
                                if (IND_FILE.Value == rowIndex)
                                {
                                    // IND_FILE is Reference to file only case. Keep the original Uri for the user to download at will.
                                    addHTML = fileToUploadURI;
                                    origFileName = fileName;
                                    Logging.WriteLine("Attaching URL to HTML.");
                                }
                                else
                                {
                                    // IND_FILE indicate file to web upload case.
                                    addHTML = AddFileUrlHTML(fileToUploadURI, fileName, ACT_COMMENT);
                                    Logging.WriteLine($"Attaching ACN_ATTACHMENTS File with CREATED_DATE: {MADE_TS} and TYPE: {TYPE}");
                                }

                                // The SET fragment starts with a comma so it can be appended after
                                // the HTML_DOCUMENT assignment. When there is no original name it
                                // is empty, and ATH_ORIG_NAME is not touched.
                                var attachmentToSQL = !string.IsNullOrWhiteSpace(origFileName)
                                    ? ", " + "ATH_ORIG_NAME = '" + IxviVex.ActSQL.escapeValue(origFileName) + "'"
                                    : "";
                                // Both text values go through escapeValue before being placed
                                // inside quoted SQL literals. IND_FILE is reset to 0 together with
                                // the new HTML.
                                var sqlCommand = $@"UPDATE acn_attachments SET IND_FILE=0, HTML_DOCUMENT='{IxviVex.ActSQL.escapeValue(addHTML)}' {attachmentToSQL} where ath_uid = '{ath_uid}'   ";

                                // The download-table row and the local file are removed only after
                                // the UPDATE reports at least one affected row, so a failed or
                                // unmatched update leaves the file on disk.
                                if (sql.ExecuteCommand(sqlCommand) > 0)
                                {
                                    // 3
                                    var sqlPBDSql = $"delete from progbatch_download_table where pd_uid ='{pd_uid}'";
                                    // The affected-row count of this delete is not checked, so a
                                    // pd_uid with no matching row is ignored.
                                    sql.ExecuteCommand(sqlPBDSql);

                                    // 4
                                    if (File.Exists(localFilePath))
                                    {
                                        // A failed delete is logged here and does not undo the
                                        // database update already made.
                                        try
                                        {
                                            File.Delete(localFilePath);
                                            Logging.WriteLine("Attachment with ATH_UID: " + ACTH_UID);
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Logging.WriteLine("Attachment Deletion process with ATH_UID: " + ACTH_UID, null, true, true);
                                            Logging.WriteLine($"Exception : {ex.GetType()}, {Logging.InnerExceptionMessage(ex, true)}", false, true, true);
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Logs the local path and inner exception message, then moves on to
                            // the next row.
                            Logging.WriteLine("File Attachment process encountered exception. For file: " + localFilePath, null, true, true);
                            Logging.WriteLine(Logging.InnerExceptionMessage(ex, true), null, true, true);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Reached only by exceptions from the column reads above the inner try.
                        Logging.WriteLine("Caused exception '" + ex.Message, null, true, true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Catches anything outside the per-row guards and reports the pass as failed.
                Logging.Failed(null);
                Logging.WriteLine(ex, true);
                hasErrors = true;
            }

            return !hasErrors;
        }

        /// <summary>
        ///  Process Activity and its Attachments
        /// </summary>
        /// <remarks>
        ///  Shortcuts are not included
        /// </remarks>
        private bool ProcessActivityAttachments(DateTime? recordOffsetDate = null)
        {
            // Unlike the history pass, this pass has no per-row guard, so the first exception in
            // any row ends it through the outer catch.
            var hasErrors = false;
            // In normal mode only attachments without a history (ACTH_UID is null) are selected,
            // with the same IND_FILE and HTML_DOCUMENT conditions as the history pass, plus the
            // action item's ACT_NUMBER.
            var sqlSelect = inTrial == true
                ? "WITH T1 as (select ACN_ATTACHMENTS.*, ActionItem.ACT_NUMBER, acf.[TRIAL_FILTER] from ACN_ATTACHMENTS left outer join ACTIONITEM on ACN_ATTACHMENTS.ACN_UID=ACTIONITEM.ACN_UID JOIN " + GetTrialFilter()
                : "SELECT ACN_ATTACHMENTS.*, ActionItem.ACT_NUMBER FROM ACN_ATTACHMENTS left outer join ACTIONITEM on ACN_ATTACHMENTS.ACN_UID=ACTIONITEM.ACN_UID " +
                  "WHERE acn_attachments.ACTH_UID is null and (acn_attachments.IND_FILE>0 or (acn_attachments.IND_FILE=0 and (acn_attachments.HTML_DOCUMENT is null or acn_attachments.HTML_DOCUMENT<>'Has been sent to Document Management')))";

            // Same UTC, invariant-culture timestamp condition as the history pass, appended to the
            // end of the query.
            if (recordOffsetDate.HasValue)
            {
                sqlSelect += $" and ACN_ATTACHMENTS.MADE_TS > '{((DateTime)recordOffsetDate).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)}'";

                var FromDate = $"MADE_TS > '{((DateTime)recordOffsetDate).ToUniversalTime()}'";
                Logging.Write(FromDate);
            }
            else
            {
                const string FromDate = "(All Date)";
                Logging.Write(FromDate);
            }

            try
            {
                // A failed SELECT here goes to the outer catch and is logged without the SQL text.
                var dtAttachments = sql.RetrieveData(sqlSelect);
                Logging.WriteLine($"{dtAttachments.Rows.Count} Action Items with Attachments Found{(dtAttachments.Rows.Count == 1 ? "" : "s")}", false);

                // Each iteration starts with null HTML, name and URI, so no value carries over
                // from the previous row.
                foreach (DataRow row in dtAttachments.Rows)
                {
                    string addHTML = null;
                    string fileName = null;
                    string fileToUploadURI = null;

                    string ATN_FILENAME = IxviVex.ActSQL.ReadData_String(row, "ATN_FILENAME");
                    string fileExtension = Path.GetExtension(ATN_FILENAME);
                    string localFilePath = actAttachmentsFolder + ATN_FILENAME;
                    string ACTH_UID = IxviVex.ActSQL.ReadData_String(row, "ACTH_UID");
                    string TYPE = IxviVex.ActSQL.ReadData_String(row, "TYPE");
                    string ACT_COMMENT = IxviVex.ActSQL.ReadData_String(row, "ACT_COMMENT");
                    DateTime? MADE_TS = IxviVex.ActSQL.ReadData_Date(row, "MADE_TS");
                    Guid? ath_uid = IxviVex.ActSQL.ReadData_Guid(row, "ath_uid");
                    Guid? acn_uid = IxviVex.ActSQL.ReadData_Guid(row, "acn_uid");

                    // A missing local file only builds missing-file HTML. No URI is set, so this
                    // row gets no update and no deletes.
                    if (!string.IsNullOrWhiteSpace(localFilePath) && !File.Exists(localFilePath))
                    {
                        Logging.WriteLine("The attachment " + ATN_FILENAME);
                        addHTML = AddMissingFileHTML(ACTH_UID, ACT_COMMENT);
                    }
                    else
                    {
                        // Shortcuts are skipped entirely in this pass: no upload, no update, and
                        // the .lnk file stays in place.
                        if (!string.IsNullOrWhiteSpace(fileExtension) && fileExtension.Equals(@".lnk", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // The destination is built the same way as in the history pass, with the
                        // year subfolder taken from MADE_TS when useYearlyFolder is true.
                        var DestinationPath = GetDestinationPath(Path.GetFileName(localFilePath), s.destinationFolder, (s.useYearlyFolder == true) ? MADE_TS?.Year : null);
                        // Blocks on the upload. A failure is thrown out of the loop and ends the
                        // pass.
                        var DriveItem = UploadFile(localFilePath, DestinationPath).Result;

                        if (DriveItem != null)
                        {
                            fileToUploadURI = CleanWebUrl(DriveItem.WebUrl);
                            fileName = DriveItem.Name;
                        }
                    }

                    // Link HTML is written only when the upload returned a drive item with a URL.
                    if (!string.IsNullOrWhiteSpace(fileToUploadURI))
                    {
                        {
                            addHTML = AddFileUrlHTML(fileToUploadURI, fileName, ACT_COMMENT);
                            Logging.WriteLine($"Attaching ACN_ATTACHMENTS File with CREATED_DATE: {MADE_TS} and TYPE: {TYPE}");
                        }

                        // Only HTML_DOCUMENT and IND_FILE are set. No original-name column is
                        // written in this pass.
                        var sqlCommand = $@"UPDATE ACN_ATTACHMENTS SET IND_FILE=0, HTML_DOCUMENT='{IxviVex.ActSQL.escapeValue(addHTML)}' where ath_uid = '{ath_uid}'";

                        // The cleanup below runs only when the UPDATE matched a row for this
                        // ath_uid.
                        if (sql.ExecuteCommand(sqlCommand) > 0)
                        {
                            // 3
                            var sqlPBDSql = $" delete from progbatch_download_table where pd_uid ='{acn_uid}'";
                            // The key used here is the row's acn_uid, where the history pass uses
                            // pd_uid.
                            sql.ExecuteCommand(sqlPBDSql);

                            // 4
                            if (File.Exists(localFilePath))
                            {
                                // A delete failure is logged and the loop continues with the next
                                // row.
                                try
                                {
                                    File.Delete(localFilePath);
                                    Logging.WriteLine("Attachment with ATH_UID: " + ACTH_UID);
                                }
                                catch (System.Exception ex)
                                {
                                    Logging.WriteLine("Attachment Deletion process with ATH_UID: " + ACTH_UID, null, true, true);
                                    Logging.WriteLine($"Exception : {ex.GetType()}, {Logging.InnerExceptionMessage(ex, true)}", false, true, true);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Logs the inner exception message and reports the pass as failed. Any rows not
                // yet reached stay unprocessed.
                Logging.Failed(null);
                Logging.WriteLine(Logging.InnerExceptionMessage(ex, true), false, true, true);
                hasErrors = true;
            }

            return !hasErrors;
        }

        /// <summary>
        ///  Process Note Attachments
        /// </summary>
        private bool ProcessNoteAttachments(DateTime? recordOffsetDate = null)
        {
            // As in the activity pass, an exception in any row ends the whole pass.
            var hasErrors = false;
            // In normal mode the query keeps rows that belong to an action item, excluding private
            // items that have no ACTH_UID, with the same IND_FILE and HTML_DOCUMENT conditions. It
            // selects a fixed list of columns rather than every column.
            var sqlSelect = inTrial == true
                ? "WITH T1 as (select ACN_ATTACHMENTS.TYPE, ACN_ATTACHMENTS.ATN_FILENAME, ACN_ATTACHMENTS.HTML_DOCUMENT, ACN_ATTACHMENTS.MADE_TS, ACN_ATTACHMENTS.ATH_UID, ACN_ATTACHMENTS.ACN_UID, ACN_ATTACHMENTS.PT_UID, acf.[TRIAL_FILTER] from ACN_ATTACHMENTS left outer join ACTIONITEM on ACN_ATTACHMENTS.ACN_UID=ACTIONITEM.ACN_UID JOIN " + GetTrialFilter()
                : "SELECT ACN_ATTACHMENTS.TYPE, ACN_ATTACHMENTS.ATN_FILENAME, ACN_ATTACHMENTS.HTML_DOCUMENT, ACN_ATTACHMENTS.MADE_TS, ACN_ATTACHMENTS.ATH_UID,ACN_ATTACHMENTS.ACN_UID, ACN_ATTACHMENTS.PT_UID FROM ACN_ATTACHMENTS left outer join ACTIONITEM on ACN_ATTACHMENTS.ACN_UID=ACTIONITEM.ACN_UID " +
                  "WHERE (acn_attachments.acn_uid is not null and not (ACTIONITEM.ind_private =1 and ACTIONITEM.ACTH_UID is null)) and (acn_attachments.IND_FILE>0 or (acn_attachments.IND_FILE=0 and (acn_attachments.HTML_DOCUMENT is null or acn_attachments.HTML_DOCUMENT<>'Has been sent to Document Management')))";

            // The timestamp condition is built and appended exactly as in the other two passes.
            if (recordOffsetDate.HasValue)
            {
                sqlSelect += $" and ACN_ATTACHMENTS.MADE_TS > '{((DateTime)recordOffsetDate).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)}'";

                var FromDate = $"MADE_TS > '{((DateTime)recordOffsetDate).ToUniversalTime()}'";
                Logging.Write(FromDate);
            }
            else
            {
                const string FromDate = "(All Date)";
                Logging.Write(FromDate);
            }

            try
            {
                // A failed SELECT goes to the outer catch, which reports the pass as failed.
                var dtAttachments = sql.RetrieveData(sqlSelect);
                Logging.WriteLine($"{dtAttachments.Rows.Count} Action Items with Attachments Found{(dtAttachments.Rows.Count == 1 ? "" : "s")}", false);

                foreach (DataRow row in dtAttachments.Rows)
                {
                    string addHTML = null;
                    string fileName = null;
                    string fileToUploadURI = null;

                    string ATN_FILENAME = IxviVex.ActSQL.ReadData_String(row, "ATN_FILENAME");
                    string fileExtension = Path.GetExtension(ATN_FILENAME);
                    string localFilePath = actAttachmentsFolder + ATN_FILENAME;
                    string TYPE = IxviVex.ActSQL.ReadData_String(row, "TYPE");
                    string ACT_COMMENT = IxviVex.ActSQL.ReadData_String(row, "ACT_COMMENT");
                    DateTime? MADE_TS = IxviVex.ActSQL.ReadData_Date(row, "MADE_TS");
                    Guid? ath_uid = IxviVex.ActSQL.ReadData_Guid(row, "ath_uid");
                    Guid? acn_uid = IxviVex.ActSQL.ReadData_Guid(row, "acn_uid");

                    // A missing local file yields only missing-file HTML built from TYPE. Without
                    // a URI, the row is not updated.
                    if (!string.IsNullOrWhiteSpace(localFilePath) && !File.Exists(localFilePath))
                    {
                        Logging.WriteLine("The attachment " + ATN_FILENAME);
                        addHTML = AddMissingFileHTML(TYPE, ACT_COMMENT);
                    }
                    else if (!string.IsNullOrWhiteSpace(fileExtension) && fileExtension.Equals(@".lnk", StringComparison.OrdinalIgnoreCase))
                    {
                        // This is a shortcut file type, should we process it as a shortcut, if so, process this shortcut and then delete the shortcut file?

                        if (s.processShortCuts == true)
                        {
                            // Shortcuts are resolved only when processShortCuts is true. Otherwise
                            // the URI stays null and the row is left unchanged.
                            var linkedFile = FileShortcuts.GetLinkedFile(localFilePath);
                            fileToUploadURI =  "file:///" + Uri.EscapeUriString(linkedFile.Replace('\\','/'));
                            fileName = Path.GetFileName(linkedFile);
                        }
                    }
                    else
                    {
                        // Regular files are uploaded to the same kind of destination path as in
                        // the other passes.
                        var DestinationPath = GetDestinationPath(Path.GetFileName(localFilePath), s.destinationFolder, (s.useYearlyFolder == true) ? MADE_TS?.Year : null);
                        var DriveItem = UploadFile(localFilePath, DestinationPath).Result;

                        if (DriveItem != null)
                        {
                            fileToUploadURI = CleanWebUrl(DriveItem.WebUrl);
                            fileName = DriveItem.Name;
                        }
                    }

                    // Shortcut targets and uploaded files share this branch. Both get link HTML
                    // rather than a bare URI.
                    if (!string.IsNullOrWhiteSpace(fileToUploadURI))
                    {
                        addHTML = AddFileUrlHTML(fileToUploadURI, fileName, ACT_COMMENT);

                        Logging.WriteLine($"Attaching ACN_ATTACHMENTS File with CREATED_DATE: {MADE_TS}");
                        // The row is marked with IND_FILE=0 and the escaped HTML, matched by
                        // ath_uid.
                        var sqlCommand = $@"UPDATE ACN_ATTACHMENTS SET IND_FILE=0, HTML_DOCUMENT='{IxviVex.ActSQL.escapeValue(addHTML)}' where ath_uid = '{ath_uid}'";

                        // As in the other passes, the cleanup below depends on the UPDATE
                        // affecting at least one row.
                        if (sql.ExecuteCommand(sqlCommand) > 0)
                        {
                            // 3
                            var sqlPBDSql = $" delete from progbatch_download_table where pd_uid ='{acn_uid}'";
                            // The download-table row is removed by the row's acn_uid value.
                            sql.ExecuteCommand(sqlPBDSql);

                            // 4
                            if (File.Exists(localFilePath))
                            {
                                // For a shortcut, this removes the .lnk file itself, not the
                                // linked target.
                                try
                                {
                                    File.Delete(localFilePath);
                                    Logging.WriteLine("Attachment with ATH_UID: " + TYPE);
                                }
                                catch (System.Exception ex)
                                {
                                    Logging.WriteLine("Attachment Deletion process with ATH_UID: " + TYPE, null, true, true);
                                    Logging.WriteLine($"Exception : {ex.GetType()}, {Logging.InnerExceptionMessage(ex, true)}", false, true, true);
                                }
                            }

                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Reports the pass as failed and leaves the rows after the failing one
                // unprocessed.
                Logging.Failed(null);
                Logging.WriteLine(Logging.InnerExceptionMessage(ex, true), false, true, true);
                hasErrors = true;
            }

            // False only when the SELECT or some row raised an exception.
            return !hasErrors;
        }
    }
}

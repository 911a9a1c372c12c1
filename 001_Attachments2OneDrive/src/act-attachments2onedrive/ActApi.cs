using Act;
using IxviVex.WebApi;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace IxviVex.DocArchive
{
    /// <summary>
    /// Moves Act! record attachments to OneDrive/SharePoint. Each attachment is downloaded to the
    /// temp folder and uploaded, the record is rewritten with a link to the uploaded file, and only
    /// then is the attachment removed from Act!. Progress for each record type is kept in a
    /// checkpoint file so an interrupted run can resume.
    /// </summary>
    internal class ActApi : Act
    {
        #region Private properties
        private string tempFolderPath;

        private string currentUserContactId;

        private ActWebApi api { get; set; }

        /// <summary>
        /// These values have three roles: the record-type segment passed to the Act! API calls, the
        /// case labels in ProcessRecord, and the prefix of the checkpoint file. For example,
        /// "history" gives "history-lastRecordCreateTime.txt". Changing a value changes all three
        /// roles and leaves existing checkpoint files unread.
        /// </summary>
        private const string HISTORY = "history", DOCUMENT = "documents", ACTIVITY = "activities", NOTE = "notes";
        #endregion

        #region Public methods & event handlers
        public ActApi(Settings settings) : base(settings)
        {
            api = new ActWebApi(s.actWebApiUrl, s.actDatabase, s.actUsername, s.actSecurePassword);
            // All downloads share this folder. GetTempFileName keeps only the file-name part, so
            // two attachments with the same name map to the same temp path.
            tempFolderPath = Path.GetTempPath();
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Processes the WebApi
        /// </summary>
        /// <param name="recordOffsetDate">datetime value to use as offset for selecting rows</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool? processAttachments(
            DateTime? recordOffsetDate = null, 
            bool? isTrial = true
        )
        {
            // initialise the filtered record limit flag
            this.inTrial = isTrial;

            // initialise the processing status flag
            var hasErrors = false;

            // Authorise with the Act! Web API
            var bearerToken = api.AuthoriseAsync().Result;
            // A blank token stops the whole run before any record type is touched.
            if (string.IsNullOrWhiteSpace(bearerToken))
            {
                Logging.WriteLine(bearerToken, isFailMsg: true);
                return false;
            }

            // retrieve information and set relevant variables for the current user (ie current contact)
            if (this.inTrial == true)
            {
                // currentUserContactId is filled only in trial mode. Otherwise it stays null, and
                // null is what the page requests receive as the contact id.
                Logging.WriteLine($"Retrieving information for the current user {s.actUsername}...");
                var userContact = api.GetMyRecordAsync().Result;
                currentUserContactId = userContact.id;
            }

            // Document attachments are processed under the history flag too; they have no setting
            // of their own.
            if (s.processHistoryAttachments == true)
            {
                // Process history attachments
                if (!ProcessHistoryAttachments(recordOffsetDate))
                {
                    // On failure the checkpoint file is kept, so the next run restarts after the
                    // last saved record. On success it is deleted, so the next run reads from the
                    // beginning, and the attachment != null filter passes over records that no
                    // longer carry an attachment.
                    hasErrors = true;
                }
                else
                {
                    // reset the last processed record create date (used for uploading history attachments)
                    ClearLastProcessedCreateDate(HISTORY);
                }

                // Process document attachments
                if (!ProcessDocumentAttachments(recordOffsetDate))
                {
                    hasErrors = true;
                }
                else
                {
                    // reset the last processed record create date (used for uploading document attachments)
                    ClearLastProcessedCreateDate(DOCUMENT);
                }
            }

            // process activity attachments
            if (s.processActivityAttachments == true)
            {
                if (!ProcessActivityAttachments(recordOffsetDate))
                {
                    hasErrors = true;
                }
                else
                {
                    // reset the last processed record create date (used for uploading activity attachments)
                    ClearLastProcessedCreateDate(ACTIVITY);
                }
            }

            // Process note attachments
            if (s.processNoteAttachments == true)
            {
                // Note attachments do not contain enough supporting information in the
                //   API so they are not processed
            }

            // Each record type runs even if an earlier one failed, and any single failure makes
            // the result false. The result is never null, although the return type allows it.
            return !hasErrors;
        }

        /// <summary>
        /// Creates a full path name for a file in the temp folder
        /// </summary>
        /// <param name="filename">name of the file</param>
        /// <returns>full path name for a file in the temp folder</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetTempFileName(string filename) =>
            Path.Combine(tempFolderPath, Path.GetFileName(filename));

        /// <summary>
        /// Obtains the last processed record create date
        /// </summary>
        /// <param name="recordType">current history type being processed</param>
        /// <returns>the last processed record time</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DateTime? GetLastProcessedCreateDate(string recordType)
        {
            // get the file name for the current record type
            var fileName = recordType + @"-lastRecordCreateTime.txt";

            // parse the date from the file contents
            if (File.Exists(fileName) &&
                DateTime.TryParse(File.ReadAllText(fileName), out DateTime lastRecordCreateDate)
            )
            {
                // The checkpoint is parsed with the current culture, matching the
                // culture-dependent text SetLastProcessedCreateDate writes, so reading and writing
                // must run under the same culture. The relative file name resolves against the
                // current working directory. A missing or unparsable file yields null, which means
                // no checkpoint.
                return lastRecordCreateDate;
            }

            return null;
        }

        /// <summary>
        /// saves the last processed record create date for a given record type
        /// </summary>
        /// <param name="recordType">current record type being processed</param>
        /// <param name="date">create date of the last processed record</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetLastProcessedCreateDate(string recordType, DateTime? date)
        {
            // save the last processed record contents
            File.WriteAllText(
                recordType + @"-lastRecordCreateTime.txt",
                $@"{date.Value}"
            );
        }

        /// <summary>
        /// resets the LastRecordCreateDate for a given record type
        /// </summary>
        /// <param name="recordType">current history type being processed</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearLastProcessedCreateDate(string recordType)
        {
            // get the file name for the current record type
            var fileName = recordType + @"-lastRecordCreateTime.txt";

            // delete the file
            try
            {
                // Any error deleting the checkpoint is swallowed. A leftover file only makes the
                // next run resume from that date.
                File.Delete(fileName);
            }
            catch { }
        }

        /// <summary>
        /// Processes the ContactHistory records
        /// </summary>
        /// <param name="recordOffsetDate">datetime value to use as offset for selecting rows</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessHistoryAttachments(DateTime? recordOffsetDate = null)
        {
            // initialise the return value (assume no records will be processed 
            var hasErrors = false;

            // retrieve the last processed record date
            string filter = null;
            // There are four cases. With a checkpoint and an offset, records must be created after
            // the checkpoint and start before the offset. With a checkpoint only, records must be
            // created after it. With an offset only, the same pair applies with actMinDate as the
            // lower bound. With neither, filter stays null and every record is requested.
            var lastRecordCreateDate = GetLastProcessedCreateDate(HISTORY);
            if (lastRecordCreateDate != null)
            {
                // get the history records that were created since the last processed history record
                if (recordOffsetDate != null)
                {
                    // Only the offset date is converted with ToUniversalTime; the checkpoint goes
                    // in as read from the file. Both use the current culture's default DateTime
                    // format, which stops at whole seconds. So a record created in the same second
                    // as the saved one still matches "created gt".
                    filter = $"created gt {lastRecordCreateDate.Value} and startTime lt {recordOffsetDate.Value.ToUniversalTime()}";
                    Logging.Write($"Retrieving history attachments created after {lastRecordCreateDate}...");
                }
                else
                {
                    filter = $"created gt {lastRecordCreateDate.Value}";
                    Logging.Write($"Retrieving history attachments created after {lastRecordCreateDate}...");
                }
            }
            else
            {
                if (recordOffsetDate != null)
                {
                    filter = $"created gt {ActDatabase.actMinDate.ToUniversalTime()} and startTime lt {recordOffsetDate.Value.ToUniversalTime()}";
                    Logging.Write($"Retrieving history attachments created since {recordOffsetDate}...");
                }
                else
                {
                    Logging.Write($"Retrieving history attachments (including expired history attachments)...");
                }
            }

            // initialise the paging parameters
            var pageSize = 250;
            // Pages are zero-based: pageNo++ sends 0 on the first request. Another page is
            // requested only when a full page of 250 comes back. For example, 600 records arrive
            // as 250, 250 and 100, and the loop ends after the third request. Exactly 500 records
            // cost a third request that returns none.
            var pageNo = 0;
            try
            {
                // process the records
                var processNextpage = false;
                do
                {
                    processNextpage = false;

                    // retrieve history records
                    List<History> documentHistories = null;
                    try
                    {
                        // Any exception from the fetch or from handling the page lands in the
                        // catch below. processNextpage is reset at the top and set only after the
                        // whole page is handled, so an exception also ends paging.
                        documentHistories = api.GetContactHistoriesSinglePageAsync(currentUserContactId, filter, orderBy: null, select: null, pageSize: pageSize, requestPage: pageNo++, retryCount: null).Result;

                        // process the records
                        if (documentHistories != null && documentHistories.Count > 0)
                        {
                            // This is a deferred query, so each Count() and the foreach walk the
                            // page again.
                            var filteredHistories = documentHistories.Where(x => x.attachment != null);
                            if (filteredHistories != null && filteredHistories.Count() > 0)
                            {
                                Logging.WriteLine(message: $"Records retrieved: {documentHistories.Count}, records with attachments: {filteredHistories.Count()}");
                                foreach (var documentHistory in filteredHistories)
                                {
                                    Logging.WriteLine(message: $"Processing record '{documentHistory.id}' created on {documentHistory.startTime} with file '{documentHistory.regarding}'...");

                                    // The checkpoint advances after each successful record, so an
                                    // interrupted run resumes from the most recently saved
                                    // creation date. A skipped or failed record does not move it.
                                    // created must be non-null because SetLastProcessedCreateDate
                                    // reads date.Value, and startTime must be non-null to supply
                                    // recordYear.
                                    if (ProcessRecord(
                                        parentRecordType: HISTORY,
                                        recordId: documentHistory.id,
                                        recordDetails: documentHistory.details,
                                        recordYear: documentHistory.startTime.Value.Year,
                                        attachmentFilename: documentHistory.attachment.fileName,
                                        historyTypeId: documentHistory.historyTypeID
                                    ))
                                    {
                                        // save the create date of the last processed record
                                        SetLastProcessedCreateDate(HISTORY, documentHistory.created);
                                    }
                                }
                            }
                            else
                            {
                                Logging.WriteLine(message: $"Records retrieved, but with no attachments: {documentHistories.Count}");
                            }

                            // check if there are any more history records to process
                            if (documentHistories.Count == pageSize)
                            {
                                processNextpage = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This text is what the 401/403 check below searches.
                        var exceptionText = Logging.InnerExceptionMessage(ex);
                        Logging.WriteLine(exceptionText, isFailMsg: true);
                        hasErrors = true;

                        // Authentication expired, so break out of the loop
                        if (exceptionText.Contains("(401) Unauthorized") || exceptionText.Contains("(403) Forbidden"))
                        {
                            break;
                        }
                    }
                } while (processNextpage == true);           
            }
            catch (Exception ex)
            {
                Logging.Failed();
                Logging.WriteLine(ex, isFailMsg: true);
                hasErrors = true;
            }

            return !hasErrors;
        }

        /// <summary>
        /// Processes the contact document records
        /// </summary>
        /// <param name="recordOffsetDate">datetime value to use as offset for selecting rows</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessDocumentAttachments(DateTime? recordOffsetDate = null)
        {
            // initialise the return value (assume no records will be processed 
            var hasErrors = false;


            // retrieve the last processed record date
            string filter = null;
            var lastRecordCreateDate = GetLastProcessedCreateDate(DOCUMENT);
            if (lastRecordCreateDate != null)
            {
                // get the history records that were created since the last processed history record
                if (recordOffsetDate != null)
                {
                    filter = $"created gt {lastRecordCreateDate.Value} and startTime lt {recordOffsetDate.Value.ToUniversalTime()}";
                    Logging.Write($"Retrieving document attachments created after {lastRecordCreateDate}...");
                }
                else
                {
                    filter = $"created gt {lastRecordCreateDate.Value}";
                    Logging.Write($"Retrieving document attachments created after {lastRecordCreateDate}...");
                }
            }
            else
            {
                if (recordOffsetDate != null)
                {
                    filter = $"created gt {ActDatabase.actMinDate.ToUniversalTime()} and startTime lt {recordOffsetDate.Value.ToUniversalTime()}";
                    Logging.Write($"Retrieving document attachments created since {recordOffsetDate}...");
                }
                else
                {
                    Logging.Write($"Retrieving document attachments (including expired document attachments)...");
                }
            }

            // initialise the paging parameters
            var pageSize = 250;
            var pageNo = 0;
            try
            {
                // process the records
                var processNextpage = false;
                do
                {
                    processNextpage = false;

                    // retrieve history records
                    List<History> contactDocuments = null;
                    // There is no per-page catch here, unlike the history loop. Any exception ends
                    // paging and is reported by the outer catch.
                    contactDocuments = api.GetContactDocumentSinglePageAsync(currentUserContactId, filter, orderBy: null, select: null, pageSize: pageSize, requestPage: pageNo++).Result;

                    // process the records
                    if (contactDocuments != null && contactDocuments.Count > 0)
                    {
                        var filteredHistories = contactDocuments.Where(x => x.attachment != null);
                        if (filteredHistories != null && filteredHistories.Count() > 0)
                        {
                            Logging.WriteLine(message: $"Records retrieved: {contactDocuments.Count}, records with attachments: {filteredHistories.Count()}");
                            foreach (var contactDocument in filteredHistories)
                            {
                                Logging.WriteLine(message: $"Processing record '{contactDocument.id}' created on {contactDocument.startTime} with file '{contactDocument.regarding}'...");

                                // Document records go through ProcessDocumentRecord, which sends
                                // the whole record back instead of patching selected fields.
                                if (ProcessDocumentRecord(contactDocument))
                                {
                                    // save the create date of the last processed record
                                    SetLastProcessedCreateDate(DOCUMENT, contactDocument.created);
                                }
                            }
                        }
                        else
                        {
                            Logging.WriteLine(message: $"Records retrieved, but with no attachments: {contactDocuments.Count}");
                        }

                        // check if there are any more history records to process
                        if (contactDocuments.Count == pageSize)
                        {
                            processNextpage = true;
                        }
                    }

                    Logging.WriteLine($" Records retrieved: {contactDocuments.Count}, there " + (contactDocuments.Count == 1 ? "" : "were") + " documents attachments found", false);
                } while (processNextpage == true);
            }
            catch (Exception ex)
            {
                Logging.Failed();
                Logging.WriteLine(ex, isFailMsg: true);
                hasErrors = true;
            }

            return !hasErrors;
        }

        /// <summary>
        /// Processes document activity records
        /// </summary>
        /// <param name="recordOffsetDate">datetime value to use as offset for selecting rows</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessActivityAttachments(DateTime? recordOffsetDate = null)
        {
            // initialise the return value (assume no records will be processed 
            var hasErrors = false;

            // retrieve the last processed record date
            string filter = null;
            var lastRecordCreateDate = GetLastProcessedCreateDate(ACTIVITY);
            if (lastRecordCreateDate != null)
            {
                // get the the records that were created since the last processed record
                if (recordOffsetDate != null)
                {
                    filter = $"created gt {lastRecordCreateDate.Value} and startTime lt {recordOffsetDate.Value.ToUniversalTime()}";
                    Logging.Write($"Retrieving activity attachments created after {lastRecordCreateDate}...");
                }
                else
                {
                    filter = $"created gt {lastRecordCreateDate.Value}";
                    Logging.Write($"Retrieving activity attachments created after {lastRecordCreateDate}...");
                }
            }
            else
            {
                if (recordOffsetDate != null)
                {
                    filter = $"created gt {ActDatabase.actMinDate.ToUniversalTime()} and startTime lt {recordOffsetDate.Value.ToUniversalTime()}";
                    Logging.Write($"Retrieving activity attachments created since {recordOffsetDate}...");
                }
                else
                {
                    Logging.Write($"Retrieving activity attachments (including expired activity attachments)...");
                }
            }

            // initialise the paging parameters
            var pageSize = 250;
            var pageNo = 0;
            try
            {
                // process the records
                var processNextpage = false;
                do
                {
                    processNextpage = false;

                    // retrieve history records
                    List<Activity> activities = null;
                    activities = api.GetContactActivitiesSinglePageAsync(currentUserContactId, filter, orderBy: null, select: null, pageSize: pageSize, requestPage: pageNo++).Result;

                    // process the records
                    if (activities != null && activities.Count > 0)
                    {
                        var filteredHistories = activities.Where(x => x.attachment != null);
                        if (filteredHistories != null && filteredHistories.Count() > 0)
                        {
                            Logging.WriteLine(message: $"Records retrieved: {activities.Count}, records with attachments: {filteredHistories.Count()}");
                            foreach (var activity in filteredHistories)
                            {
                                Logging.WriteLine(message: $"Processing record '{activity.id}' created on {activity.startTime} with file '{activity.subject}'...");

                                // For activities the attachment is downloaded and deleted using
                                // seriesID, while the record update targets the activity's own id,
                                // passed as activityId.
                                if (ProcessRecord(
                                    parentRecordType: ACTIVITY,
                                    recordId: activity.seriesID,
                                    recordDetails: activity.details,
                                    recordYear: activity.startTime.Value.Year,
                                    attachmentFilename: activity.attachment.fileName,
                                    activityId: activity.id
                                ))
                                {
                                    // save the create date of the last processed record
                                    SetLastProcessedCreateDate(ACTIVITY, activity.created);
                                }
                            }
                        }
                        else
                        {
                            Logging.WriteLine(message: $"Records retrieved, but with no attachments: {activities.Count}");
                        }

                        // check if there are any more  records to process
                        if (activities.Count == pageSize)
                        {
                            processNextpage = true;
                        }
                    }
                } while (processNextpage == true);
            }
            catch (Exception ex)
            {
                Logging.Failed();
                Logging.WriteLine(ex, isFailMsg: true);
                hasErrors = true;
            }

            return !hasErrors;
        }

        /// <summary>
        /// Processes the ContactNote records
        /// </summary>
        /// <param name="recordOffsetDate">datetime value to use as offset for selecting rows</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessNoteAttachments(DateTime? recordOffsetDate = null)
        {
            // initialise the return value (assume no records will be processed 
            var hasErrors = false;

            // retrieve the last processed record date
            string filter = null;
            if (recordOffsetDate != null)
            {
                filter = $"created gt {ActDatabase.actMinDate.ToUniversalTime()} and startTime lt {recordOffsetDate.Value.ToUniversalTime()}";
                Logging.Write($"Retrieving note attachments created since {recordOffsetDate}...");
            }
            else
            {
                Logging.Write($"Retrieving note attachments (including expired note attachments)...");
            }

            // initialise the paging parameters
            var pageSize = 250;
            var pageNo = 0;
            try
            {
                // process the records
                var processNextpage = false;
                do
                {
                    processNextpage = false;

                    // retrieve note records
                    List<Note> notes = null;
                    notes = api.GetContactNoteSinglePageAsync(currentUserContactId, filter, orderBy: null, select: null, pageSize: pageSize, requestPage: pageNo++).Result;

                    // process the records
                    if (notes != null && notes.Count > 0)
                    {
                        var filteredNotes = notes.Where(x => x.attachment != null);
                        if (filteredNotes != null && filteredNotes.Count() > 0)
                        {
                            Logging.WriteLine(message: $"Records retrieved: {notes.Count}, records with attachments: {filteredNotes.Count()}");
                            foreach (var note in filteredNotes)
                            {
                                Logging.WriteLine(message: $"Processing record '{note.id}' created on {note.displayDate}...");
                                ProcessRecord(
                                    parentRecordType: NOTE,
                                    recordId: note.id,
                                    recordDetails: note.noteText,
                                    recordYear: note.displayDate.Value.Year,
                                    attachmentFilename: note.attachment.fileName
                                );
                            }
                        }
                        else
                        {
                            Logging.WriteLine(message: $"Records retrieved, but with no attachments: {notes.Count}");
                        }

                        // check if there are any more history records to process
                        if (notes.Count == pageSize)
                        {
                            processNextpage = true;
                        }
                    }

                    Logging.WriteLine($" Records retrieved: {notes.Count}, there " + (notes.Count == 1 ? "" : "were") + " note attachments found", false);
                } while (processNextpage == true);
            }
            catch (Exception ex)
            {
                Logging.Failed();
                Logging.WriteLine(ex, isFailMsg: true);
                hasErrors = true;
            }

            return !hasErrors;
        }

        /// <summary>
        /// Processes a record with an attachment
        /// </summary>
        /// <param name="parentRecordType">record type of the parent record (i.e. History, Document, Note)</param>
        /// <param name="recordId">current record Id</param>
        /// <param name="recordDetails">persisted record (i.e. History, Note, etc)</param>
        /// <param name="recordYear">year of the attachment</param>
        /// <param name="attachmentFilename">the attachment file name</param>
        /// <param name="activityId">the optional activity Id if processing Activity records only</param>
        /// <param name="historyTypeId">the optional history type Id if processing History records only</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessRecord(string parentRecordType, string recordId, string recordDetails, int recordYear, string attachmentFilename, string activityId = null, int? historyTypeId = null)
        {
            // An .exe attachment returns false, so it stays in Act! and the checkpoint does not
            // advance for that record.
            var extension = Path.GetExtension(attachmentFilename);

            // skip over exe attachments these are emails auto-converted by Outlook
            if (!string.IsNullOrEmpty(extension) && extension.Equals(@".exe", StringComparison.OrdinalIgnoreCase))
            {
                Logging.WriteLine("Ignoring Microsoft Outlook .exe attachment...");
                return false;
            }

            // download attachment
            var attachmentFilePath = api.GetAttachmentAsync(parentRecordType, recordId, GetTempFileName(attachmentFilename)).Result;
            // An empty path means nothing was downloaded, so nothing is uploaded or changed. The
            // uploaded name comes from the returned path, not from attachmentFilename, and a year
            // folder is added only when useYearlyFolder is true.
            if (string.IsNullOrEmpty(attachmentFilePath))
            {
                return false;
            }

            // upload the attachment to OneDrive/SharePoint
            DriveItem uploadedItem = UploadFile(
                sourcePath: attachmentFilePath,
                destinationPath: GetDestinationPath(Path.GetFileName(attachmentFilePath), s.destinationFolder, s.useYearlyFolder == true ? recordYear : (int?)null)
            ).Result;
            // A failed upload leaves the record and its attachment untouched and the temp file in
            // place.
            if (uploadedItem != null)
            {
                // update the history record with the OneDrive/SharePoint URL
                var fileWebUrl = CleanWebUrl(uploadedItem.WebUrl);
                var fileWebName = uploadedItem.Name;
                // History, activity and note records get HTML built from the link, the uploaded
                // name and the existing record text. Document records get the bare URL in details
                // and the name in regarding. Only history keeps historyTypeID.
                var fileUrlHtml = AddFileUrlHTML(fileWebUrl, fileWebName, recordDetails);
                // This stays null for any type other than the four constants.
                object recordToUpdate = null;
                switch (parentRecordType)
                {
                    case HISTORY:
                        {
                            // HTML
                            recordToUpdate = new History()
                            {
                                id = recordId,
                                details = fileUrlHtml,
                                historyTypeID = historyTypeId
                            };
                        }
                        break;
                    case DOCUMENT:
                        {
                            // URL
                            recordToUpdate = new History()
                            {
                                id = recordId,
                                details = fileWebUrl,
                                regarding = fileWebName
                            };
                        }
                        break;
                    case ACTIVITY:
                        {
                            // HTML
                            recordToUpdate = new Activity()
                            {
                                id = activityId,
                                details = fileUrlHtml
                            };
                        }
                        break;
                    case NOTE:
                        {
                            // HTML
                            recordToUpdate = new Note()
                            {
                                id = recordId,
                                noteText = fileUrlHtml
                            };
                        }
                        break;
                }

                var updateRecordSucceeded = false;
                try
                {
                    // When an activity id is given it is used instead of recordId. Exceptions from
                    // the update are swallowed and count as a failed update.
                    updateRecordSucceeded = api.PatchRecordAsync(parentRecordType, activityId != null ? activityId : recordId, recordToUpdate, true).Result;
                }
                catch { }

                // The Act! attachment is removed only after the record holds the link, so a failed
                // update leaves the record with its attachment.
                if (updateRecordSucceeded)
                {
                    // remove the attachment
                    if (api.DeleteAttachmentAsync(parentRecordType, recordId, 0).Result)
                    {
                        // remove the temp file
                        try
                        {
                            // The temp copy is kept whenever an earlier step failed. Failing to
                            // delete it here is only logged and does not change the true result.
                            File.Delete(attachmentFilePath);
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteLine(message: $"Unable to delete downloaded file '{attachmentFilePath}', error being '{ex.Message}'");
                        }

                        Logging.WriteLine(message: $"Uploaded file ok");
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Processes a contact document that has an attachment
        /// </summary>
        /// <param name="documentRecord">document record with the attachment</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ProcessDocumentRecord(History documentRecord)
        {
            // download attachment
            string attachmentFilePath = null;
            string extension = null;
            // This loop runs once and only gives break a block to leave. In the .exe case it exits
            // with attachmentFilePath still null, which returns false below.
            while (true)
            {
                extension = Path.GetExtension(documentRecord.attachment.fileName);

                // skip over exe attachments these are emails auto-converted by Outlook
                if (!string.IsNullOrEmpty(extension) && extension.Equals(@".exe", StringComparison.OrdinalIgnoreCase))
                {
                    Logging.WriteLine("Ignoring Microsoft Outlook .exe attachment...");
                    break;
                }

                // download attachment
                attachmentFilePath = api.GetAttachmentAsync(DOCUMENT, documentRecord.id, GetTempFileName(documentRecord.attachment.fileName)).Result;
                break;
            }

            // no attachment to process?
            if (string.IsNullOrEmpty(attachmentFilePath))
            {
                return false;
            }

            // upload the attachment to OneDrive/SharePoint
            DriveItem uploadedItem = UploadFile(
                sourcePath: attachmentFilePath,
                destinationPath: GetDestinationPath(Path.GetFileName(attachmentFilePath), s.destinationFolder, s.useYearlyFolder == true ? documentRecord.startTime.Value.Year : (int?)null)
            ).Result;

            // update the document record with the OneDrive/SharePoint URL
            //  and delete the attachment
            if (uploadedItem != null)
            {
                var webUrl = CleanWebUrl(uploadedItem.WebUrl);
                // The record object taken from the page is changed in place and sent whole with
                // PutRecordAsync, so every other field goes back exactly as it was fetched.
                documentRecord.details = webUrl;
                documentRecord.regarding = uploadedItem.Name;
                if (api.PutRecordAsync(DOCUMENT, documentRecord.id, documentRecord, true).Result)
                {
                    // As in ProcessRecord, the attachment is removed only after the record update
                    // succeeded.
                    if (api.DeleteAttachmentAsync(DOCUMENT, documentRecord.id, 0).Result)
                    {
                        // remove the temp file
                        try
                        {
                            File.Delete(attachmentFilePath);
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteLine(message: $"Unable to delete downloaded file '{attachmentFilePath}', error being '{ex.Message}'");
                        }
                        Logging.WriteLine(message: $"Uploaded file ok");

                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
